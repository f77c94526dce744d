/*
 * Navigates relations between object definitions: checks whether an object may sit under a parent
 * by its many-parent rules, adds or swaps such a child, and finds definitions linking two others
 * either through an intermediate (left → X → right) or as a shared relation target. Searches
 * return the first match in Relations enumeration order, or null when nothing matches.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Grid;

namespace TalriVex
{
	public static class FunctDictionary
	{
		public delegate bool TFindDelegate(IObjectDefinition leftChild);

		/// <summary>
		/// A definition without ПравилоAllowManyParent relations is allowed anywhere; with such
		/// relations, at least one must name a definition found among parent's ancestors.
		/// </summary>
		public static bool IsAllowedSelectObject(IObject parent, IObjectDefinition definition)
		{
			var rules = definition.Relations.Where(r => r.Type == Relation.ПравилоAllowManyParent).ToList();
			if (!rules.Any())
				return true;
            return FindRequiredParent(parent, rules) != null;
		}

        /// <summary>
        /// For each rule in order, looks for the nearest ancestor of the rule's object type; a
        /// device rule without one falls back to the device of parent's agent. The ancestor counts
        /// only if its definition is the rule's object itself. A device rule finding no agent, or
        /// an agent without a device, ends the whole search with null instead of trying later
        /// rules.
        /// </summary>
        public static IObject FindRequiredParent(IObject parent, IEnumerable<IObjectRelation> requiredParents)
        {
            foreach (var rule in requiredParents)
            {
                IObject requiredParent = parent.GetFirstParentByType(rule.Object.Type);
                if (requiredParent == null && rule.Object.IsDevice())
                {
                    var agent = parent.GetAgent();
                    if (agent == null)
                        return null;
                    requiredParent = agent.DeviceForAgent();
                    if (requiredParent == null)
                        return null;
                }
                if (requiredParent != null && requiredParent.Definition == rule.Object)
                    return requiredParent;
            }
            return null;
        }

        /// <summary>
		/// Добавить или вернуть разшенный к размещению объект с мета-описанием.
		/// </summary>
		/// <param name="parent">транспортный канал</param>
		/// <param name="node">родитель для добавляемого объекта</param>
		/// <param name="condition">условия отбора</param>
		/// <param name="addressSpace">управляющий объект для добавления нового</param>
		public static IObject AddAllowSelectObjectToParent(
			IObject parent,
			IObject node,
			Predicate<IObjectDefinition> condition,
			IAddressSpaceCommon addressSpace)
		{
			// First finds any existing child of node matching a selected relation, then takes the
			// first selected relation allowed under parent: an existing child with that definition
			// is returned as is, one with another definition is removed and replaced by a new
			// object numbered from the relation's MinNumber. When no relation is allowed, the
			// existing child, possibly null, is returned.
			IObject childManyParent = null;
			var selectedRels = node.Definition.Relations.Where(rel => condition(rel.Object)).ToList();
			foreach (IObjectRelation rule in selectedRels)
			{
				childManyParent = node.FindChildByDefinition(rule.Object);
				if (childManyParent != null)
					break;
			}
			foreach (IObjectRelation rule in selectedRels)
				if (IsAllowedSelectObject(parent, rule.Object))
				{
					if (childManyParent != null)
					{
						if (childManyParent.Definition == rule.Object)
							return childManyParent;
						addressSpace.RemoveObject(childManyParent);
					}
					return addressSpace.AddObject(
						node,
						rule.Object,
						rule.MinNumber,
						true/* !!! для внутренностей ПЛК использовать false для возможности удаления*/,
						TLTypeInsert.Default);
				}
			return childManyParent;
		}

		public static IObjectRelation FirstRelationByTag(this IObject Object, TagID tagid)
		{
		    return Object.Definition.FirstRelationByTag(tagid);
		}

        public static IObjectRelation FirstRelationByTag(this IObjectDefinition definition, TagID tagid)
        {
            return definition.Relations.FirstOrDefault(rel => rel.Object.CheckTag(tagid));
        }

        public static IObjectRelation FirstRelationByObjectDefinition(this IObject Object, IObjectDefinition expected)
        {
            return FirstRelationByObjectDefinition(Object.Definition, expected);
        }

        public static IObjectRelation FirstRelationByObjectDefinition(this IObjectDefinition definition, IObjectDefinition expected)
        {
            return definition.Relations.FirstOrDefault(rel => rel.Object == expected);
        }

        public static IObjectRelation FirstRelation(this IObject Object, Predicate<IObjectDefinition> condition)
		{
			return FirstRelation(Object.Definition, condition);
		}

		public static IObjectRelation FirstRelation(this IObjectDefinition definition, Predicate<IObjectDefinition> condition)
		{
			return definition.Relations.FirstOrDefault(rel => condition(rel.Object));
		}

		/// <summary>
		/// A relation matches when its object has the given type and subtype is Undefined, or when
		/// its object's subtype equals subtype regardless of type.
		/// </summary>
		public static IObjectRelation FirstRelationByTypeSubType(this IObject Object, ObjectType type, ObjectSubtype subtype)
		{
			return Object.Definition.Relations.FirstOrDefault(rel => ((rel.Object.Type == type) && subtype == ObjectSubtype.Undefined)
				|| Functions.EqualSubType(rel.Object, subtype));
		}

		/// <summary>
		/// Определить какой тип агента должен быть на этом канале связи, 
		/// где требуется устройство
		/// </summary>
		/// <param name="device">Устройство</param>
		/// <param name="channel">Канал</param>
		/// <returns>Искомый агент на канале</returns>
		public static IObjectDefinition DefinitionAgentForDevice(this IObject device, IObject channel)
		{
            return DefBeetwenObjectsRight(channel, device, left => left.IsAgent());
		}

		public static IObjectDefinition DefinitionAgentForDevice(this IObjectDefinition device, IObjectDefinition channel)
		{
			return DefBeetwenObjectDefinitionsRight(channel, device, left => left.IsAgent());
		}

		/// <summary>
		/// Prefers a device tagged FirstDeviceInlist that appears in both channel's and agent's
		/// relations, then falls back to any common device.
		/// </summary>
		public static IObjectDefinition DefinitionDeviceForAgent(this IObjectDefinition agent, IObjectDefinition channel)
		{
            IObjectDefinition rez = DefCommonObjectDefinitionsRight(channel, agent,
                left => left.IsDevice() && left.CheckTag(TagID.FirstDeviceInlist));
		    if (rez == null)
                rez = DefCommonObjectDefinitionsRight(channel, agent, left => left.IsDevice());
			return rez;
		}

        public static IObjectDefinition DefBeetwenObjectsRight(IObject left, IObject right, TFindDelegate filter = null)
        {
            return DefBeetwenObjectDefinitionsRight(left.Definition, right.Definition, filter);
        }

        /// <summary>
        /// Returns the first object X among left's relations that passes filter and itself relates
        /// directly to right; a null filter accepts every X.
        /// </summary>
        public static IObjectDefinition DefBeetwenObjectDefinitionsRight(IObjectDefinition left, IObjectDefinition right, TFindDelegate filter = null)
		{
			foreach (IObjectRelation linkLeft in left.Relations)
				if (filter == null || filter(linkLeft.Object))
					if (linkLeft.Object.Relations.Any(linkLeftChild => linkLeftChild.Object == right))
						return linkLeft.Object;
			return null;
		}

        /// <summary>
        /// Определение объектного определения в списке объектных отношений,
        /// у которых есть объектное определение типа right
        /// </summary>
        /// <param name="left">текущий объект</param>
        /// <param name="right">объект, который нужно найти для заведения</param>
        /// <param name="filter">фильтр отбора объектов для поиска</param>
        /// <returns>дефиниция объекта, в срезах отношений которых будет объект типа right, иначе null</returns>
        public static IObjectDefinition DefCommonObjectDefinitionsRight(IObjectDefinition left, IObjectDefinition right, TFindDelegate filter = null)
        {
            // Unlike DefBeetwenObjectDefinitionsRight, X must appear in both left's and right's
            // relations rather than lead to right.
            foreach (var linkLeft in left.Relations)
                if (filter == null || filter(linkLeft.Object))
                    if (right.Relations.Any(linkRight => linkLeft.Object == linkRight.Object))
                        return linkLeft.Object;
            return null;
        }

    }
}
