/*
 * Copies the content of a source object, reached through a link, into a destination object,
 * recursing over the source's links. CopyContentFromObject drives the walk and takes its
 * node-creation steps as delegates; AddChild and AddIncomingLinks match the delegate signature,
 * and CopyPropertsObjects is the default property copy. Children that already have an analog in
 * the destination are reused, and two level counters limit how deep agent objects are copied.
 */
using System;
using System.Linq;

namespace Grid.Helpers
{
	public class CopyObjects
	{
		public delegate IObject FnCreateAgent(IAddressSpaceCommon addressSpace, IObject destNode, ILink srcLink);

		public delegate void FnCopyInfo(IObject dest, IObject src);

		public static void CopyContentFromObject(IAddressSpaceCommon space, IObject dest, ILink srcLink, int levelInstance, int levelInclude, FnCreateAgent createAgent, FnCreateAgent addChild, FnCreateAgent addOwners, FnCopyInfo copyInfo = null)
		{
			IObject src = srcLink.To;
			// This check also ends the recursion when a creation delegate returned null for a
			// child.
			if (dest == null || src == null || dest == src)
			{
				return;
			}
			if (copyInfo != null)
			{
				copyInfo(dest, src);
			}
			else
			{
				CopyPropertsObjects(dest, src);
			}
			if (addOwners != null)
			{
				addOwners(space, dest, srcLink);
			}
			foreach (ILink l in from l in src.Links
				where !l.IsDeleted()
				select l)
			{
				IObjectDefinition odef = l.To.Definition;
				// Device objects are never copied.
				if (odef.IsDevice())
				{
					continue;
				}
				IObject o = dest.FindAnalog(l.To);
				if (o == null)
				{
					if (odef.IsAgent())
					{
						// Example: levelInstance 1 and levelInclude 2 create top-level agents with
						// createAgent, create the next level's agents with addChild, and skip
						// agents below that.
						bool instance = levelInstance > 0;
						if (!instance && levelInclude <= 0)
						{
							continue;
						}
						o = ((!instance) ? addChild(space, dest, l) : createAgent(space, dest, l));
						CopyContentFromObject(space, o, l, levelInstance - 1, levelInclude - 1, createAgent, addChild, addOwners, copyInfo);
						continue;
					}
					else
					{
						o = addChild(space, dest, l);
					}
				}
				// Non-agent children and reused analogs recurse with the levels unchanged.
				CopyContentFromObject(space, o, l, levelInstance, levelInclude, createAgent, addChild, addOwners, copyInfo);
			}
		}

		public static IObject AddChild(IAddressSpaceCommon addressSpace, IObject dest, ILink srcLink)
		{
			IObject objSrc = srcLink.To;
			// An agent under a logical channel is linked as the existing object rather than
			// duplicated, and returning null stops the content copy.
			if (dest.IsLogicalChannel() && objSrc.Definition.IsAgent())
			{
				addressSpace.AddLink(dest, objSrc, default(Relation), false);
				return null;
			}
			return CreateNode(addressSpace, dest, srcLink);
		}

		public static IObject AddIncomingLinks(IAddressSpaceCommon addressSpace, IObject dest, ILink srcLink)
		{
			if (dest == null || srcLink == null)
			{
				return null;
			}
			bool isDevice = dest.Definition.IsDevice();
			foreach (ILink t in srcLink.To.IncomingLinks)
			{
				// Re-creates the source's other parent links for dest. It skips the parent the
				// copy came from, zero relations, agent parents when dest is a device, and parents
				// whose definition has no relation to dest's definition.
				if (!object.ReferenceEquals(t.From, srcLink.From) && t.Relation != 0 && (!isDevice || !t.From.Definition.IsAgent()) && AllowedRelation(t.From, dest.Definition))
				{
					t.From.AddChild(dest, t.Relation);
				}
			}
			return null;
		}

		private static IObject CreateNode(IAddressSpaceCommon addressSpace, IObject dest, ILink srcLink)
		{
			IObject objSrc = srcLink.To;
			IObjectDefinition objDef = objSrc.Definition;
			// Channel links attach the source object itself to dest instead of a copy.
			if (srcLink.Relation == Relation.Channel)
			{
				if (AllowedRelation(dest, objDef))
				{
					dest.AddChild(objSrc, Relation.Channel);
				}
				return null;
			}
			// Example: a CHILD relation with MinNumber 1 and MaxNumber 4 allows number 3 but not
			// 5, and MaxNumber 0 allows no number at all.
			if (AllowedChildDefinition(dest, objDef, objSrc.GetNumber()))
			{
				return addressSpace.AddObject(dest, objDef, objSrc.GetNumber());
			}
			return null;
		}

		public static void CopyPropertsObjects(IObject dest, IObject source)
		{
			foreach (IProperty prop in from prop in source.Properties
				where prop.Definition.AllowSetPropertyValue()
				select prop)
			{
				TrySetPropertyAndDefinition(dest, prop);
			}
		}

		private static IProperty TrySetPropertyAndDefinition(IObject node, IProperty propSource)
		{
			IProperty ret = node.PropertyByType(propSource.Type());
			// Properties already tagged as changed on the destination keep their value, and
			// properties missing there are skipped.
			if (ret != null && !ret.CheckTag(TagID.PARAMETER_IS_CHANGED))
			{
				ret.Value = propSource.Value;
			}
			return ret;
		}

		private static bool AllowedRelation(IObject parent, IObjectDefinition definition)
		{
			// Any relation type counts here, unlike AllowedChildDefinition, which requires CHILD.
			return parent.Definition.Relations.Any((IObjectRelation rel) => object.ReferenceEquals(rel.Object, definition));
		}

		private static bool AllowedChildDefinition(IObject parent, IObjectDefinition def, int number)
		{
			return parent.Definition.Relations.FirstOrDefault((IObjectRelation r) => object.ReferenceEquals(r.Object, def) && r.Type == IerarhType.CHILD && r.MaxNumber > 0 && number >= r.MinNumber && number <= r.MaxNumber) != null;
		}
	}
}
