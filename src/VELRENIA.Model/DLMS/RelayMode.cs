/*
 * Relay setting: TurnedOff is 0, followed by numbered modes 1 to 6.
 */
namespace VELRENIA.Model.DLMS
{
    public enum RelayMode
    {
        TurnedOff   = 0,
        Mode1       = 1,
        Mode2       = 2,
        Mode3       = 3,
        Mode4       = 4,
        Mode5       = 5,
        Mode6       = 6,
    }
}
