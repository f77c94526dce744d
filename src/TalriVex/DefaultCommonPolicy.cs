/*
 * Default naming and node-admission policy: builds object names from a definition's name and
 * subtype mask, and decides which relations may spawn new child nodes; the other virtual members
 * return fixed defaults for derived policies to override.
 */
using System;
using System.Collections.Generic;
using Grid;
using TalriVex.Static;

namespace TalriVex
{
    public class DefaultCommonPolicy : ITLCommonPolicy
    {
        /// <summary>
        /// A relation from parent flagged NoNumberInName yields the bare prefix; otherwise,
        /// including when parent has no relation to def, the numbered form is used.
        /// </summary>
        public string NameObject(IObjectDefinition parent, IObjectDefinition def, int number)
        {
            IObjectRelation rel = parent.FirstRelationByObjectDefinition(def);
            if (rel != null && rel.NoNumberInName)
                return NamePrefix(def);
            return NameObject(def, number);
        }

        public virtual string NamePrefix(IObjectDefinition def)
        {
            return def.Name;
        }

        /// <summary>
        /// A number is inserted only when it is positive and the subtype sets a minimum width.
        /// Example: mask "$(PrintName)-$(Num)", name "Port", width 3, number 7 gives "Port-007";
        /// number 0 gives just "Port".
        /// </summary>
        public virtual string NameObject(IObjectDefinition def, int number)
        {
            string name;
            if (number > 0 && def.SubType.OPCMinNumberWidth != 0)
            {
                name = def.SubType.NameMask;
                name = name.Replace("$(PrintName)", NamePrefix(def));
                string format = "{0:D" + def.SubType.OPCMinNumberWidth + "}";
                name = name.Replace("$(Num)", string.Format(format, number));
            }
            else
                name = NamePrefix(def);
            return name;
        }

        public virtual bool IgnoreAdding(IObject parent, IObjectDefinition child, Relation relation)
        {
            return false;
        }

        public virtual string FormatNumber(IObjectDefinition child, int indexNum)
        {
            return null;
        }

        public IEnumerable<IObjectRelation> AvaibleRelationsDevice(IObjectBase owner)
        {
            return new List<IObjectRelation>();
        }

        /// <summary>
        /// Checks run in order and the first decisive one wins: a LimitCount of zero or less and
        /// EdgeSide relations, agents, Defaults relations, BaseOfElem children, then devices
        /// needing an agent the parent cannot provide; anything left is allowed only for internal
        /// agents, devices or logical channels. parent must be an IObject wherever it is cast.
        /// </summary>
        public bool IsSupportNewNodes(IObjectBase parent, IObjectRelation rel)
        {
            if (rel.LimitCount <= 0 || rel.Type == Relation.EdgeSide)
                return false;
            IObjectDefinition child = rel.Object;
            if (child.IsAgent() || child.CheckTag(TagID.ExternalAgent)) 
                return false;
            if (rel.Type == Relation.Defaults)
                return FunctDictionary.IsAllowedSelectObject((IObject)parent, rel.Object);
            if (child.Type == ObjectType.BaseOfElem)
                return !parent.Definition.IsLogicalType();
            bool isDevice = child.IsDevice();
            if (isDevice)
            {
                if (parent.Definition.IsAgent() 
                    || PairObjects.IsObjectWaitingAgents((IObject)parent) && (FunctDictionary.DefinitionAgentForDevice(child, parent.Definition) == null))
                    return false;
            }
            return child.CheckTag(TagID.InternalAgent) || isDevice || child.IsLogicalChannel();
        }

        public virtual bool UseRightLogic()
        {
            return false;
        }

        public virtual bool CopyOPCIDforChangeType()
        {
            return false;
        }
    }
}
