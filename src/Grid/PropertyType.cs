using System;

namespace Grid
{
    /// <summary>
    /// Типы свойст
    /// </summary>
    public enum PropertyType
    {
        /// <summary>
        /// AnyProperty and NoProperty are sentinels for "match any" and "none"; they sit outside
        /// the positive identifier space used by real settings.
        /// </summary>
        AnyProperty = -1,
        NoProperty = 0,

        /// <summary>
        /// Identifiers are fixed numeric codes, not a sequence, so a new member needs an explicit
        /// unused value; an implicit value would follow the previous member and could collide.
        /// </summary>
        ARK2Forever = 1,
        RangeMechOutTable = 3,
        SyncMax = 9,
        SyncMin = 11,
        PeriodCorr = 13,
        /// <summary>
        /// Kept only for compatibility; AddressObjInf and its numbered variants use their own
        /// identifiers, 21 to 29.
        /// </summary>
        BaseAddressObjInf = 16, // Для совместимости
        DirectConnection = 17,
        MaxIdCounterUchet = 18,
        /// <summary>
        /// AddressObjInf1..AddressObjInf8 follow contiguously at 22..29, so slot n can be computed
        /// as AddressObjInf + n.
        /// </summary>
        AddressObjInf = 21, // Количество информационных объектов для ObjectInformation101
        AddressObjInf1 = 22,
        AddressObjInf2 = 23,
        AddressObjInf3 = 24,
        AddressObjInf4 = 25,
        AddressObjInf5 = 26,
        AddressObjInf6 = 27,
        AddressObjInf7 = 28,
        AddressObjInf8 = 29,
        TCPIPPort = 32,
        AddressFail = 34, //Количество неудачных попыток установки соединения
        DeviceAddress = 40,
        Activity = 44,
        BaseNumberChannel = 48,
        TimeSyncEventDelta = 53,
        SelfSyncBiasOn = 54,
        SelfSyncBiasOff = 55,
        VersionPO = 56,

        SuicideTimeoutAfter = 67,
        InternalTimeoutTM = 68,
        SuicideTimeoutBefore = 69,
        Time = 72,
        TimeStampData = 75,
        TimeRetention = 101,
        ModuleReservePower = 105,
        Station = 120,



        /// <summary>
        /// Период опроса данных групп 1..16 в кадрах (1 кадр = 200 мс)
        /// </summary>
        Group1PollInterval = 121,
        /// <summary>
        /// Group1PollInterval..Group16PollInterval reserve the block 121..136, one per group, so
        /// group n maps to 120 + n; 136 - 121 + 1 = 16 groups. Values are in frames of 200 ms, so 5
        /// frames is 1 second.
        /// </summary>
        Group16PollInterval = 136,



