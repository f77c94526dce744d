namespace Grid
{
    /// <summary>
    /// Результат Назначений объекту значений его свойств
    /// </summary>
    public enum SetValueResult
    {
        /// <summary>
        /// Успешно
        /// </summary>
        Success,
        /// <summary>
        /// Свойство не существует
        /// </summary>
        NotExists,
        /// <summary>
        /// Неправильный тип свойства
        /// </summary>
        WrongValueType,
        /// <summary>
        /// Назначение запрещено
        /// </summary>
        DenySetPropertyValue,
        /// <summary>
        /// Назначение отложено
        /// </summary>
        Deferred
    }
}
