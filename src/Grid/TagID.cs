using System;

namespace Grid
{
    /// <summary>
    /// Several ranges are set by a start member and filled by implicit increments (e.g.
    /// ExternalDevices = 13001, PhoenixStorageTemplates = 20002); adding a member in the middle of
    /// such a run renumbers the ones after it.
    /// </summary>
    public enum TagID
    {
        AnyTag = -1, //специально для UI
        NoTag = 0,   //специально для UI
        FunctionTM = 1,
        FunctionCentersTM = 2,
        FunctionOscillography = 5,
        FunctionUniversalTimeSystem = 11,
        FunctionElectricAccount = 12,
        FunctionTU = 15,
        FunctionStorage = 18,
        FunctionNet = 20,
        FunctionCommunicationProvider = 23,
        FunctionPhaseAccount = 24,
        FunctionMonitoring = 25,
        ConstantBaudRate = 26,
        TS = 27,
        TimeShift = 28,
        FunctionTraffic = 29,
        FunctionDebug = 30,
        FunctionHotReserve = 31,
        FunctionDiagnostics = 32,
        FunctionCurrentData = 33,
        SharedObject = 35,
        /// <summary>
        /// Любой тег (Диапазон для Типа)
        /// </summary>
        BeginRangeGroup = 1000,
        /// <summary>
        /// Measured-quantity tags start at 1012; BeginRangeGroup (1000) marks the start of the
        /// range.
        /// </summary>
        CosFi = 1012,
        P = 1013,
        S = 1014,
        Q = 1015,
        U = 1016,
        I = 1017,
        F = 1018,
        T = 1019,
        /// <summary>
        /// Угол между U и I, более общий случай - угол между векторами
        /// </summary>
        FiAngle = 1024,
        /// <summary>
        /// Уровень гармоник напряжения
        /// </summary>
        HarmonicCoeff = 1025,
        /// <summary>
        /// Параметр, описывающий магнитное поле, измеряемое датчиком
        /// </summary>
        MagneticField = 1030,
        /// <summary>
        /// Любая фаза (диапазон для Типа)
        /// </summary>
        PhaseSum = 1090,
        /// <summary>
        /// PhaseSum (1090) is the "any phase" marker and PhaseA..PhaseC follow at 1091..1093.
        /// </summary>
        PhaseA = 1091,
        PhaseB = 1092,
        PhaseC = 1093,
        Harmonics = 1098,
        Tariff = 1099,
        /// <summary>
        /// Любой тариф (Диапазон для Типа)
        /// </summary>
        TarifSum = 1031,
        /// <summary>
        /// Tariff tags: Tarif1..Tarif8 are 1032..1039, so tariff n maps to 1031 + n, where TarifSum
        /// (1031) means any tariff; the separate Tariff tag is 1099.
        /// </summary>
        Tarif1 = 1032,
        Tarif2 = 1033,
        Tarif3 = 1034,
        Tarif4 = 1035,
        Tarif5 = 1036,
        Tarif6 = 1037,
        Tarif7 = 1038,
        Tarif8 = 1039,
        /// <summary>
        /// Процент небаланса
        /// </summary>
        ImbalancePercent = 1040,
        /// <summary>
        /// Небаланс
        /// </summary>
        Imbalance = 1041,
        /// <summary>
        /// Устройства ввода-вывода (Диапазон для Типа)
        /// </summary>
        AnalogInput = 1100,
        /// <summary>
        /// Интегральный входной параметр: Значением является : текущее значение + множитель.
        /// </summary>
        IntergalInput = 1101,
        /// <summary>
        /// Счетчик импульсов. Значением является сумма импульсов, приходящая в
        /// единичном кадре. Итоговая сумма рассчитывается с учетом множителя.
        /// </summary>
        CountedInput = 1102,
        /// <summary>
        /// Дискретный УИУ (Диапазон для Типа)
        /// </summary>
        IUDiscreteInput = 1104,
        /// <summary>
        /// Аналоговый УИУ (Диапазон для Типа)
        /// </summary>
        IUAnalogInput = 1106,
        DiscreteInput = 1108,
        IUDiscreteOutput = 1109,
        DiscreteOutput = 1115,
        /// <summary>
        /// Программные входы (Диапазон для Типа)
        /// </summary>
        SoftwareAccounting = 1300,
        SoftwareIU = 1301,
        SoftwareDirectIU = 1302,
        MinerPknew = 1306,
        /// <summary>
        /// Теги для интерфейса ПКН
        /// </summary>
        OPCMainObjectImport = 11000,
        /// <summary>
        /// Любое корень (в качестве параметра 0 - для IIdentity и 1 для IObaserver и IIdentity)
        /// </summary>
        LocateToRoot = 13000,
        /// <summary>
        /// Любое устройство связанное с ЭКП через FARGO
        /// </summary>
        ExternalDevices,
        /// <summary>
        /// Объект может принадлежать любому комплексу
        /// </summary>
        LocateToComplectKP,
        /// <summary>
        /// Implicit value 13003, after LocateToComplectKP (13002).
        /// </summary>
        ExternalTM,
        /// <summary>
        /// дубликаты строк
        /// </summary>
        AllowDublicateNumbers,
        /// <summary>
        /// Объект в ходе выполнения команды ждёт ответа от AGENTа
        /// </summary>
        ObjectWaitingAgents = 13009,
        /// <summary>
        /// Если тэг есть (в параметрах), то этот клин будет определять номер логического канала клиента для логического интерфейса
        /// в командной строке запуска.
        /// </summary>
        SetupProtocolLogicalChannel,
        /// <summary>
        /// DenyRepository follows implicitly at 13018.
        /// </summary>
        AllowRepository = 13017,
        DenyRepository,
        /// <summary>
        /// у объекта с типом TagID.DenyChangeTypeTo нельзя поменять тип
        /// </summary>
        DenyChangeTypeTo = 13027,
        /// <summary>
        /// у объекта с типом TagID.DenyChangeTypeFrom нельзя поменять тип - родителем
        /// </summary>
        DenyChangeTypeFrom,
        /// <summary>
        /// пароли прибора хранятся в HEX
        /// </summary>
        PasswordInHex = 13109,
        /// <summary>
        /// при экспорте в csv не копировать свойство
        /// </summary>
        DenyPropertyCopy,
        /// <summary>
        /// зависит от настройки резервирования каналов
        /// </summary>
        DependAtReserveSettings,