        /// <summary>
        /// Declared out of numeric order; the enum order carries no meaning, only the values do.
        /// </summary>
        SerialPortNumber = 643,
        AllowedCommunicationInterfaces = 157,
        SelectedCommunicationInterface = 158,
        TerminateIC = 160,
        FormEI = 161,
        ConfirmIC = 162,
        ConfirmCS = 163,
        GiveState = 164,
        TimestampCurr = 165,
        ReportTU = 171,
        ExitOnFirstAnswer = 176, //Аварийный выход при получении первого ответа
        WriteOffFileInterval = 252,
        KfUseMode = 259,
        UseModules = 261,
        UseScheduling = 264,
        IECGOSTCOTs = 268,
        TimeSyncEventLogRecordsCount = 279,
        EventLogRecordsCount = 280,
        KU = 310,
        KI = 311,
        MaxLogSize = 332,
        ThreeWiredModem = 347,  //Флаг использования трехпроводной связи с модемом (без управления DTR)
        MonitoringLossTime = 350,
        MonState = 351,
        StartAddressCommandTU = 359,
        StartAddressTIT = 362, //Начальный адрес ТИТ
        StartAddressTS = 363, //Начальный адрес ТС
        StartAddressTU = 364, //Начальный адрес ТУ
        NotResetFargo = 365, //Не сопровождать дубликаты значений ТС при гашении разрешающей ТС
        DeclineUnixTime = 366,
        NotifyDataQueue = 367, // Флаг, указывающий что данные обрабатываются приоритетно - Очереди.
        NotifyAbsentTime = 368,
        TelephoneNumber = 393, //Номер телефона для дозвона
        NumberInput = 394, //Номер канала
        ModemResetActivity = 398, //Стартовая активность сброса модема
        Allow2BytedAnswer = 402,
        LogLength = 404, //Разрешенная длина строки в логе
        CommonDataPriority = 406, //Приоритет исходящей строки Обычных данных
        InquireVectorDiag = 413, //Определяет как опрашивать вектор диагностики счетчика
        InquireTariff1 = 421,  //Тариф № 1
        InquireTariff2 = 422,  //Тариф № 2
        InquireTariff3 = 423,  //Тариф № 3
        Debug = 431,  //Уровень отладки
        DebugModem = 437, //Уровень отладки для Модема
        DebugChannel = 438, //Уровень отладки для ЛК
        LogDefAddr = 441, //Пользователь может менять изначально установленный уровень отладки
        ClearBufferData = 443,// Игнорировать данные ТИИ
        MemoryTotal = 450,  //(450) свойство показывающее общее количество памяти, доступной для выделения. RO
        MemoryFree = 451,  //(451) свойство показывающее количество свободной памяти, доступной для выделения. RO
        IsPasswordInHex = 452, //хранится ли пароль в HEX формате
        IUParams = 459, //параметры UINTERFACE
        BuiltInTS = 462, //Встроенный шлюз
        OscListInterval = 466, //Интервал опроса TOperatorList
        InitialZoneLong = 468, //Протяженность начальной зоны
        ShrinkLogPeriod = 469, //свойство задающее период автоматического сжатия журнала объекта
        TOAnswBegEnd = 470,    //Промежуток времени в течении которого можно начинать/заканчивать передавать данные
        MinCycCycle = 471, //длительность одного цикла слот таймеров автомата опроса объекта, секунды
        TOWaitCarrier = 474, //время ожидания появления несущей от модема
        PollingPeriod = 475, //Период отправки запросов на чтение счетчиков выборки мощности
        PeriodInquireTechProf = 481, //Период опроса технологических параметров
        TimeSyncPeriod = 487, //Период проверки часов на объекте
        TOPauseCycATA = 485,   //фиксированная пауза в цикле АТА
        TOOffHookCycATA = 486, //Длительность поднятия трубки в цикле АТА
        PeriodEventLogPolling = 489, //Период чтения таблицы событий из ГЭ. Актуально до 12 цикла и для каждого ГЭ свой приоритет очереди.
        /// <summary>
        /// Shares value 489 with PeriodEventLogPolling, so both names are the same enum value and
        /// cannot be told apart at runtime; ToString may return either name.
        /// </summary>
        JournalPollInterval = 489, //Период чтения таблицы событий из ГЭ, аналогичен по предназначению PeriodEventLogPolling
        PeriodMeasureTII = 491,
        PeriodMeasureTIT = 492,
        PeriodMeasureTS = 493,
        EventPollInterval = 500,
        MechOut = 502, //Признак дополнительного опроса механического вывода
        ExchangeProf1and2 = 503, // Обмен 1 и 2 типом профилей
        CommProfilePriority = 538, //Приоритет коммуникационного профиля
        IndicationPriority = 541, //Приоритет индикаций
        EventsPriority = 542, //Приоритет событий
        TechProfilePriority = 543, // Приоритет технологического профиля
        BkScanCOT = 547, //Опрос в станции заранее заданного списка технологических параметров
        CheckBusyChannel = 549, //Проверять занятость порта
        WaitSyncTime = 554, //Ждать полуминуту перед синхронизацией часов
        QueryLogSize = 555, //Размер лога запросов
        Numero137Buffs = 556,
        IECObjAddrSize = 557, //Количество байт для адреса объекта
        WinSize = 558, //Количество кадров в окне кория
        LCDLogSize = 560, //Размер лога слоя GMS - GridMeterService.LCD.log
        AccSrvLogSize = 561, //Размер лога слоя application - GridMeterService.AccountingService.log
        SpvisLogSize = 562, //Размер лога слоя application - GridMeterService.SpoonVisor.log
        SborLogSize = 563, // Размер лога слоя TIT - GridMeterService.log
        TimeSyncLogSize = 564, // Размер лога слоя GMSControllers - GridMeterService.TimeSynchronizationJournal.log
        SaveToDBLogSize = 565, // Размер лога слоя DB - GridMeterService.DataService.log
        TSTIILogSize = 566, // Размер лога слоя TII - GridMeterService.CommonDataController.TII.log
        PermitSystem = 578, //Разрешить системное регистрирование
        PermitBuffM = 579, //Разрешить системное регистрирование норм сети
        PermitFileT = 583, //Разрешить запись результатов в файл
        PermitCmdTU = 588, //Разрешить запись команд ТУ
        CP24 = 593, //Передача 24-битных данных
        LogicalSubtype = 595, //Присваивание логического подтипа объекту
        IECTitSVA = 597, // Тип данных SVA (нормализованное значение)
        /// <summary>
        /// Shares value 598 with ModeReceiveSettTIT, so both names are the same enum value.
        /// </summary>
        HashTITMode = 598, //Сигнализирует, что режим кэширования физических каналов включен
        IECPrioPolicy = 599, //Правила обработки ТС при смене приоритетов выполнения задач
        SmartSyncRCH = 600, //умный переход на резервный канал при пользовательском ограничении на доступные правила связи
        ReservePower = 605, //Резервный Источник Питания
        SwitchSpeed = 609, //Скорость обмена на время выполнения запроса
        Reset = 611, //Сброс счетчика
        PermitClockSync = 622, //Разрешение синхронизацию часов
        SyncDifference = 626, //Максимально допустимое расхождение во времени
        TcOffset = 638, //Часы объекта отличаются от эталонных на величину свойства
        JournalsAutoCorr = 648, //Автоподбор ГЭ для электросчетчика
        CommandsStrings = 651, //Страки команд для внешнего модема
        /// <summary>
        /// Declared here but numerically far away; a new member placed nearby must still be checked
        /// against 1512 and all other used values.
        /// </summary>
        CompatibilityMode = 1512,
        IntAddrInOut = 650, // Внутренний адрес устройства (IEC1107 и др.)
        TimeOut = 662,  //Таймаут. Из XML конфигурации.
        ModemResetTimeout = 671,  //Максимальное время на сброс модема
        TimeoutT0 = 673, //Таймаут Таймаут ожидания входных данных физического уровня
        TimeoutT1 = 674, //Таймаут Зарезервирован гостом ACSE и COSEM
        TimeoutT2 = 675, //Значение в дампе ПО классическая пауза тишины
        TimeoutT3 = 676, //ПРЕВЫШЕНИЕ ВРЕМЕНИ ОПРОСА ОБЪЕКТА
        TimeoutT4 = 1764,
        Timeout1Threshold = 679, //Таймаут 1 порог перехода
        Timeout2Threshold = 683, //Таймаут 2
        /// <summary>
        /// Bit mask over up to eight channels: bit 0 is the first, bit 7 the eighth, so a value of
        /// 5 selects the first and third.
        /// </summary>
        CurrentChannel = 690,    //Бит 0 - 1ГЭ, Бит 1 - 2ГЭ ... Бит 7 - 8ГЭ
        TypeReserve = 695,       //Тип подчинения
        DoCorrectTime = 700,     //Произвести корректировку часов электросчетчика
        TypeEvent = 708,         //Тип события
        TypeStation = 704,		//Тип станции
        AllwaysAckSync = 711, //Всегда квитировать синхронизацию
        EDT = 716, //Время ожидания ответа
        CurrStat = 727, //Состояние объекта
        LevelDebug = 728, //Уровень отладки
        AccessLevel = 729,//Уровень доступа
        Settings = 730, //Флаги, используемые для определения возможностей объекта, описанных в современных профиля хранения Банка конфигураций и создания нового объекта
        ModemCommandFile = 745,  //Файл с командами модема
        UseTelemechanics = 746, // Разрешение телемеханики
        DataFormat = 753, //Формат фрейма
        IECAckFormat = 754, //Типы квитирования протокола IEC
        /// <summary>
        /// QM0, QM1, QE0 and QE1 are paired with BaseSizeQM0..BaseSizeQE1 (950..953); note that QE0
        /// is 762 and QE1 is 761, the reverse of their names.
        /// </summary>
        QM0 = 759, //Признак "Опрашивать часы счетчика"
        QM1 = 760, //Признак "Сопровождать профили"
        QE0 = 762, //Признак "Опрашивать журнал событий"
        QE1 = 761, //Признак "Сопровождать журнал событий"

