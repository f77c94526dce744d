namespace VELRENIA.Model.Schedule
{
    /// <summary>
    /// Перечисление, соответствующее тарифам текущего дня
    /// </summary>
    public enum PartOfDay
    {
        /// <summary>
        /// Morning = T1
        /// </summary>
        Morning = 0,

        /// <summary>
        /// Day = T2
        /// </summary>
        Day = 1,

        /// <summary>
        /// Evening = T3
        /// </summary>
        Evening = 2,

        /// <summary>
        /// Night = T4
        /// </summary>
        Night = 3
    }
}
