/*
 * Builds text labels: an object becomes "[id / definition id] name - ", a property is its owner's
 * label followed by "[id] definition name - ", and a null object or property gives an empty
 * string.
 */
using Grid;

namespace RightLogic.Internal
{
	internal static class OutToString
	{
		public static string Property(IPropertyBase prop)
		{
			return prop == null ? "" : Object(prop.Owner) + " " + PrefixProperty(prop);
		}

	public static string Object(IObjectBase obj)
		{
			return obj == null ? "" : ObjectID(obj) + " " + obj.Name + " - ";
		}

		private static string PrefixProperty(IPropertyBase prop)
        {
			return "[" + prop.Id.ToString() + "] " + prop.Definition.Name + " - ";
        }

		private static string ObjectID(IObjectBase obj)
		{
			return "[" + obj.Id.ToString() + " / " + DefinitionID(obj.Definition) + "]";
		}

		private static string DefinitionID(IObjectDefinition def)
		{
			// An object with no definition shows -1 in the definition-id slot.
			return def != null ? def.ID.ToString() : "-1";
		}
	}
}