        /// <summary>
        /// Необходимо для сохранения технологического профиля вместе с коммуникационным
        /// </summary>
        SaveTechProfileAsComm = 649, //Сохранять технологический профиль в коммуникационном

        ConsiderTimeTransitionRules = 958,
        TypeParameter = 797, //тип параметра
        /// <summary>
        /// Shares value 932 with DebugTimers, so both names are the same enum value.
        /// </summary>
        DebugTimes = 932, // Отладка запусков таймеров
        MaskDozedCurr = 938,
        InquireTariff4 = 940,  //отдельно указанный 4й тариф
        PathEvent = 947, //Путь к папке с событиями
        MaxMemAlloc = 949, //Максимальное количество подлежащих распределению системной памяти
        BaseSizeQM0 = 950,
        BaseSizeQM1 = 951,
        BaseSizeQE0 = 952,
        BaseSizeQE1 = 953,
        /// <summary>
        /// Declared after BaseSizeQM0..BaseSizeQE1 but numerically just below them, at 948.
        /// </summary>
        BaseSize = 948,
        MaxArchiveRecordCount = 956, //Объем памяти под архива альтернативной модели, в записях
        ErrorLogSize = 959, //Объем памяти под лог ошибок записей конфигурации
        ArchiveStorageSize = 960, //Выделенный объем памяти под Архивы
        DataQueueStorageSize = 961, //Выделенный объем памяти под Слепки
        EventLogStorageSize = 962, //Выделенный объем памяти под Журнал событий
        SizeData = 963, //Выделенный объем памяти под Данные
        IndicationStorageSize = 964, //Выделенный объем памяти под Индикации
        LogStorageSize = 965, //Выделенный объем памяти под Журнал Банка Конфигураций
        DayDataStorageDeep = 966, //глубина хранения суточных архивов несписываемых альтернативной модели, мес
        MonthDataStorageDeep = 967, //глубина хранения месячных архивов несписываемых альтернативной модели, мес
        YearDataStorageDeep = 968, //глубина хранения годовых архивов несписываемых альтернативной модели, лет
        SizeApplicationPO = 969,
        DebugControllerServer = 970, //Уровень отладки. GridMeterService.CommDataController.log
        DebugTelemechanics = 971,
        DebugSubblocks = 972,
        DebugRetranslation = 973,
        DebugMsgService = 974,
        SizeSystemPO = 976,
        PeriodTemp = 984, //Период опроса Температуры
        SerialNumber = 987, //Серийный номер прибора
        /// <summary>
        /// MonitorData1..MonitorData10 occupy 1010..1019, so transformer n maps to 1009 + n.
        /// </summary>
        MonitorData1 = 1010, //Массив данных учета 1-й трансформатор. Состоит из данных и параметров.
        MonitorData2 = 1011, //Массив данных учета 2-й трансформатор. Состоит из данных и параметров.
        MonitorData3 = 1012, //Массив данных учета 3-й трансформатор. Состоит из данных и параметров.
        MonitorData4 = 1013, //Массив данных учета 4-й трансформатор. Состоит из данных и параметров.
        MonitorData5 = 1014, //Массив данных учета 5-й трансформатор. Состоит из данных и параметров.
        MonitorData6 = 1015, //Массив данных учета 6-й трансформатор. Состоит из данных и параметров.
        MonitorData7 = 1016, //Массив данных учета 7-й трансформатор. Состоит из данных и параметров.
        MonitorData8 = 1017, //Массив данных учета 8-й трансформатор. Состоит из данных и параметров.
        /// <summary>
        /// Shares value 1018 with Formula, so both names are the same enum value.
        /// </summary>
        MonitorData9 = 1018, //Массив данных учета 9-й трансформатор. Состоит из данных и параметров.
        MonitorData10 = 1019, //Массив данных учета 10-й трансформатор. Состоит из данных и параметров.
        NameType = 1058, // Наименование типа настройки
        ManualData = 1062, //Содержимое. Произвольное.

