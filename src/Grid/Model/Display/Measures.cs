using System.Linq.Expressions;
using System.Reflection.Emit;
using System.Xml.Serialization;

namespace Grid.Model.Display
{
    /// <summary>
    /// Measured quantities that a display can list. Each numeric value is stored as a plain integer
    /// in saved display settings, so a value must never be renumbered or reused: files already
    /// written would then load as a different quantity. Loading casts any stored number to this
    /// type without checking it, so a value missing from this list still loads and reaches the
    /// caller as an undeclared member; code that switches on Measures should have a default branch.
    /// New members can take any unused number, as the values are not contiguous and need no fixed
    /// order. IntensityMagneticField sits out of numeric order in the list, which is harmless
    /// because only the value counts. Some members carry the same description, for example PowerPE
    /// and PowerPEInstant; they differ only by name and value and must be kept apart. Renaming a
    /// member is safe for saved files, since only numbers are written, but not for code that refers
    /// to the name.
    /// </summary>
    public enum Measures
    {
        /// <summary>
        /// Zero is the default of an uninitialised value and marks no quantity.
        /// </summary>
        None = 0,
        /// <summary> Полная мощность общая (кВА) </summary>
        PowerS = 500035,
        /// <summary> Полная мощность A (кВА) </summary>
        PowerSa = 500036,
        /// <summary> Полная мощность B (кВА) </summary>
        PowerSb = 500037,
        /// <summary> Полная мощность C (кВА) </summary>
        PowerSc = 500038,
        /// <summary> Действующее значение фазного напряжения A </summary>
        Ua = 500039,
        /// <summary> Действующее значение фазного напряжения B </summary>
        Ub = 500040,
        /// <summary> Действующее значение фазного напряжения C </summary>
        Uc = 500041,
        /// <summary> Действующее значение тока A </summary>
        Ia = 500042,
        /// <summary> Действующее значение тока B </summary>
        Ib = 500043,
        /// <summary> Действующее значение тока C </summary>
        Ic = 500044,
        /// <summary> Средний коэффициент мощности   </summary>
        Cos = 500045,
        /// <summary> Коэффициент мощности A </summary>
        CosA = 500046,
        /// <summary> Коэффициент мощности B </summary>
        CosB = 500047,
        /// <summary> Коэффициент мощности C </summary>
        CosC = 500048,
        /// <summary> Текущее время </summary>
        T = 500049,
        /// <summary> Отклонение частоты сети </summary>
        F = 500050,

        /// <summary> Активная мощность общая прием </summary>
        PowerPE = 500081,
        /// <summary> Активная мощность A прием </summary>
        PowerPEa = 500082,
        /// <summary> Активная мощность B прием </summary>
        PowerPEb = 500083,
        /// <summary> Активная мощность C прием </summary>
        PowerPEc = 500084,

        /// <summary> Активная мощность общая - выдача </summary>
        PowerPI = 500085,
        /// <summary> Активная мощность A - выдача </summary>
        PowerPIa = 500086,
        /// <summary> Активная мощность B - выдача </summary>
        PowerPIb = 500087,
        /// <summary> Активная мощность C - выдача </summary>
        PowerPIc = 500088,

        /// <summary> Реактивная мощность общая прием </summary>
        PowerQE = 500090,
        /// <summary> Реактивная мощность A прием </summary>
        PowerQEa = 500091,
        /// <summary> Реактивная мощность B прием </summary>
        PowerQEb = 500092,
        /// <summary> Реактивная мощность C прием </summary>
        PowerQEc = 500093,

        /// <summary> Реактивная мощность общая - выдача </summary>
        PowerQI = 500094,
        /// <summary> Реактивная мощность A - выдача </summary>
        PowerQIa = 500095,
        /// <summary> Реактивная мощность B - выдача </summary>
        PowerQIb = 500096,
        /// <summary> Реактивная мощность C - выдача </summary>
        PowerQIc = 500097,

