namespace Grid
{
    /// <summary>
    /// Режим поиска
    /// </summary>
    public enum SearchMode
    {
        /// <summary>
        /// Искать на одном уровне
        /// </summary>
        OneLevel,
        /// <summary>
        /// Искать рекурсивно
        /// </summary>
        Recursive
    }
}