		UseAccounting = 1172, //Использовать как источник данных для автоматических функций учета (при доступности счетчика)

        PorogRegTemp = 1214, //Регистрация превышения температуры > этой, нарушение режима
        InquireMonthProf = 1343,   //профиль мощности месяца (накопленных за месяц)
        InquireDayProf = 1344,     //профиль мощности месяца (накопленных за день)
        InquireProf1 = 1345,  //профиль мощности 1
        /// <summary>
        /// Numerator and denominator pairs are interleaved: KU is 1355/1356 and KI is 1357/1358,
        /// regardless of declaration order.
        /// </summary>
        KU_Numerator = 1355,       //Числитель Коэффициента трансформации напряжения
        KI_Numerator = 1357,       //Числитель Коэффициента трансформации тока
        KU_Denominator = 1356,     //Знаменатель Коэффициента трансформации напряжения
        KI_Denominator = 1358,     //Знаменатель Коэффициента трансформации тока
        InquireProf2 = 1376,   //профиль мощности 2
        MaxDiffTime = 1407, //Максимальное значение расхождения времени объекта, при котором производится коррекция времени
        PeriodQueryTU = 1420, //Период опроса TU
        PeriodQueryTS = 1423, //Период опроса TS
        KU_Delim = 1428, //Делитель напряжения
        KI_Delim = 1429, //Делитель тока
        TypeInterface = 1446, //Тип интерфейса на внешний каналообразующий модуль
        /// <summary>
        /// IP address of the external module is 20, far below its neighbours; IPAddressClient and
        /// AllowedIP both use 1448.
        /// </summary>
        IPAddress = 20, //IP адрес внешнего каналообразующего модуля
        IPAddressClient = 1448, //IP адрес клиента
        DebugIU = 1449, //Уровень отладки УИ
        MaskChannels = 1460, //Маска каналов
        QueryDebug = 1490, //Доп. опции Logger-а
        InquireProfPhaseA = 1504, //профиль мощности фазы A
        InquireProfPhaseB = 1505, //профиль мощности фазы B
        InquireProfPhaseC = 1506, //профиль мощности фазы C
        TypeMeter = 1716, //ID типа счетчика
        ID_IED = 1718,
        InquireEventLog = 1744, //Агрегированное свойство (строка) и внутренний идентификатор журнала событий
        ErrorCount = 1745, //Количество ошибок
        PeriodMeasure = 1750, //Период опроса
        MaxMessageSize = 1754, //Максимальный размер сообщения УСПД
        HotReserve = 1755, //горячее резервирование
        TypeObject = 1757, //тип объекта
        AbsoluteAperture = 1759, // Абсолютное ограничение
        Denominator = 1760,
        PorogTimeoutT1 = 1761,
        PorogTimeoutT2 = 1762,
        PorogTimeoutT3 = 1765, //Пороговая точка: превышение Energy3
        PorogTimeoutT4 = 1766, //Пороговая точка: превышение Energy4
        Energy1 = 1767, //сквозная энергия за 1-е сутки
        Energy2 = 1768, //сквозная энергия за 2-е сутки
        /// <summary>
        /// сквозная энергия до полуночи
        /// </summary>
        Energy3 = 1769,
        /// <summary>
        /// сквозная энергия после полуночи
        /// </summary>
        Energy4 = 1770,
        /// <summary>
        /// Its comment gives 2048 as the default limit; that value is not set anywhere in this
        /// enum.
        /// </summary>
        MaxIdCounterIU = 1771, //лимит выдачи УИ (по умолчанию = 2048)

