/*
 * Plain XML shape of a display configuration, with the measure ids stored as ints that
 * ConfigDisplay converts to and from Measures.
 */
using System;

namespace Grid.Model.Display
{
    public static class XmlSerialization
    {
        [Serializable]
        public class ConfigDisplay
        {
            
            public int[] Ids
            {
                get;
                set;
            }
            public string Name
            {
                get;
                set;
            }

        }
    }
}
