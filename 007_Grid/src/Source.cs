namespace Grid
{
    /// <summary>
    /// Источник объекта
    /// </summary>
    public enum Source
    {
        /// <summary>
        /// Базовые данные. Например встроенная функциональность
        /// </summary>
        Base,
        /// <summary>
        /// Сконфигурировал пользователь, через графический интерфейс
        /// </summary>
        User,
        /// <summary>
        /// Импортировал - описание в иксемель файле. 
        /// </summary>
        Import,
    }
}
