using System;

namespace Grid
{
    /// <summary>
    /// Типы отношений объектов
    /// </summary>
    [Serializable]
    public enum Relation
    {
        /// <summary>
        /// Любое
        /// </summary>
        Any = -1,
        Undefined = Any,
        /// <summary>
        /// Стандартное отношение - объект-контейнер содержит объект потомок
        /// </summary>
        Contains = 0,
        /// <summary>
        /// Другие имена отношения-контейнера (0)
        /// </summary>
        Containment = Contains,
        Basic = Contains,
        CONTAINER = Contains,
        Owning = Contains,
        Subordination = Contains,
        /// <summary>
        /// Отношение связанности. Например объекты контролера и ГЭ.
        /// </summary>
        LinkObject = 4,
        /// <summary>
        /// Связь DLMS-объекта с агентом (отношение связанности 4)
        /// </summary>
        DLMSAgentRelation = LinkObject,
        /// <summary>
        /// Связь основного канала с объектом.
        /// </summary>
        ChannelMain = 5,
        MainBranch = ChannelMain,
        /// <summary>
        /// Связь резервного канала с объектом.
        /// </summary>
        ChannelReserve = 6,
        /// <summary>
        /// OPC сервер которому связан объект
        /// </summary>
        LinkObjectOPC = 10,
        /// <summary>
        /// Источник данных. При импорте файла XML-FILE DataSource
        /// </summary>
        DataSource = 11,
        /// <summary>
        /// Шаблон объекта. При импорте файла XML-FILE Template
        /// </summary>
        Template = 12,
        /// <summary>
        /// Связь между двумя объектами используется только для текущих задач, временное отношение
        /// и вне базы не сохраняется, а так де не включается в свойство Relations и всегда имеет Id=0
        /// отношения этого типа не передаются между процессами и не сохраняется в БД
        /// </summary>
        TemporaryLink = 255,
        Temporary = TemporaryLink,

        /// <summary>
        /// Отношения без кода в словаре: значения с 1000, вне занятых диапазонов.
        /// </summary>
        Affiliation = 1000,
        Channel = 1001,
        Owner = 1002,
        OwnerLink = 1003,
        /// <summary>
        /// TalriVex's name of the container relation (0): the link by which a new object hangs
        /// under its parent, and by which a device hangs under the external devices.
        /// </summary>
        OwnedBy = Contains,
        OwnedByAgent = 1005,
        OwnedByRequirePropagate = 1006,
        OwnedByToCreate = 1007,
        OwnedByReserved = 1008,
        INSTANCE = 1009,
        Defaults = 1010,
        EdgeSide = 1011,

        /// <summary>
        /// Отношения Интерпретации Классификаторов
        /// </summary>
        DictionaryInformationBegin = 20000,
        /// <summary>
        /// Создание объекта не требуется
        /// </summary>
        NoCreate = DictionaryInformationBegin,

        /// <summary>
        /// Создание - наследование всех параметров
        /// </summary>
        Inherite,
        /// <summary>
        /// Создание скопированных узлов. Список узлов игнорируется. Копируется часть дерева.
        /// </summary>
        GetExistNodes,
        /// <summary>
        /// Создание вновь, но используем информацию из шаблона (копируются только узлы, почтовый адрес и JappSetupXml)
        /// </summary>
        CreateTemplateNodes,
        /// <summary>
        /// Прорисовка выбранных параметров на объекте-доноре
        /// </summary>
        PathDonorGeneralProperty,
        /// <summary>
        /// Объект является необходимым для выполнения или назначения регламента
        /// </summary>
        NeededParentObject,
        /// <summary>
        /// Правило TalriVex: список допустимых родителей объекта
        /// </summary>
        ПравилоAllowManyParent = NeededParentObject,
        /// <summary>
        /// Объект необходимо включить в ЭР
        /// </summary>
        IncludeIntoObjectER,
        /// <summary>
        /// SelectObject has no explicit value; it takes the next number after IncludeIntoObjectER
        /// (20007, counted from NoCreate = 20000), so inserting a member above it shifts every
        /// value that follows.
        /// </summary>
        SelectObject,
        /// <summary>
        /// Принудительное отношение к словарю
        /// </summary>
        DicLinkObject,
        /// <summary>
        /// Выгружает список параметров в Object_Dictionary для объекта, на который ссылается это отношение.
        /// </summary>
        ObjectDicProperts,
        /// <summary>
        /// Объекты не обрабатывать при импорте в OPC-сервер
        /// </summary>
        /// <remarks>
        /// к таким объектам могут относиться, например, шаблоны объектов, которые не придется реплицировать в сцс.
        /// </remarks>
        ObjectSkipImportOPC,

        /// <summary>
        /// Dictionary relations must stay within 20000..20999; implicit values must not grow past
        /// this end marker.
        /// </summary>
        DictionaryInformationEnd = 20999,
        /// <summary>
        /// В пространстве ниже данного значения находятся типы отношения, которые пропускается
        /// при отработке данных по результату выполнения команд. Не записываются в БД.
        /// </summary>
        SkipedDictionaryBegin = 30000
    }
}
