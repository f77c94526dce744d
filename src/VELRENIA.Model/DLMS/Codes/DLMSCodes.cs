using System.Collections.Generic;
using VELRENIA.Model.DLMS;

namespace VELRENIA.Model.DLMS.Codes
{
    //Назначение:       Перечисление кодов объектов

    public static class DLMSCodes
    {
        //Активная полная мощность
        public const string PowerPE = "CID=3;LN=1.0.1.5.0.255;Att=2";

        //Активная полная мощность фазы А
        public const string PowerPEA = "CID=3;LN=1.0.21.5.0.255;Att=2";

        //Активная полная мощность фазы B
        public const string PowerPEB = "CID=3;LN=1.0.41.5.0.255;Att=2";

        //Активная полная мощность фазы С
        public const string PowerPEC = "CID=3;LN=1.0.61.5.0.255;Att=2";

        //Активная полная мощность
        public const string PowerPI = "CID=3;LN=1.0.2.5.0.255;Att=2";

        //Активная полная мощность фазы А
        public const string PowerPIA = "CID=3;LN=1.0.22.5.0.255;Att=2";

        //Активная полная мощность фазы B
        public const string PowerPIB = "CID=3;LN=1.0.42.5.0.255;Att=2";

        //Активная полная мощность фазы С
        public const string PowerPIC = "CID=3;LN=1.0.62.5.0.255;Att=2";
     
        //Реактивная R1 ( мощность , потребляемая в сети)
        public const string PowerQE = "CID=3;LN=1.0.3.5.0.255;Att=2";

        //Реактивная R1 ( мощность , потребляемая в сети) фазы A
        public const string PowerQEA = "CID=3;LN=1.0.23.5.0.255;Att=2";

        //Реактивная R1 ( мощность , потребляемая в сети) фазы B
        public const string PowerQEB = "CID=3;LN=1.0.43.5.0.255;Att=2";

        //Реактивная R1 ( мощность , потребляемая в сети) фазы С
        public const string PowerQEC = "CID=3;LN=1.0.63.5.0.255;Att=2";

        //Реактивная R2 ( мощность , отдаваемая в сеть)
        public const string PowerQI = "CID=3;LN=1.0.4.5.0.255;Att=2";

        //Реактивная R2 ( мощность , отдаваемая в сеть) фазы A
        public const string PowerQIA = "CID=3;LN=1.0.24.5.0.255;Att=2";

        //Реактивная R2 ( мощность , отдаваемая в сеть) фазы B
        public const string PowerQIB = "CID=3;LN=1.0.44.5.0.255;Att=2";

        //Реактивная R2 ( мощность , отдаваемая в сеть) фазы С
        public const string PowerQIC = "CID=3;LN=1.0.64.5.0.255;Att=2";

        //Полная мощность
        public const string PowerS = "CID=3;LN=1.0.9.5.0.255;Att=2";
        //Полная мощность фазы А
        public const string PowerSA = "CID=3;LN=1.0.29.5.0.255;Att=2";
        //Полная мощность фазы B
        public const string PowerSB = "CID=3;LN=1.0.49.5.0.255;Att=2";
        //Полная мощность фазы С
        public const string PowerSC = "CID=3;LN=1.0.69.5.0.255;Att=2";

