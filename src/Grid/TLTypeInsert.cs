namespace Grid
{
    /// <summary>
    /// Values 0..3 are the queue modes, which differ only in how duplicate lines and numbers are
    /// treated; 4..8 are the TalriVex insert modes.
    /// </summary>
    public enum TLTypeInsert
    {
        /// <summary>
        /// Добавл. в очередь (контроль повторений строк)
        /// </summary>
        PushBack,
        /// <summary>
        /// Используется при добавлении, в процессах с сервиса 1-го типа.
        /// Если дублей нет        ---- Добавл.
        /// Если есть строка        ---- противоречит СЦС
        /// Если есть - номер       ---- Замена ( если строка - Grid.Invalid_int) иначе противоречит СЦС
        /// </summary>
        Internal,
        /// <summary>
        /// Импортирует ПВУ объекта из файла.
        /// Если дублей нет        ---- Добавл.
        /// Если есть строка        ---- Замена
        /// Если есть - номер       ---- Замена ( если строка - Grid.Invalid_int) иначе противоречит СЦС
        /// </summary>
        Import,
        /// <summary>
        /// Добавл. в очередь (без контроль повторений строк)
        /// </summary>
        PushBackNoLimit,
        /// <summary>
        /// Режим по умолчанию
        /// </summary>
        Default = PushBack,
        /// <summary>
        /// Создать физическое устройство
        /// </summary>
        Force = 4,
        /// <summary>
        /// Создать без проверки лимита (TalriVex сводит к OnlyCreate)
        /// </summary>
        ForceWithoutLimit,
        /// <summary>
        /// Только создать объект
        /// </summary>
        OnlyCreate,
        /// <summary>
        /// Смена типа агента
        /// </summary>
        ChangeAgentType,
        /// <summary>
        /// Вставка объекта из модели TalriVex
        /// </summary>
        Insert
    }
}
