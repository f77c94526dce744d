using System;
using System.Collections.Generic;
using Grid.Measures;

namespace Sandbox
{
    /// <summary>
    /// Carries a batch of object measures to event subscribers.
    /// </summary>
    public class MeasuresArgsEx : EventArgs
    {
        public IEnumerable<ObjectMeasure> Measures { get; private set; }

        public MeasuresArgsEx(IEnumerable<ObjectMeasure> measures)
        {
            Measures = measures;
        }
    }
}
