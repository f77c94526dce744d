namespace Grid
{
    /// <summary>
    /// Implicit values 0..3; the modes differ only in how duplicate lines and numbers are treated.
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
        PushBackNoLimit
    }
}