        Host2 = 1773, //запасной IP-адрес объекта
        DebugRadioClock = 1772, //Уровень отладки радиочасов
        DebugService = 1775,
        TempLogRecordsCount = 1776, //Количество журналов учета по температуре в архиве
        TypeServer = 1778, //Тип центра управления
        NumberInput2 = 1780,//Номер входа.
        DiagEventLogStorageSize = 1781,//Объем под диагностический журнал событий (количество записей)
        DigitIdent = 1782, //Флаг использования цифрового кода при идентификации по цифровому коду
        DebugWatchdog = 1783,
        IuOpcUserId = 1784,
        IuOpcPrintName = 1785,
        TemplateCsv = 1787, //Шаблон csv
        Options = 1800, //Свойство для хранения различных параметров прибора
        NTP = 1820,//Включить/выключить поддержку NTP
        NTPServer = 1821, //Адрес сервера NTP
        Task = 1832, //Назначение
        TypeBMRZ = 1834,//Свойство, определяющее тип БМРЗ (прототип/реальный)
        Teploenergetic = 1835,//Тип мощности(Кал/cек)
        Load = 1836, //Тип нагрузки tg(f)
        Constant = 1842,
        Capabilities = 1843, // Возможности прибора
        NTPLogSize = 1844,//Количество журналов NTP в архиве
        ChangeValue = 1845,
        ModeUSPDinMK01 = 1849, //TRUE, если УСПД работает в составе МК-01
        Profile2WriteArhiv = 1855, //Профили 120, которые надо писать в архив
        TM_prdata = 1856,
        SequenceWords = 1857, //Инвертированная последовательность слов
        SequenceBytes = 1858,//Инвертированная последовательность байт


        /// <summary>
        /// Сбалансированность профиля нагрузки
        /// </summary>
        BalanceTreshhold = 1484,
        /// <summary>
        /// Суммирование профилей нагрузки
        /// </summary>
        UseBalanceProfile = 1839,
        /// <summary>
        /// Канал учета
        /// </summary>
        AccountingChannel = 1395,
        /// <summary>
        /// Длительность сеанса
        /// </summary>
        SessionDuration = 208,
        /// <summary>
        /// Коэффициент масштабирования
        /// </summary>
        Coefficient = 309,
        /// <summary>
        /// Имя источника
        /// </summary>
        Name = 411,