        /// <summary>
        /// Любая Составная Группа объектов (Соответствие серии и типу)
        /// </summary>
        BeginRangeFactory = 19000,
        /// <summary>
        /// Manufacturer tags must stay strictly between BeginRangeFactory (19000) and
        /// EndRangeFactory (19999); FactoryFrunze is 19004.
        /// </summary>
        FactoryVALNEVIA = 19003,
        FactoryFrunze,
        EndRangeFactory = 19999,
        /// <summary>
        /// Активный объект
        /// </summary>
        PhoenixActiveObject = 20001,
        /// <summary>
        /// Implicit value 20002; PhoenixIzmPairs resumes at an explicit 20004.
        /// </summary>
        PhoenixStorageTemplates,
        PhoenixIzmPairs = 20004,
        PhoenixConfigInterfaceCAN = 20006,
        PhoenixConfigInterfaceRS,
        PhoenixSelectTemplate,
        /// <summary>
        /// Устанавливает адресацию для контроллера
        /// </summary>
        PhoenixSetAdrController,
        /// <summary>
        /// The explicit 20011 and 20013 leave 20012 unused; PhoenixNextAdrIED onward continue
        /// implicitly from 20014.
        /// </summary>
        PhoenixNextAdrTypeIED = 20011,
        PhoenixTemplateProperty = 20013,
        PhoenixNextAdrIED,
        PhoenixCalculatedAdrIEC,
        PhoenixSyncProperts,
        PhoenixTemplateIuXml,
        /// <summary>
        /// Автомат для поиска групп и шаблонов
        /// </summary>
        PhoenixGroupTemplatesIu,
        PhoenixMeasureIuXml,
        PhoenixMoveObjConfigDat,

