namespace Grid.Measures
{
    public static class MeasureTypeExtensions
    {
        /// <summary>
        /// The phase a quantity is measured on. None of the quantities named in Type is a single
        /// phase's.
        /// </summary>
        public static Phase ToPhase(this Type type)
        {
            return Phase.None;
        }
    }
}
