/*
 * Builds log prefixes of the form "[objId / defId] name - ", with "[propId] propName - " appended
 * for properties. Null input yields an empty string.
 */
using Grid;

namespace TalriVex.Internal
{
    internal static class OutToString
    {
        public static string Property(IProperty prop)
        {
            if (prop != null)
                return Object(prop.Owner) + " " + PrefixProperty(prop);
            return "";
        }

        public static string Object(IObject obj)
        {
            if (obj != null)
                return ObjectID(obj) + " " + obj.Name + " - ";
            return "";
        }

        private static string PrefixProperty(IProperty prop)
        {
            return "[" + prop.Id + "] " + prop.Definition.Name + " - ";
        }

        private static string ObjectID(IObject obj)
        {
            return "[" + obj.Id + " / " + DefinitionID(obj.Definition) + "]";
        }

        private static string DefinitionID(Grid.IObjectDefinition def)
        {
            if (def != null)
                return def.ID.ToString();
            // A missing definition prints -1, so object 5 named Pump gives "[5 / -1] Pump - ".
            return "-1";
        }
    }
}
