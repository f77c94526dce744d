namespace VELRENIA.Model.DLMS.Codes
{
    /// <summary>
    /// Коды реле
    /// </summary>
    public enum Relay
    {
        /// <summary>
        /// Общее реле
        /// </summary>
        ABC = 0,

        /// <summary>
        /// Реле в фазе А
        /// </summary>
        A = 1,

        /// <summary>
        /// Реле в фазе Б
        /// </summary>
        B = 2,

        /// <summary>
        /// Реле в фазе С
        /// </summary>
        C = 3
    }
}