        TimeSwitching = 95,
        StandardAddressesWithTU = 267,
        HoldTime = 93,
        PauseBetweenAttempts = 455,
        CountAttemptsInclude = 770,
        Inaccuracy = 1341,
        AuxQueryPeriod = 477,
        DeviceAddressStructure = 1256,
        ClientAddress = 1254,
        LogicalDeviceAddress = 1253,
        CancelCommand = 1378,
        LogicName = 1388,
        /// <summary>
        /// Параметры команды
        /// </summary>
        Command = 1350,
        /// <summary>
        /// Cостояние выполнения команды
        /// </summary>
        CommandState = 1353,
        /// <summary>
        /// Процент выполнения команды
        /// </summary>
        CommandProgress = 1351,
        /// <summary>
        /// Процент выполнения всех команды текущего запроса
        /// </summary>
        CommandsProgress = 1352,
        /// <summary>
        /// Результат выполнения команды
        /// </summary>
        CommandResult = 608,
        /// <summary>
        /// Тип структуры ПО
        /// </summary>
        TypeStructPO = 1375,
        Description = 1491,
        /// <summary>
        /// Порог времени разрывов интервалов Мощности и Рабочего времени
        /// </summary>
        TimeSuppressionThreshold = 98,
        /// <summary>
        /// Время подавления прерывания.
        /// </summary>
        TimeSuppressionOfRejection = 97,
        /// <summary>
        /// Номер события.
        /// </summary>
        EventCode = 278,
        /// <summary>
        /// Описание события.
        /// </summary>
        EventDescription = 640,
        /// <summary>
        /// Флаг включения правил перехода на летнее время.
        /// </summary>
        EnableDaylight = 1390,
        TypeProtocol = 702, //Тип протокола

