using System.Collections.Generic;
using System.Linq;
using OPCBase;

namespace Grid
{
    /// <summary>
    /// What the dictionary's types are. An agent (представитель) is an object of type Agent, XAgent
    /// or StationConfig that stands for a device on a logical channel; a device is a physical
    /// device (Device, DeviceController), which hangs under the external devices; a logical
    /// channel is a Channel, which holds agents; a server is a Server, CONFIG_SERVER or a type of
    /// the Tag_ConfigServer subtype.
    /// </summary>
    public static class DefinitionExtensions
    {
        public static bool IsAgent(this IObjectDefinition definition)
        {
            return definition.Type == ObjectType.Agent || definition.Type == ObjectType.XAgent || definition.Type == ObjectType.StationConfig;
        }

        public static bool IsDevice(this IObjectDefinition definition)
        {
            return definition.Type == ObjectType.Device || definition.Type == ObjectType.DeviceController;
        }

        public static bool IsLogicalChannel(this IObjectDefinition definition)
        {
            return definition.Type == ObjectType.Channel;
        }

        public static bool IsServer(this IObjectDefinition definition)
        {
            return definition.Type == ObjectType.Server || definition.Type == ObjectType.CONFIG_SERVER
                || definition.SubType.ID == ObjectSubtype.Tag_ConfigServer;
        }

        /// <summary>
        /// A logical object of the energy system (a metering unit), to which meter agents link.
        /// </summary>
        public static bool IsLogicalObject(this IObjectDefinition definition)
        {
            return definition.Type == ObjectType.Unit;
        }

        /// <summary>
        /// A logical type: a logical channel or a logical object, rather than a physical part.
        /// </summary>
        public static bool IsLogicalType(this IObjectDefinition definition)
        {
            return definition.IsLogicalChannel() || definition.IsLogicalObject();
        }

        public static bool CheckTag(this IObjectDefinition definition, TagID tag)
        {
            return definition.Tags.Any(t => t.ID == tag);
        }

        /// <summary>
        /// Whether the type carries every one of the tags.
        /// </summary>
        public static bool CheckTags(this IObjectDefinition definition, IEnumerable<TagID> tags)
        {
            return tags.All(definition.CheckTag);
        }

        public static Grid.IPropertyDefinition PropertyStaticByType(this IObjectDefinition definition, PropertyType type)
        {
            return definition.PropertiesStatic.FirstOrDefault(p => p.Type == type);
        }

        public static bool AllowSetPropertyValue(this Grid.IPropertyDefinition definition)
        {
            return (definition.AccessRight & AccessRight.Write) != 0;
        }

        /// <summary>
        /// Whether the value may be set and copied to another object: settable and not tagged
        /// NotCopyParameters.
        /// </summary>
        public static bool AllowSetAndCopyPropertyValue(this Grid.IPropertyDefinition definition)
        {
            return definition.AllowSetPropertyValue() && !definition.CheckTag(TagID.NotCopyParameters);
        }

        /// <summary>
        /// The links to objects the dictionary requires (a relation with RequiredCount above 0).
        /// </summary>
        public static IEnumerable<ILink> RequiredLinks(this IEnumerable<ILink> links, IDictionary dictionary)
        {
            return links.Where(l => dictionary.RelationBetweenObjects(l.From.Definition, l.To.Definition)?.RequiredCount > 0);
        }

        /// <summary>The id of the relation as the storage keeps it.</summary>
        public static int ToLinkObjectId(this Relation relation)
        {
            return (int)relation;
        }

        public static Relation ToRelation(this int linkObjectId)
        {
            return (Relation)linkObjectId;
        }

        /// <summary>Whether the OPC quality is of the uncertain kind (bits 64 of the mask 192).</summary>
        public static bool IsUncertain(this Quality quality)
        {
            return ((int)quality & (int)Quality.Mask) == (int)Quality.Uncertain;
        }
    }
}