        //Получает серийный номер производителя
        public const string TS1 = "CID=1;LN=0.0.96.10.0.255;Att=2";
        //Частота
        public const string F = "CID=3;LN=1.0.14.7.0.255;Att=2";
        //Напряжение
        public const string U = "CID=3;LN=1.0.32.7.0.255;Att=2";
        //Напряжение фазы А
        public const string Ua = "CID=3;LN=1.0.32.7.0.255;Att=2";
        //Напряжение фазы B
        public const string Ub = "CID=3;LN=1.0.52.7.0.255;Att=2";
        //Напряжение фазы C
        public const string Uc = "CID=3;LN=1.0.72.7.0.255;Att=2";
        //Напряжение после реле
        public const string UAfterRelay = "CID=3;LN=1.0.32.7.128.255;Att=2";
        //Линейное напряжение между фазами A и B
        public const string ULinePhaseAB = "CID=3;LN=1.0.32.7.128.255;Att=2";
        //Линейное напряжение между фазами B и C
        public const string ULinePhaseBC = "CID=3;LN=1.0.52.7.128.255;Att=2";
        //Линейное напряжение между фазами C и A
        public const string ULinePhaseCA = "CID=3;LN=1.0.72.7.128.255;Att=2";
        //Сила тока
        public const string I = "CID=3;LN=1.0.31.7.0.255;Att=2";
        //Сила тока фазы А
        public const string Ia = "CID=3;LN=1.0.31.7.0.255;Att=2";
        //Сила тока фазы B
        public const string Ib = "CID=3;LN=1.0.51.7.0.255;Att=2";
        //Сила тока фазы C
        public const string Ic = "CID=3;LN=1.0.71.7.0.255;Att=2";
        //Сила тока в нейтрали
        public const string In = "CID=3;LN=1.0.91.7.0.255;Att=2";
        //Сила тока небаланса
        public const string Idiff = "CID=3;LN=1.0.31.7.128.255;Att=2";
        //коэффициент мощности
        public const string Cos = "CID=3;LN=1.0.13.5.0.255;Att=2";
        //коэффициент мощности для фазы А
        public const string CosA = "CID=3;LN=1.0.33.5.0.255;Att=2";
        //коэффициент мощности для фазы B
        public const string CosB = "CID=3;LN=1.0.53.5.0.255;Att=2";
        //коэффициент мощности для фазы C
        public const string CosC = "CID=3;LN=1.0.73.5.0.255;Att=2";
        //Температура
        public const string T = "CID=3;LN=0.0.96.9.0.255;Att=2";
        //Угол между фазами А и B
        public const string UaUbAngle = "CID=3;LN=1.0.81.7.1.255;Att=2";
        //Угол между фазами B и C
        public const string UbUcAngle = "CID=3;LN=1.0.81.7.12.255;Att=2";
        //Угол между фазами C и A
        public const string UcUaAngle = "CID=3;LN=1.0.81.7.20.255;Att=2";
        
        /// <summary>
        /// Gives names only for the two codes listed here, and an empty string for anything else,
        /// including the constants declared above.
        /// </summary>
        public static string GetName(string obis)
        {
            switch (obis)
            {
                case "CID=1;LN=1.0.128.50.0.255;Att=2": return "Перезагрузка устройства";
                case "CID=1;LN=1.0.128.50.1.255;Att=2": return "Сброс показаний энергии";
                default: return string.Empty;
            }
        }

    }

    /// <summary>
    /// Metering profile tables: Profile1, Day and Month, each as a total plus phases A, B and C.
    /// </summary>
    public static class ProfileMeteringsTables
    {
        public const string Profile1 = "CID=7;LN=1.0.99.1.0.255;Att=2";
        public const string Profile1A = "CID=7;LN=1.0.99.1.1.255;Att=2";
        public const string Profile1B = "CID=7;LN=1.0.99.1.2.255;Att=2";
        public const string Profile1C = "CID=7;LN=1.0.99.1.3.255;Att=2";
        public const string Day = "CID=7;LN=1.0.98.2.0.255;Att=2";
        public const string DayA = "CID=7;LN=1.0.98.2.1.255;Att=2";
        public const string DayB = "CID=7;LN=1.0.98.2.2.255;Att=2";
        public const string DayC = "CID=7;LN=1.0.98.2.3.255;Att=2";
        public const string Month = "CID=7;LN=1.0.98.1.0.255;Att=2";
        public const string MonthA = "CID=7;LN=1.0.98.1.1.255;Att=2";
        public const string MonthB = "CID=7;LN=1.0.98.1.2.255;Att=2";
        public const string MonthC = "CID=7;LN=1.0.98.1.3.255;Att=2";

        /// <summary>
        /// The order here is the order callers receive.
        /// </summary>
        public static IEnumerable<string> Entries()
        {
            return new string[] { Profile1, Profile1A, Profile1B, Profile1C, Day, DayA, DayB, DayC, Month, MonthA, MonthB, MonthC };
        }