        TypeInputTII = 107,
        Data = 184,
        MeasureUnit = 211,
        DelaySaveInDb = 216,
        SuppressQueries = 222,
        IdentChannel = 240,
        ServerName = 245,
        FileName = 246,
        ResetOnInterval = 253,
        SameSequence = 286,
        MACAddress = 340,
        MaskCenters = 343,
        UsingModem = 346,
        SubversionPO = 497,
        SqueezeLength = 508,
        FixedImplied = 515,
        EnableSettingsReserveChannel = 524,
        EnableSqueeze = 528,
        GUID = 774,
        NameChannelServer = 1443,
        UIDObject = 818,
        TimeZone = 855,
        DebugPluginManager = 928,
        DebugExchangeServer = 929,
        DaylightTransitionRules = 1003,
        NumberReserveChannel = 988,
        NumberReserveChannelOPC = 1433,
        NumberSectionLinkIni = 989,
        StateImport = 1249,
        LevelAssociateSection = 1466,
        EnableSeparateConfig = 1502,
        SeparateConfigData = 1503,
        CommentObject = 1706,
        SelectExecution = 1917,
        Tx485Activity = 175,
        LogicalType = 326,
        RTSPause = 484,
        Host = 247,
        UseTimeZone = 269,
        ModificationDevice = 348,
        Use_ratio_all_Tit = 257,
        ModeReceiveSettTIT = 598,
        MaskGroups = 341,
        AveragingTime = 102,
        OutputRangeOfSensor = 177,
        Inversion = 248,
        MaximumInput = 328,
        MinimumInput = 344,
        Deviation = 428,
        Threshold1 = 504,
        Threshold2 = 505,
        Threshold3 = 506,
        Threshold4 = 507,
        Threshold5 = 510,
        Threshold6 = 512,
        FilterTime = 516,
        Transformation = 518,
        Priority = 530,
        AuxDataPriority = 531,
        ControlBreakLoop = 307,
        ControlWorkTU = 306,
        Memo = 1024,
        PasswordFirstLevel = 453,
        PasswordSecondLevel = 454,
        PasswordThridLevel = 1477,
        StartProtocol = 1257,
        /// <summary>
        /// Same value as TelephoneNumber (393), so both names are the same enum value.
        /// </summary>
        PhoneNumber = 393,
        ObjectNumber = 775,
        MeasurementPointCode = 939,
        RS485Mode = 31,
        DataBits = 282,
        CountLogicChannels = 283,
        CommandRepeatCount = 284,
        StopBits = 287,
        ControlDb = 301,
        Parity = 302,
        MaxErrorsCount = 333,
        TimeoutCalculationMode = 590,
        DTRControl = 602,
        BaudRate = 632,
        TypeChannel = 697,
        ModemType = 701,
        /// <summary>
        /// Same value as IPAddressClient (1448), so both names are the same enum value.
        /// </summary>
        AllowedIP = 1448,
        State = 646,
        ObjectState = 1391,
        DebugLevel1 = 434,
        DebugLevel2 = 435,
        DebugLevel3 = 436,
        DebugLevel6 = 439,
        LogManager = 440,
        ActivityPeriod = 465,
        ActivityInterval = 251,
        ActivityControl = 724,
        ActivityBegin = 357,
        HaveConnection = 384,
        PollDevice = 1738,
        CareAboutConnectionTime = 744,
        ActivityBeginTime1 = 77,
        ActivityBeginTime2 = 78,
        ActivityBeginTime3 = 79,
        ActivityBeginTime4 = 80,
        ActivityEndTime1 = 81,
        ActivityEndTime2 = 82,
        ActivityEndTime3 = 83,
        ActivityEndTime4 = 84,
        FrameSize = 200,
        DataFieldSize = 1374,
        ConnectionTimeLimit = 408,
        ConnectionTimeOutNoLink = 667,
        ConnectionTimeOut = 672,
        /// <summary>
        /// Same value as TimeoutT1 (674), so both names are the same enum value.
        /// </summary>
        ConnectionTimeOutT1 = 674,
        QualityControl = 725,
        AnswerTimeOut = 668,
        OpeningTimeOut = 670,
        RemoteChangingParameters = 721,
        AnswerEndTimeOut = 669,
        DataReceiving = 520,
        LogFilesPath = 552,
        FolderFiles = 1248,
        DisconnectOnIdleTimeOut = 430,
        AsyncMode = 47,
        DisconnectAfterManyErrors = 429,
        Value = 232,
        RoleMainReserve = 1710,
        ServiceMode = 1713,
        TCPIPMode = 934,
        MaskSubnet = 1458,
        NetGate = 1459,
        OfflineMode = 1346,
        ProfileER = 1369,
        ProfileOm2000 = 1370,
        ProfileSCADAValnevia = 1371,
        MaxDevices = 1507,
        MaxControllers = 1508,
        Mode = 591,
        ModeOfClock = 1402,
        NetSize = 1259,
        NetKey = 1260,
        ModemControl = 726,
        IdleRestartTimeout = 1381,
        APN = 1382,
        UserName = 1383,
        ConnectionDelay = 1403,
        ConnectionMode = 1386,
        PhoneNumber2 = 1384,
        PhoneNumber3 = 1385,
        TypeDeviceUchet = 1427,
        ValueType = 1432,
        SubtypeDeviceUchet = 1485,
        TypesForReplace = 1486,
        PluginData = 1405,
        PluginWorkMode = 1380,
        Thresholds = 1392,
        MonitoredValue = 1393,
        Actions = 1394,
        MainChannel = 1831,
        /// <summary>
        /// Virtual identifiers start at VirtMinimum (1000000000) and stay below int.MaxValue, so a
        /// check like id &gt;= VirtMinimum tells them apart from stored settings;
        /// VirtDatetimeReplaceCEE shares the base value.
        /// </summary>
        VirtMinimum = 1000000000,
        VirtDatetimeReplaceCEE = 1000000000,
        VirtTimeZoneNewCEE = 1000000001,
        VirtDaylightNewCEE = 1000000002,
        VirtMainChannel = 1000000010,
        VirtNewIPAdress = 1000000011,
        VirtNewNetMask = 1000000012,
        VirtIsChecked = 1000001000,
        VirtLastGoodSchedule = 1000002000,
        VirtLastGoodTariffSchedule = 1000002001,
        VirtLastGoodDeviceTemplate = 1000002002,
        BeginTimeCorrectionPeriod = 1411,
        EndTimeCorrectionPeriod = 1412,
        /// <summary>
        /// Shares value 1018 with MonitorData9.
        /// </summary>
        Formula = 1018,
        ClassA = 1362,
        ClassR = 1363,
        ObjectCosem = 1470,
        Xaml = 1401,
        DataAccessSecurityLevel = 1480,
        Phase = 1495,
        Ground = 1496,
        PhaseA = 1497,
        PhaseB = 1498,
        PhaseC = 1499,
        PhaseAInterpretation = 1703,
        PhaseBInterpretation = 1704,
        PhaseCInterpretation = 1705,
        SortMethod = 1467,
        ProfileEntries = 1468,
        EntriesInUse = 1469,
        CapturePeriod = 1404,
        ContractTimeBegin = 1700,
        ContractTimeEnd = 1701,
        ContractTimeEndFact = 1702,
        AverInterval = 1410,
        LEDEnergy = 1398,
        TariffActivationTime = 1431,
        EventsTimestamp = 1739,
        ProfileTimestamp = 1740,
        ProfileDailyTimestamp = 1741,
        ProfileMonthlyTimestamp = 1742,
        LastCorrectionTime = 1743,
        Begin = 356,
        End = 300,
        QueryDelayPeriod = 1085,
        NoAnswerCount = 657,
        TimeShift = 945,
        Demo = 975,
        KeyBeep = 979,
        EscToSplash = 980,
        ScrollOneString = 981,
        Timestamp = 1748,
        Season = 620,
        Comment = 1749,
        /// <summary>
        /// Duplicate of DebugTimes (932).
        /// </summary>
        DebugTimers = 932,
        DebugPluginTimers = 933,
        XmlSTypeObject = 8001,
        LengthTotalAddresses = 203,
        LengthAddressField = 199,
        OpcTag = 1797,
        Compression = 1798,
        Level3TemplateSelect = 1799,
        Initiator = 1822,
        ControlCRC = 1830,
        TarifCount = 1833,
        SwitchTimeout = 1050,
        TimeSyncParams = 1865,
        QueryParams = 1866,
        AddDevicesAutomaticaly = 1869,
        SupplyItem_06 = 1886,
        FIO = 1900,
        ContractNumber = 1898,
        SealNumber = 1899,
        CategoryPerson = 1895,
        InitializationString = 1946,
        InitializationString2 = 1947,
        InitializationString3 = 1948,

