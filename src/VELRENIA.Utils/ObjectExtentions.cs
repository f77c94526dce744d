using System;
using System.Collections.Generic;
using System.Linq;
using Grid;

namespace VELRENIA.Utils
{
	public static class ObjectExtentions
	{
		/// <summary>
		/// Finds object of any VELRENIA.Models.ChannelServer, starting search from
		/// object itself, and going up the tree from it if not found.
		/// </summary>
		/// <param name="Object">Object to start searching from.</param>
		/// <returns>Object of any VELRENIA.Models.ChannelServer.</returns>
		public static IObjectBase GetChannelServer(this IObjectBase Object)
		{
			// Whether the object itself is considered depends on GetParentOfType; the result may
			// be null if no ChannelRequestServer is found.
			return Object.GetParentOfType(ObjectType.ChannelRequestServer);
		}

		/// <summary>
		/// Property extension that iterates through underline object tree, collecting
		/// properties, but only those that have DLMS specification.
		/// </summary>
		/// <param name="object">IObjectBase to iterate through and collect IPropertyBase properties.</param>
		/// <param name="recursive">Should iteration go deep through underlying objects.</param>
		public static IEnumerable<IPropertyBase> DLMSProperties(this IObjectBase @object, bool recursive = true)
		{
			// Yields the object's own properties before any child's, so callers see them first.
			foreach (IPropertyBase property in @object.Properties.Where(p => !string.IsNullOrEmpty(p.DLMSSpecs())))
			{
				yield return property;
			}
			if (!recursive)
			{
				yield break;
			}
			// Depth-first: each child's whole subtree is yielded before the next child. Evaluation
			// is lazy, so the tree is walked only as the caller enumerates.
			foreach (IPropertyBase property in @object.Children(Relation.Containment).SelectMany(child => child.DLMSProperties(true)))
			{
				yield return property;
			}
		}

		/// <summary>
		/// Property extension that iterates through underline object tree, collecting
		/// properties, but only those that have DLMS specification.
		/// </summary>
		/// <param name="object">IObjectDefinition to iterate through and collect IPropertyDefinition properties.</param>
		/// <param name="recursive">Should iteration go deep through underlying objects.</param>
		public static IEnumerable<IPropertyDefinition> DLMSProperties(this IObjectDefinition @object, bool recursive)
		{
			foreach (IPropertyDefinition property in @object.Properties.Where(p => !string.IsNullOrEmpty(p.DLMSSpecs())))
			{
				yield return property;
			}
			if (!recursive)
			{
				yield break;
			}
			// Follows containment relations of the definition, not links of a live object.
			foreach (IPropertyDefinition property in @object.Relations.Where(r => r.Type == Relation.Containment).Select(r => r.Object).SelectMany(child => child.DLMSProperties(true)))
			{
				yield return property;
			}
		}

		/// <summary>
		/// Returns Object which is linked to this object via link relation 4. This object
		/// could be searched within same device (if this is not itself device, in which case it
		/// searches for agent in relation tree) in which agent object could be located.
		/// </summary>
		/// <param name="object">IObjectBase to find object that belongs to it through linking relation 4.</param>
		/// <param name="addressSpace">IAddressSpace which holds objects</param>
		public static IObjectBase LinkedDLMSObject(this IObjectBase @object, IAddressSpace addressSpace)
		{
			ILinkBase localLink = @object.Links.FirstOrDefault(l => l.Relation == Relation.DLMSAgentRelation);
			if (localLink != null)
			{
				// An existing link whose target lacks the DLMSAgent tag is ignored, and the lookup
				// falls through to the definition.
				if (localLink.To.CheckTag(TagID.DLMSAgent))
				{
					return localLink.To;
				}
			}
			IObjectRelation linkDefinition = @object.Definition.Relations.FirstOrDefault(r => r.Type == Relation.DLMSAgentRelation);
			if (linkDefinition != null)
			{
				IObjectBase device = @object.GetDevice();
				if (device != null)
				{
					// The found object is linked to this one in the address space, so a lookup can
					// change the address space.
					IObjectBase dlmsObject = device.FindChildByDefinition(linkDefinition.Object, 4);
					if (dlmsObject != null)
					{
						addressSpace.AddLink(@object, dlmsObject, linkDefinition.Type);
						return dlmsObject;
					}
				}
			}
			// Null when the definition has no DLMS agent relation, the object has no device, or
			// nothing matches under the device.
			return null;
		}

		/// <summary>
		/// Returns object children - those that are defined in relation 0
		/// </summary>
		/// <param name="object">IObject to find children from.</param>
		public static IEnumerable<IObject> GetChildren(this IObject @object)
		{
			return @object.Links.Where(l => l.Relation == Relation.Containment).Select(l => l.To);
		}

