/*
 * Byte-sized SIM card states numbered 0 to 8 without gaps, each with a Russian display
 * description. PinCodeError, PinCodeAccepted and WaitingPinCode (3 to 5) cover PIN handling.
 * Blocked and Lost take 6 and 7, and Initialized is last at 8.
 */
using System.ComponentModel;

namespace VELRENIA.Model.DLMS
{
    public enum SimCardStatus : byte
    {
        [Description("SIM удалена")]             Deleted         = 0,
        [Description("Инициализация SIM")]       Initializing    = 1,
        [Description("SIM установлена")]         Installed       = 2,
        [Description("Ошибка PIN кода")]         PinCodeError    = 3,
        [Description("PIN код принят")]          PinCodeAccepted = 4,
        [Description("Ожидание PIN кода")]       WaitingPinCode  = 5,
        [Description("SIM заблокирована сетью")] Blocked         = 6,
        [Description("SIM потеряна")]            Lost            = 7,
        [Description("SIM проинициализирована")] Initialized     = 8,
    }
}