        // Другие имена тех же свойств (в имени StartTime_356 и т.п. указан код свойства).
        StartTime_356 = Begin,
        EndTime_300 = End,
        ProfileType_1410 = AverInterval,
        Active = Activity,
        ActivityState = Activity,
        NetworkAddress = DeviceAddress,
        DetectNewDevices = AddDevicesAutomaticaly,
        TimeSynchronizationParamsNumber = TimeSyncParams,
        QueryParamsNumber = QueryParams,
        Number = ObjectNumber,
        LogSources = LogFilesPath,
        DriverTrace = LogFilesPath,
        PLC_MODE = Mode,
        PLC_NETWORK_SIZE = NetSize,
        PLC_KEY = NetKey,
        PHY_CONTROL = ModemControl,
        IDLE_RESTART_TIMEOUT = IdleRestartTimeout,
        ActionsProperty = Actions,
        MonitoredValueProperty = MonitoredValue,
        TresholdsProperty = Thresholds,
        uGUID = GUID,
        МАС_Address = MACAddress,
        pLogicalType = LogicalType,
        NameChannel = NameChannelServer,
        pNameChannel = NameChannelServer,
        NameChannelToServer = NameChannelServer,
        NumberSection = NumberSectionLinkIni,
        PROP_KOEFF_U = KU,
        PROP_KOEFF_I = KI,

        // Свойства без кода в словаре: значения с 10000, вне занятых диапазонов.
        AdditionalData = 10000,
        OptionalData = 10001,
        ResultCode = 10002,
        CurrentValue = 10003,
        AutoHalfHourQuery = 10004,
        AutoHourQuery = 10005,
        AutoNightQuery = 10006,
        RawCommandData = 10007,
        ReadData = 10008,
        Scan = 10009,
        WayToScan = 10010,
        IsNew = 10011,
        Schedule = 10012,
        ImmutableMeasuringChannel = 10013,
        PROP_IS_HAS_CH = 10014,
        ScalerUnit = 10015,
        ValueDefinition = 10016,
        MonitorNumber = 10017,
        OFFLINE_COUNTERS = 10018,
        PropertyType_UserLevelAccess = 10019,
        PropertyType_AdminLevelAccess = 10020,
        PropertyType_ManufactureLevelAccess = 10021,
        PrintName = 10022,
        NameChannelToServerPrint = PrintName,
        DevicesType = 10023,
        IsHandShaked = 10024,
        PortUsedEnum = 10025,
        pReserveChannelForMasterServer = 10026,
        PROP_CHANNEL_NUMBER = 10027,
        PROP_RESERVE_ACTIVE = 10028,
        PROP_NUMBER = 10029,
        PROP_CRITERION_NUMBER = 10030,
        PROP_CONF_COMM_LINE_TYPE = 10031,
        PROP_TOTAL_KOEFF_U = 10032,
        PROP_TOTAL_KOEFF_I = 10033,
        // Коэффициенты СЦС (TalriVex): To - ток, Po - напряжение, 24 - полный коэффициент.
        KoeffCEETo = PROP_KOEFF_I,
        KoeffCEEPo = PROP_KOEFF_U,
        KoeffCEETo24 = PROP_TOTAL_KOEFF_I,
        KoeffCEEPo24 = PROP_TOTAL_KOEFF_U
    }
}