		/// <summary>
		/// Returns object which is linked to this object through specified IObjectDefinition relation.
		/// </summary>
		/// <param name="object">IObjectBase to find lined object for.</param>
		public static IEnumerable<IObjectBase> LinkedObjects(this IObjectBase @object, IAddressSpace addressSpace)
		{
			IObjectRelation linkDefinition;
			// Yields at most one object per DLMS agent relation in the definition. A definition
			// with no device or no match is skipped rather than ending the sequence.
			foreach (IObjectRelation iterLinkDef in @object.Definition.Relations.Where(r => r.Type == Relation.DLMSAgentRelation))
			{
				linkDefinition = iterLinkDef;
				// An existing link must match both the target definition ID and the relation type.
				ILinkBase localLink = @object.Links.FirstOrDefault(l => l.To.Definition.ID == linkDefinition.Object.ID && l.Relation == linkDefinition.Type);
				if (localLink != null)
				{
					yield return localLink.To;
					continue;
				}
				IObjectBase device = @object.GetDevice();
				if (device == null)
				{
					continue;
				}
				IObjectBase dlmsObject = device.FindChildByDefinition(linkDefinition.Object, 4);
				if (dlmsObject == null)
				{
					continue;
				}
				// Links are added only as the sequence is enumerated; stopping early leaves later
				// relations unlinked.
				addressSpace.AddLink(@object, dlmsObject, linkDefinition.Type);
				yield return dlmsObject;
			}
		}

		/// <summary>
		/// Extends any IEnumerable of IPropertyBase to search for first property it can find, which
		/// returns DLMSSpecs with given DLMS tag.
		/// </summary>
		/// <param name="properties">IEnumerable of IPropertyBase to search property in.</param>
		/// <param name="dlmsCode">DLMS tag to find property with.</param>
		public static IPropertyBase PropertyWithDLMSCode(this IEnumerable<IPropertyBase> properties, string dlmsCode)
		{
			return properties.FirstOrDefault(p => p.DLMSSpecs() == dlmsCode);
		}

		/// <summary>
		/// Extends IObjectBase to search in its own properties, or underlying children objects
		/// that have DLMSSpecs equal to given DLMS code.
		/// </summary>
		/// <param name="object">IObjectBase to extend and do search upon.</param>
		/// <param name="dlmsCode">DLMS code to find property with.</param>
		/// <param name="recursive">Should search continue deep beyond current object or not.</param>
		public static IPropertyBase PropertyWithDLMSCode(this IObjectBase @object, string dlmsCode, bool recursive = true)
		{
			IPropertyBase dlms = @object.Properties.PropertyWithDLMSCode(dlmsCode);
			// Own properties win over children's; children are not searched when recursive is
			// false.
			if (!recursive || dlms != null)
			{
				return dlms;
			}
			// Children are tried in link order and depth-first, and the first match in any subtree
			// ends the search.
			foreach (ILinkBase containment in @object.Links.Where(l => l.Relation == Relation.Containment))
			{
				dlms = containment.To.PropertyWithDLMSCode(dlmsCode, recursive);
				if (dlms != null)
				{
					break;
				}
			}
			return dlms;
		}

		/// <summary>
		/// Extends IObjectBase to preset its own properties, or underlying children objects
		/// that have DLMSSpecs equal to given DLMS code.
		/// </summary>
		/// <param name="object">IObjectBase to extend and do search upon.</param>
		/// <param name="dlmsCode">DLMS code to find property with.</param>
		/// <param name="recursive">Should search continue deep beyond current object or not.</param>
		public static void SetByDLMSCode(this IObjectBase @object, string dlmsCode, bool recursive, object value)
		{
			IPropertyBase dlms = @object.PropertyWithDLMSCode(dlmsCode, recursive);
			// No property with the code means nothing is set and no error is raised.
			if (dlms != null)
			{
				dlms.Value = value;
			}
		}

		/// <summary>
		/// Extends any IEnumerable of IPropertyDefinition to search for first property it can find, which
		/// returns DLMSSpecs with given DLMS tag.
		/// </summary>
		/// <param name="properties">IEnumerable of IPropertyDefinition to search property in.</param>
		/// <param name="dlmsCode">DLMS tag to find property with.</param>
		public static IPropertyDefinition PropertyWithDLMSCode(this IEnumerable<IPropertyDefinition> properties, string dlmsCode)
		{
			return properties.FirstOrDefault(p => p.DLMSSpecs() == dlmsCode);
		}

