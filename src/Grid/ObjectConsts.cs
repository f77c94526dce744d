using VELRENIA.Utils;

namespace Grid
{
    /// <summary>
    /// Идентификаторы типов объектов словаря (Definition.ID), по которым ищутся корни и папки
    /// дерева. Числа, уже известные по VELRENIA.Utils.Consts, взяты оттуда; для остальных
    /// словарь не даёт кода, и им отведены значения с 900000, вне занятых идентификаторов.
    /// </summary>
    public enum ObjectConsts
    {
        /// <summary>
        /// Корень дерева коммуникаций сервера сбора данных
        /// </summary>
        Communication = 900000,
        CtgCommunications = Communication,
        /// <summary>
        /// Объект сервера VELRENIA: корень коммуникаций конфигуратора (500000)
        /// </summary>
        AgentValnevia9000 = Consts.VELRENIAServerObjectID,
        Statistics = 900001,
        LogSettings = 900002,
        Device = 900003,
        System_lib = 900004,
        DBInitParams = 900005,
        AutomaticQueryParamsFolder = 900006,
        TimeSyncParamsExtFolder = 900007,
        CanRead = 900008,
        AutomaticCanRead = 900009,
        Logical_Virtual_Communicator = 900010,
        PROJECT = 900011,
        TYPE_Object_Device = 900012,
        CtgSharingsObj = 900013,
        ValneviaDrv = 900014,
        Big = 900015,
        SPODES2 = 900016,
        SPODES3 = 900017,
        SPODES2M5 = 900018,
        PowerM = 900019
    }
}