        /// <summary>
        /// чтобы не тянуть в библиотеку Object.cs, создана ещё одна группа обюъектов для 
        /// подстановки правил
        /// </summary>
        SubstitutionRule = 21000,
        /// <summary>
        /// DeviceRS485, DeviceCAN and DeviceLAN follow at 21004..21006.
        /// </summary>
        DeviceRS232 = 21003,
        DeviceRS485,
        DeviceCAN,
        DeviceLAN,

        /// <summary>
        /// VELRENIA is 32000, but most VELRENIA* tags are explicitly below it (31930..31998) and
        /// VELRENIAConfigFunctionUSPD is 32001; the VELRENIA value does not bound this group.
        /// </summary>
        VELRENIA = 32000,
        // теги влияющие на запись Имени
        SaveName = 31931,
        DataExchange = 31932,
        /// <summary>
        /// Разрешить конфигурирование техно-списком
        /// </summary>
        VELRENIAAllowConfigByTemplate = 31936,
        VELRENIAMain = 31933,
        VELRENIACommunicationConfig = 31997,
        MDCEPCLogs = 31930,
        VELRENIAConfig = 31996,
        VELRENIAAux = 31995,
        VELRENIAEnergy = 31994,
        VELRENIAProfile = 31993,
        VELRENIAEventLogs = 31992,
        MDCPKE = 31991,
        VELRENIAZigBeeNet = 31990,
        MDCPLCNet = 31989,
        MDCRF = 31955,
        VELRENIA_RCD = 31956,
        VELRENIALevel1 = 31988,
        VELRENIALevel2 = 31987,
        VELRENIALevel3 = 31986,

        /// <summary>
        /// Приборы с мат. обеспечением
        /// </summary>
        MDCMB_02Compatible = 31939,
        /// <summary>
        /// выходы управлени
        /// </summary>
        VELRENIALoadControlObject = 31937,
        /// <summary>
        /// Сам входной-сигнал (напр Iu1) IRelays
        /// </summary>
        VELRENIAMonitoredObject = 31940,
        // Интерфейсный объект-списка определенные индексом логического порта
        VELRENIACommunicationConfigChannel = 31984,
        // -"- определенные внутренним номером устройства
        VELRENIACommunicationConfigDevice = 31983,
        VELRENIAConfigInterfacePLC = 31982,
        VELRENIAConfigInterfaceRS485 = 31981,
        VELRENIAConfigInterfaceGSM = 31980,
        // конфигурации абстрактной группы измерений
        VELRENIAConfigMeasurementGroup = 31970,
        VELRENIAConfigInterfaceEthernet = 31974,
        VELRENIAConfigInterfaceZigBee = 31973,
        VELRENIAConfigAuthorization = 31972,
        VELRENIAConfigTime = 31979,
        // результат выполнения
        VELRENIAConfigStateRelay = 31958,
        // - команда
        VELRENIAConfigRelay = 31978,
        VELRENIAConfigMeasurements = 31976,
        VELRENIAConfigTariffSchedule = 31975,
        VELRENIAConfigTariffScheduleActive = 31947,
        VELRENIAConfigTariffSchedulePassive = 31946,
        VELRENIAConfigTariffScheduleDays = 31943,
        VELRENIAConfigTariffScheduleWeeks = 31944,
        VELRENIAConfigTariffScheduleSeasons = 31945,
        VELRENIAAccount = 31977,
        VELRENIAConfigTransparentMode = 31967,
        VELRENIAConfigLCD = 31966,
        /// <summary>
        /// Планы опроса профилей накопленной активной энергии
        /// </summary>
        VELRENIAConfigSchedule = 31961,
        /// <summary>
        /// Команды обработки журнала событий и системных данных
        /// </summary>
        VELRENIAService = 31959,
        VELRENIAConfigDeviceState = 31957,
        VELRENIAConfigRegisterMonitors = 31960,
        VELRENIAConfigFunctionUSPD = 32001,
        VELRENIAConfigDeviceSettings = 31985,