		/// <summary>
		/// Extends IObjectDefinition to search in its own properties, or underlying object categories
		/// that have DLMSSpecs equal to given DLMS code.
		/// </summary>
		/// <param name="definition">IObjectDefinition to extend and do search upon.</param>
		/// <param name="dlmsCode">DLMS code to find property with.</param>
		/// <param name="recursive">Should search continue deep beyond current category or not.</param>
		public static IPropertyDefinition PropertyWithDLMSCode(this IObjectDefinition definition, string dlmsCode, bool recursive)
		{
			IPropertyDefinition dlms = definition.Properties.PropertyWithDLMSCode(dlmsCode);
			if (!recursive || dlms != null)
			{
				return dlms;
			}
			// Containment relations are searched in order and depth-first; the first definition
			// with a match wins.
			IEnumerable<IObjectDefinition> containments = definition.Relations.Where(l => l.Type == Relation.Containment).Select(l => l.Object);
			foreach (IObjectDefinition containment in containments)
			{
				dlms = containment.PropertyWithDLMSCode(dlmsCode, recursive);
				if (dlms != null)
				{
					break;
				}
			}
			return dlms;
		}

		/// <summary>
		/// Searches object for child (first level children) object with
		/// defined tag.
		/// </summary>
		/// <param name="object">Object to search in.</param>
		/// <param name="tag">Tag to search for.</param>
		/// <param name="depth">Search depth (default 1: only children, no search down the tree.</param>
		/// <returns>Object with defined tag, or null.</returns>
		public static IObjectBase FindChild(this IObjectBase @object, TagID tag, int depth = 1)
		{
			foreach (IObjectBase child in @object.Children(Relation.Containment))
			{
				// Each child is checked before its own subtree, so a deeper match under an earlier
				// child beats a direct match under a later one.
				if (child.CheckTag(tag))
				{
					return child;
				}

				// With depth 2, children and grandchildren are checked; depth 1 or less checks
				// only direct children.
				if (depth > 1)
				{
					IObjectBase childSearch = FindChild(child, tag, depth - 1);
					if (childSearch != null)
					{
						return childSearch;
					}
				}
			}

			return null;
		}

		/// <summary>
		/// Searches object for child (first level children) object with
		/// defined tag.
		/// </summary>
		/// <param name="object">Object to search in.</param>
		/// <param name="tags">Tag to search for.</param>
		/// <returns>Object with defined tag, or null.</returns>
		public static IObjectBase FindChild(this IObjectBase @object, IEnumerable<TagID> tags)
		{
			foreach (IObjectBase child in @object.Children(Relation.Containment))
			{
				if (child.CheckTags(tags))
				{
					return child;
				}

				// No depth limit: the whole containment subtree is searched.
				IObjectBase childSearch = FindChild(child, tags);
				if (childSearch != null)
				{
					return childSearch;
				}
			}

			return null;
		}

		/// <summary>
		/// Searches object for children (first level children) objects with
		/// defined tags.
		/// </summary>
		/// <param name="object">Object to search in.</param>
		/// <param name="tags">Tag to search for.</param>
		/// <returns>Object with defined tag, or null.</returns>
		public static IEnumerable<IObjectBase> FindChildren(this IObjectBase @object, IEnumerable<TagID> tags)
		{
			// Materialized once so a lazy tags sequence is not re-enumerated for every child and
			// every level.
			var tagList = tags.ToList();
			foreach (IObjectBase child in @object.Children(Relation.Containment))
			{
				if (child.CheckTags(tagList))
				{
					yield return child;
				}
			}
			// Direct matches come first, then each child's subtree in turn; children are
			// enumerated twice.
			foreach (IObjectBase child in @object.Children(Relation.Containment))
			{
				foreach (var item in child.FindChildren(tagList))
				{
					yield return item;
				}
			}
		}

		/// <summary>
		/// Same as FindChild(tag), but first searches children of object, but if object has no such
		/// subcategories, or if it is not VELRENIA.Model.Agent, it searches for device in channel tree.
		/// </summary>
		public static IObjectBase Level2Object(this IObjectBase @object, TagID tag)
		{
			if (@object == null)
			{
				// Also covers a null agent from the device branch below.
				return null;
			}

			IObjectBase subObject = @object.FindChild(tag);
			// A matching child that is an agent is not returned; the search goes on to the
			// device's agent or the object itself.
			if (subObject != null && !subObject.Definition.IsAgent())
			{
				return subObject;
			}
			if (@object.IsDevice())
			{
				// Devices are searched through their agent, one level further.
				return @object.AgentForDevice().Level2Object(tag);
			}
			if (@object.CheckTag(tag))
			{
				return @object;
			}
			return null;
		}
	}
}
