/*
 * Holds fixed numeric object identifiers and protocol name strings as compile-time constants
 * shared by the rest of the program; nothing here is computed at run time.
 */
namespace VELRENIA.Utils {
    public static class Consts {
        // For *_P devices 
        public const int VELRENIAServerObjectID = 500000;

        // For *_L devices
        public const int VELRENIAAddressSpaceID = 500014;


        public const int TemplatesChannelID = 601013;

        /// <summary>
        /// The five channel IDs, TCP through optoport, form the consecutive run 500017 to 500021.
        /// </summary>
        public const int OptoportChannelID = 500021;

        // Модемный канал
        public const int ModemChannelID = 500020;

        // Канал RS-232
        public const int RS232ChannelID = 500019;

        // Канал RS-485
        public const int RS485ChannelID = 500018;

        // Канал TCP
        public const int TCPChannelID = 500017;

        /// <summary>
        /// Like the templates channel ID, this lies outside the 5000xx range used by most other IDs
        /// here.
        /// </summary>
        public const int ElectricGroup = 400082;

        // Счетчики ЭЭ
        public const int VALNEVIA_S_04ID = 500006;
        public const int VALNEVIA_S_05ID = 500156;
        public const int VALNEVIA_S_07ID = 500221;

        /// <summary>
        /// Agent IDs have no fixed offset from their meter IDs: 500004 is below 500006, 500157
        /// above 500156 and 500220 below 500221, so each must be taken by name.
        /// </summary>
        public const int Agent_VALNEVIA_S_04ID = 500004;
        public const int Agent_VALNEVIA_S_05ID = 500157;
        public const int Agent_VALNEVIA_S_07ID = 500220;

        // Модем
        public const int VALNEVIA_MK_01ID = 500028;
        public const int Agent_VALNEVIA_MK_01ID = 500029;

        public const int PLCObjectID = 500010;
        public const int PLCCounterObjectID = 500193;
        public const int SIM1ObjectID = 500074;
        public const int SIM2ObjectID = 500076;
        /// <summary>
        /// GSM client IDs are not contiguous: client 1 is 500073, while clients 2 to 4 are 500077
        /// to 500079.
        /// </summary>
        public const int GSMClient1ObjectID = 500073;
        public const int GSMClient2ObjectID = 500077;
        public const int GSMClient3ObjectID = 500078;
        public const int GSMClient4ObjectID = 500079;
        public const int GSMServerObjectID = 500075;

        // Модуль управления расписаниями
        public const int ScheduleManagement = 500255;

        // Максимальное количество отображаемых на одном графике графиков
        public const int DisplayParametersLimit = 16;

        public const string DLMSProto = "DLMS";

        public const string DLMSMeta = "DLMS_META";

        public const string DMLSMetaUseDefault = "UseDefault";
        public const string DLMSMetaNotForGet = "NotForGet";
    }
}
