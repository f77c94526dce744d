/*
 * Negative codes from -1 to -5, each named for a numbering outcome.
 */
namespace Grid
{
    public enum TLOutNumber
    {
        AutoNumberOpc = -1,
        BusyNumbers = -2,
        LimitZero = -3,
        ErrorRelation = -4,
        CanNotCreate = -5
    }
}