        /// <summary>
        /// Объект, у которого чтение идёт из OPC, а запись напрямую через параметры
        /// </summary>
        VELRENIAConfigInterfaces = 31998,
        MDCLCDAutoLoop = 31964,
        MDCLCDManualLoop = 31963,
        MDCLCDManualLoopPhaseA = 31952,
        MDCLCDManualLoopPhaseB = 31951,
        MDCLCDManualLoopPhaseC = 31950,
        MDCLCDRequired = 31954,
        MDCLCDManualDefault = 31953,
        VELRENIAConfigExport = 31949,
        VELRENIAConfigReport = 31948,
        VELRENIAConfigForTemplate = 31942,
        VELRENIAConfigSkipTemplateItem = 31941,

        /// <summary>
        /// Разрершить Клиенту (OPC) видеть и изменять свойства
        /// </summary>
        GeConfigureProperty = 30000,
        PropertyPknewVisible = 30001,
        PropertyPknewVisibleAdmin = 30004,

        /// <summary>
        /// Признак типового объекта (коммуникации 1107): "Показания, значение" ответа прибора
        /// </summary>
        MeteringInterpretationIndication = 30500, // COS tags Group InterpretationData
        /// <summary>
        /// Признак типового объекта: (коммуникации 1107): "Показания, значение - расхода"
        /// </summary>
        MeteringInterpretationConsumption = 30501, // COS tags Group InterpretationData

        /// <summary>
        /// Объект - интегральный входной параметр, значение - текущее - +множитель.
        /// </summary>
        MeteringTypeIntegral = 30510,
        MeteringIntervalTypeAnalog = 30511, // cos tags Group IntervalType
        MeteringIntervalTypeMoment = 30521, // cos tags Group IntervalType

        MeteringTypeProfile = 30520, // cos tags Group Type
        MeteringTypeProfile1 = 30522,

        /// <summary>
        /// Объект, который не интегрируется по свойству Название
        /// </summary>
        ForRecursiveImport = 30766,
        /// <summary>
        /// Объект, который не интегрируется по свойству Название только при интеграции проекта
        /// </summary>
        ForImport = 30767,

        VELRENIANotForAdd = 31938,
        GraphicObject = 30002,
        /// <summary>
        /// Declared among 30000-range tags but actually in 23000.
        /// </summary>
        TypeCategory = 23002,
        ValueCategory = 23003,

        /// <summary>
        /// Признак классификатора
        /// </summary>
        SwiftObject = 31001,
        /// <summary>
        /// Использовать свойство пользователя в булевых выражениях
        /// </summary>
        UserCommand = 30003,

        /// <summary>
        /// Historical is 34, the basic-tag range near SharedObject, despite its position at the
        /// end.
        /// </summary>
        Historical = 34,

        // Другие имена тех же тегов
        Undefined = NoTag,
        ABDevice = ObjectWaitingAgents,
        NotCopyParameters = DenyPropertyCopy,
        ExternalDevices_Add = ExternalDevices,
        ПоставщикВнешнихУстройств = ExternalDevices,

        // Теги без кода в словаре: значения с 40000, вне занятых диапазонов.
        CheckHoles = 40000,
        DLMS = 40001,
        DLMSAgent = 40002,
        OpcSharedChannelObject = 40003,
        OPCParentDataActive = 40004,
        ExternalAgent = 40005,
        InternalAgent = 40006,
        FirstDeviceInlist = 40007,
        HideObject = 40008,
        MainModule = 40009,
        PARAMETER_IS_CHANGED = 40010,
        ProtocolContainerDayTag = 40011,
        ProtocolSettings = 40012,
        RESERVE = 40013,
        RepoElectricMeter = 40014,
        RepoGasMeter = 40015,
        RepoHeatMeter = 40016,
        UnlimitedObject = 40017,
        КПConfigParams = 40018,
        НастраиваемыйСписок_ПКВС = 40019,
        НетПоискаPnP = 40020,
        СсылкаНаСостав = 40021
    }
}