        /// <summary> Показания значений счетчика "Прием A+" </summary>
        PE = 500100,
        /// <summary> Показания значений счетчика "Прием A+" тарифа 1 </summary>
        PE1 = 500105,
        /// <summary> Показания значений счетчика "Прием A+" тарифа 2 </summary>
        PE2 = 500106,
        /// <summary> Показания значений счетчика "Прием A+" тарифа 3 </summary>
        PE3 = 500107,
        /// <summary> Показания значений счетчика "Прием A+" тарифа 4 </summary>
        PE4 = 500108,

        /// <summary> Показания значений счетчика "Выдача A-" </summary>
        PI = 500109,
        /// <summary> Показания значений счетчика "Выдача A-" тарифа 1 </summary>
        PI1 = 500110,
        /// <summary> Показания значений счетчика "Выдача A-" тарифа 2 </summary>
        PI2 = 500111,
        /// <summary> Показания значений счетчика "Выдача A-" тарифа 3 </summary>
        PI3 = 500112,
        /// <summary> Показания значений счетчика "Выдача A-" тарифа 4 </summary>
        PI4 = 500113,
        /// <summary> Показания значений счетчика "Прием R+" </summary>
        QE = 500114,

        /// <summary> Показания значений счетчика "Выдача R-" </summary>
        QI = 500118,

        /// <summary> Ток в нейтрали </summary>
        In = 500159,
        /// <summary> Разница токов </summary>
        Idiff = 500160,
        /// <summary> Напряжение после реле </summary>
        UAfterRelay = 500161,
        /// <summary> Пиковая мощность общая прием </summary>
        PowerPEPeak = 500275,
        /// <summary> Пиковая мощность A прием </summary>
        PowerPEPeak1 = 500276,
        /// <summary> Пиковая мощность B прием </summary>
        PowerPEPeak2 = 500277,
        /// <summary> Пиковая мощность C прием </summary>
        PowerPEPeak3 = 500278,
        /// <summary> Пиковая активная мощность общая прием </summary>
        PowerPEPeak4 = 500279,
        /// <summary> Дата </summary>
        Date = 500282,
        /// <summary> Время </summary>
        Time = 500283,
        /// <summary> Пиковая активная мощность A прием</summary>
        PowerPEPeakA = 500288,
        /// <summary> Пиковая активная мощность B прием</summary>
        PowerPEPeakB = 500289,
        /// <summary> Пиковая активная мощность C прием</summary>
        PowerPEPeakC = 500290,
        /// <summary> Линейное напряжение AB </summary>
        ULinePhaseAB = 500291,
        /// <summary> Линейное напряжение BC </summary>
        ULinePhaseBC = 500292,
        /// <summary> Линейное напряжение CA </summary>
        ULinePhaseCA = 500293,
        /// <summary> Угол UaUb </summary>
        UaUbAngle = 500302,
        /// <summary> Угол UbUc </summary>
        UbUcAngle = 500303,
        /// <summary> Угол UcUa </summary>
        UcUaAngle = 500304,
        /// <summary> Индукция магнитного поля </summary>
        MagneticField = 500305,
        /// <summary> Интенсивность магнитного поля </summary>
        IntensityMagneticField = 500363,
        /// <summary> Активная мощность общая прием </summary>
        PowerPEInstant = 500316,
        /// <summary> Активная мощность A прием </summary>
        PowerPEaInstant = 500317,
        /// <summary> Активная мощность B прием </summary>
        PowerPEbInstant = 500318,
        /// <summary> Активная мощность C прием </summary>
        PowerPEcInstant = 500319,
        /// <summary> Частота сети </summary>
        Frequency = 500339,
        /// <summary> Отклонения частоты сети </summary>
        FrequencyDeviations = 500340,
        /// <summary> Положительные отклонения напряжения </summary>
        UPositiveDeviations = 500341,
        /// <summary> Отрицательные отклонения напряжения </summary>
        UNegativeDeviations = 500342,
        /// <summary> Отклонения установившегося напряжения </summary>
        UStableDeviations = 500343,
    }
}
