namespace VELRENIA.Model.Messages
{
    /// <summary>
    /// Перечисление этапов шлюза команд
    /// </summary>
    public enum Stage : int
    {
        /// <summary>
        /// Step Before
        /// </summary>
        Before = 0,

        /// <summary>
        /// Step Instance
        /// </summary>
        Instance = 1,

        /// <summary>
        /// Step After
        /// </summary>
        After = 2,

        /// <summary>
        /// Step AfterAll
        /// </summary>
        AfterAll = 3
    }
}