        /// <summary>
        /// Splits a table code into profile type and phase. Unknown codes return false, but the out
        /// values are still set to Graph and All.
        /// </summary>
        public static bool Parse(string table, out ProfileType profile, out ProfilePhase phase)
        {
            // Defaults are set first so that every case only has to set what differs from Graph
            // and All.
            profile = ProfileType.Graph;
            phase = ProfilePhase.All;
            switch (table)
            {
                case Profile1: return true;
                case Profile1A:     phase = ProfilePhase.A; return true;
                case Profile1B:     phase = ProfilePhase.B; return true;
                case Profile1C:     phase = ProfilePhase.C; return true;
                case Day:           profile = ProfileType.Day; return true;
                case DayA:          profile = ProfileType.Day; phase = ProfilePhase.A; return true;
                case DayB:          profile = ProfileType.Day; phase = ProfilePhase.B; return true;
                case DayC:          profile = ProfileType.Day; phase = ProfilePhase.C; return true;
                case Month:         profile = ProfileType.Month; return true;
                case MonthA:        profile = ProfileType.Month; phase = ProfilePhase.A; return true;
                case MonthB:        profile = ProfileType.Month; phase = ProfilePhase.B; return true;
                case MonthC:        profile = ProfileType.Month; phase = ProfilePhase.C; return true;
                default:            return false;
            }
        }
    }

    /// <summary>
    /// Event log table codes with their display names.
    /// </summary>
    public static class EventLogsTables
    {
        public const string Registry = "CID=7;LN=1.0.99.98.0.255;Att=2";
        public const string Monitor = "CID=7;LN=1.0.99.97.0.255;Att=2";
        public const string Config = "CID=7;LN=0.0.21.0.129.255;Att=2";
        public const string Communication = "CID=7;LN=0.0.21.0.134.255;Att=2";
        public const string Unerasable = "CID=7;LN=0.0.21.0.131.255;Att=2";
        public const string TRAP = "CID=7;LN=0.0.21.0.133.255;Att=2";

        public static IEnumerable<string> Entries()
        {
            // Only three journals are listed; the others declared above are not returned here and
            // are not recognised by Parse.
            return new string[] { Registry, Monitor, Config};
        }

        /// <summary>
        /// For unknown codes this returns false and leaves the placeholder name "Журнал не
        /// определён".
        /// </summary>
        public static bool Parse(string tableCode, out string tableName)
        {
            tableName = "Журнал не определён";
            switch (tableCode)
            {
                case Registry:  tableName = "Журнал регистрации"; return true;
                case Monitor:   tableName = "Журнал мониторинга"; return true;
                case Config:    tableName = "Журнал конфигурирования"; return true;
                default:        return false;
            }
        }
    }

    /// <summary>
    /// Maps between relays and their object codes. Attribute 2 identifies the relay and attribute 4
    /// its mode.
    /// </summary>
    public static class RelayDefinitions
    {
        public static ValueDefinition RelayDefinition(Relay relay)
        {
            switch (relay)
            {
                case Relay.ABC: return new ValueDefinition("CID=70;LN=0.0.96.3.10.255;Att=2");
                case Relay.A:   return new ValueDefinition("CID=70;LN=0.0.128.2.0.255;Att=2");
                case Relay.B:   return new ValueDefinition("CID=70;LN=0.0.128.2.1.255;Att=2");
                case Relay.C:   return new ValueDefinition("CID=70;LN=0.0.128.2.2.255;Att=2");
                default: return ValueDefinition.UndefinedValueDefinition;
            }
        }

        public static Relay? RelayType(ValueDefinition definition)
        {
            // Rebuilds the definition with attribute 2, so an input with any attribute value still
            // matches its relay.
            var checkDefinition = new ValueDefinition(definition.ClassId, definition.LogicalName, 2);
            switch(checkDefinition.ToString())
            {
                case "CID=70;LN=0.0.96.3.10.255;Att=2" : return Relay.ABC;
                case "CID=70;LN=0.0.128.2.0.255;Att=2": return Relay.A;
                case "CID=70;LN=0.0.128.2.1.255;Att=2": return Relay.B;
                case "CID=70;LN=0.0.128.2.2.255;Att=2": return Relay.C;
                default: return null;
            }
        }

        /// <summary>
        /// Takes the text of an attribute-4 code; attribute-2 text returns null here.
        /// </summary>
        public static Relay? RelayTypeByMode(string relayMode)
        {
            switch (relayMode)
            {
                case "CID=70;LN=0.0.96.3.10.255;Att=4": return Relay.ABC;
                case "CID=70;LN=0.0.128.2.0.255;Att=4": return Relay.A;
                case "CID=70;LN=0.0.128.2.1.255;Att=4": return Relay.B;
                case "CID=70;LN=0.0.128.2.2.255;Att=4": return Relay.C;
                default: return null;
            }
        }
    }
}
