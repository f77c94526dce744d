namespace Grid
{
    /// <summary>
    /// Kind of a dictionary object type (IObjectDefinition.Type). GROUP and Group are one kind
    /// under two spellings, as are Channel and Worker (a logical channel, which a sandbox works).
    /// </summary>
    public enum ObjectType
    {
        UNKNOWN = 0,
        Server,
        Device,
        Agent,
        XAgent,
        Channel,
        PowerChannelNetwork,
        StationConfig,
        EquipmentSet,
        CONFIG_SERVER,
        Tag,
        GROUP,
        Group = GROUP,
        Area,
        Unit,
        Conf,
        DeviceController,
        BaseOfElem,
        ChannelRequestServer,
        Worker = Channel,
        KANAL,
        Invisible
    }

    /// <summary>
    /// Subtype of a dictionary object type (IObjectSubtypeDefinition.ID); 0 is none.
    /// </summary>
    public enum ObjectSubtype
    {
        Undefined = 0,
        Channel,
        ChannelForReserve,
        MasterChannelToServer,
        ResChannelToServer,
        RadioWatch,
        SubbloksChannelController,
        Tag_ConfigServer
    }
}
