/*
 * Static classes of constants that give roles to dictionary codes, so callers can name a property
 * type, tag or relation without the bare enum member or number. Most are typed PropertyType, TagID
 * or Relation. VELRENIATags and TagConsts hold plain ints in the same tag range. Being const, each
 * value is copied into the code that uses it, so changing one means rebuilding its users.
 */
namespace Grid
{
    /// <summary>
    /// Constant holders that name dictionary properties, tags and relations by their role. A
    /// member that names an existing PropertyType, TagID or Relation takes that member; the rest
    /// take codes the dictionary does not give: property types from 10100 and tags from 40100.
    /// </summary>
    public static class TagValues
    {
        /// <summary>
        /// Aliases of the virtual last-good properties for schedules, tariff schedules and device
        /// templates.
        /// </summary>
        public static class VirtualProperty
        {
            public const PropertyType ScheduleCheck = PropertyType.VirtLastGoodSchedule;
            public const PropertyType IsScheduleTariff = PropertyType.VirtLastGoodTariffSchedule;
            public const PropertyType TemplateCheck = PropertyType.VirtLastGoodDeviceTemplate;
        }
    }

    public static class TagIDs
    {
        public static class Prop
        {
            /// <summary>
            /// SerialNumber here is the same PropertyType as Props.Serial in the mobile constants,
            /// so the two compare equal.
            /// </summary>
            public const PropertyType SystemDeviceAddress = PropertyType.DeviceAddress;
            public const PropertyType SerialNumber = PropertyType.SerialNumber;
            public const PropertyType Comment = PropertyType.Comment;
        }

        public static class Para
        {
            /// <summary>
            /// The first added tag code; the added tag codes run from 40100 to 40119 across these
            /// classes, one member each, so none repeats.
            /// </summary>
            public const TagID LimiterExtended = (TagID)40100;
        }

        public static class Config
        {
            /// <summary>
            /// The same value as TagsEx.Config, so the two are interchangeable.
            /// </summary>
            public const TagID System = TagID.VELRENIAConfig;
            public const TagID InterfaceList = TagID.VELRENIAConfigInterfaces;
            public const TagID InterfacePLC = TagID.VELRENIAConfigInterfacePLC;
            /// <summary>
            /// Prism is the one interface here without a dictionary member, so it takes an added
            /// code.
            /// </summary>
            public const TagID InterfacePrism = (TagID)40101;
            public const TagID InterfaceRS485 = TagID.VELRENIAConfigInterfaceRS485;
            public const TagID InterfaceTCP = TagID.VELRENIAConfigInterfaceEthernet;
            public const TagID InterfaceZigBee = TagID.VELRENIAConfigInterfaceZigBee;
            public const TagID InterfaceGPRS = TagID.VELRENIAConfigInterfaceGSM;
            public const TagID ArchCntrlList = TagID.VELRENIAConfigRelay;
            public const TagID ArchCntrlModule = (TagID)40102;
            /// <summary>
            /// Config.FactoryScript (40103) and Dict.FactoryScript (40104) share a name but are
            /// different tags.
            /// </summary>
            public const TagID FactoryScript = (TagID)40103;
        }

        public static class Dict
        {
            public const TagID FactoryScript = (TagID)40104;
            /// <summary>
            /// The four script tags take consecutive codes, 40105 to 40108, in the order of their
            /// numbers.
            /// </summary>
            public const TagID ScriptArch1 = (TagID)40105;
            public const TagID ScriptArch2 = (TagID)40106;
            public const TagID ScriptArch3 = (TagID)40107;
            public const TagID ScriptArch4 = (TagID)40108;
        }
    }

    public static class Structure
    {
        public const TagID Object = (TagID)40109;
    }

    public static class TagsEx
    {
        public const TagID Config = TagID.VELRENIAConfig;
        public const TagID TarificationPolicy = (TagID)40110;
        public const TagID PolicyTariffZone = (TagID)40111;
        public const TagID PolicyDL = (TagID)40112;
        public const TagID Association = (TagID)40113;
    }

    /// <summary>
    /// Tag codes as plain numbers; callers cast them to TagID.
    /// </summary>
    public static class VELRENIATags
    {
        /// <summary>
        /// Plain ints, so a use reads (TagID)VELRENIATags.ScriptDevice, which gives tag 40114.
        /// </summary>
        public const int ScriptDevice = 40114;
        public const int PropertyListWhiteTag = 40115;
        public const int PropertyListBlackTag = 40116;
        public const int EditPropertyBlackTag = 40117;
    }

    public static class TagConsts
    {
        /// <summary>
        /// Ints as well, 40118 and 40119, the last two added tag codes.
        /// </summary>
        public const int NetMapObject = 40118;
        public const int CommMap = 40119;
    }

    public static class PropDataType
    {
        /// <summary>
        /// The first added property code; the added property codes run from 10100 to 10111 across
        /// these classes, one member each.
        /// </summary>
        public const PropertyType DevRandomID = (PropertyType)10100;
    }

    public static class PropType
    {
        public const PropertyType Subscribed = (PropertyType)10101;
        /// <summary>
        /// An alias of PropertyType.LogicalType under another name.
        /// </summary>
        public const PropertyType LogicalChannelType = PropertyType.LogicalType;
    }

    public static class PropertyTypes
    {
        public const PropertyType ReconnectRequired = (PropertyType)10102;
        public const PropertyType DLMS_OUT_RELAY_MODE = (PropertyType)10103;
        public const PropertyType DLMS_PROPERTY_EVENTS_LOG = (PropertyType)10104;
    }

    public static class IerarhType
    {
        /// <summary>
        /// The relation of a child to its parent, the same Contains that InstantStoreStrategy and
        /// the dictionary reader use when no relation is given.
        /// </summary>
        public const Relation CHILD = Relation.Contains;
    }
}

namespace Grid.DataMiner.Mobile.Constants
{
    /// <summary>
    /// Properties of a meter agent used by the mobile poll.
    /// </summary>
    public static class Props
    {
        public const PropertyType Active = PropertyType.Active;
        public const PropertyType Serial = PropertyType.SerialNumber;
        public const PropertyType ProfileType = PropertyType.ProfileType_1410;
        public const PropertyType ErrorsCount = PropertyType.ErrorCount;
        public const PropertyType TimeoutsCount = PropertyType.NoAnswerCount;
        public const PropertyType DateEvents = PropertyType.EventsTimestamp;
        /// <summary>
        /// The seven properties from 10105 to 10111 take added codes; the six above them are
        /// aliases of dictionary members.
        /// </summary>
        public const PropertyType NetAddressDialStart = (PropertyType)10105;
        public const PropertyType AutoQuery = (PropertyType)10106;
        public const PropertyType OnlyEvent = (PropertyType)10107;
        public const PropertyType EnumerationFromIndication = (PropertyType)10108;
        public const PropertyType ComErrorsOn = (PropertyType)10109;
        public const PropertyType RelayOn = (PropertyType)10110;
        public const PropertyType ControlTariff = (PropertyType)10111;
    }
}
