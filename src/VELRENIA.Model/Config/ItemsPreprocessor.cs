/*
 * Turns device parameters into display rows, expanding some DLMS attributes into one or more
 * readable items. A static table maps exact CID/LN/Att key strings to handler functions and is
 * filled once in the static constructor. Preprocess looks up each item's Obis in that table and
 * lets the handler append rows to a scratch list. It keeps the original item when no handler
 * matches or the handler returns false. PropertyToItem builds the items fed into Preprocess and
 * takes Obis from DLMSSpecs, so keys line up with the table. Handlers decode raw DLMS bytes,
 * resolve codes to descriptions, and format date, time and time zone fields.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Grid;
using VELRENIA.Model.DLMS;
using VELRENIA.Model.DLMS.Codes;
using VELRENIA.Utils;
using TalriVex;
using GalaSoft.MvvmLight.Command;
using NLog;

namespace VELRENIA.Model.Config
{
    /// <summary>
    /// Предварительная обработчик параметров конфигурации прибора
    /// </summary>
    public static class ReportItemsPreprocessor
    {
        /// <summary>
        /// Keys must equal the Obis strings exactly under the default case-sensitive string
        /// comparison. Each handler receives the device, the source item and an output list, and
        /// returns true only when its rows should replace the source item.
        /// </summary>
        private static readonly Dictionary<string, Func<IObjectBase, ItemEx, IList<ItemEx>, bool>> Preprocessors = 
            new Dictionary<string, Func<IObjectBase, Config.ItemEx, IList<Config.ItemEx>, bool>>();

        /// <summary>
        /// Decodes the raw bytes of Property.Value, not item.Value, as an array of capture-object
        /// definitions and emits one row per entry. Rows are named with a 1-based index, e.g.
        /// 'Name[1]', 'Name[2]', and each keeps the source Obis and Property so it still points
        /// back to the whole list attribute.
        /// </summary>
        private static bool DisplayLoop(IObjectBase device, ItemEx item, IList<ItemEx> outItems)
        {
            try
            {
                DLMSArray<CaptureObjectDefinition> displayObjects = new DLMSArray<CaptureObjectDefinition>();
                // A value that is not a byte array fails the cast. That failure, like any parse
                // error, is logged and yields false, and Preprocess then discards any rows already
                // added.
                displayObjects.Deserialize((byte[])item.Property.Value, 0);
                int counter = 0;
                //Выполняем преобразование набирателя
                foreach (CaptureObjectDefinition displayObject in displayObjects.Items)
                {
                    string obis = string.Format("CID={0};LN={1};Att={2}", displayObject.CID, displayObject.LogicalName, displayObject.AttributeIndex);
                    counter++;
                    // Resolution order is the device's own property for the key, then the first
                    // matching definition in the application dictionary, and finally the raw key
                    // string itself as the display value.
                    var property = device.PropertyWithDLMSCode(obis, true);
                    var definition = property == null
                        ? ApplicationContext.Dictionary.Properties.FirstOrDefault(
                            p => p.DLMSSpecs() == obis)
                        : property.Definition;
                    string propertyName = definition == null ? obis : definition.Description;
                    outItems.Add(new ItemEx
                                     {
                                         Name = string.Format("{0}[{1}]", item.Name, counter),
                                         Obis = item.Obis,
                                         Value = propertyName,
                                         Property = item.Property
                                     });
                }
                return true;
            }
            catch (Exception ex)
            {
                LogManager.GetCurrentClassLogger().Error(ex, "Сбой при разборе данных списка листания");
            }
            return false;
        }

        /// <summary>
        /// Decodes the schedule table and emits one row per entry, indexed by the entry's own
        /// Number rather than its position. An entry numbered 3 becomes 'Name[3]' even when it
        /// comes first, and all of its fields are packed into one summary string.
        /// </summary>
        private static bool RelayScheduling(IObjectBase device, ItemEx item, IList<ItemEx> outItems)
        {
            try
            {
                ScheduleTable scheduleTable = new ScheduleTable();
                scheduleTable.Deserialize((byte[])item.Property.Value, 0);
                //Выполняем преобразование набирателя
                foreach (ScheduleTableEntry scheduleTableEntry in scheduleTable.Items)
                {
                    // Only the time-of-day part of SwitchTime is shown, and the begin and end
                    // dates use the current culture's short date format.
                    outItems.Add(new ItemEx
                             {
                                 Name = string.Format("{0}[{1}]", item.Name, scheduleTableEntry.Number),
                                 Obis = item.Obis,
                                 Property = item.Property,
                                 Value = string.Format(
                                    "Вкл.: {0}, таблица: {1}, скрипт: {2}, время: {3}, окно: {4}, дни недели: {5}, праздники: {6}, начало: {7}, конец: {8}",
                                    scheduleTableEntry.Enable,
                                    scheduleTableEntry.ScriptLogicalName,
                                    scheduleTableEntry.ScriptSelector.Description(),
                                    scheduleTableEntry.SwitchTime.TimeOfDay,
                                    scheduleTableEntry.ValidityWindow,
                                    scheduleTableEntry.ExecWeekDays,
                                    scheduleTableEntry.ExecSpecDays,
                                    scheduleTableEntry.BeginDate.ToShortDateString(),
                                    scheduleTableEntry.EndDate.ToShortDateString()
                                    )
                             });
                }
                return true;
            }
            catch (Exception ex)
            {
                LogManager.GetCurrentClassLogger().Error(ex, "Сбой при разборе данных списка листания");
            }
            return false;
        }

        /// <summary>
        /// Collapses the action-set array into a single row whose value lists, for each entry, the
        /// up and down script logical name with its selector in brackets.
        /// </summary>
        private static bool RegisterMonitorActions(IObjectBase device, ItemEx item, IList<ItemEx> outItems)
        {
            try
            {
                var actionSets = new DLMSArray<ActionSet>();
                actionSets.Deserialize(item.Property.Value as byte[], 0);
                string value = string.Empty;
                // When both of the first two entries are undefined, the value is 'Не назначены'.
                // An array with fewer than two entries makes this indexing throw, and the catch
                // turns that into false so the raw item is kept.
                if (actionSets.Items[0].Undefined && actionSets.Items[1].Undefined)
                {
                    value = "Не назначены";
                }
                else
                {
                    for (int index = 0; index < actionSets.Items.Count; index++)
                    {
                        if (index != 0)
                            value += Environment.NewLine + Environment.NewLine;
                        // Only index 0 is labelled as the upper threshold; every later entry is
                        // labelled as the lower one. With two entries the value has four lines,
                        // with the two pairs separated by a blank line.
                        var actionSetName = index == 0 ? "Верхний порог" : "Нижний порог";
                        var actionSet = actionSets.Items[index];
                        value += string.Format("{0} вверх: {1}[{2}]", actionSetName, actionSet.ActionUp.ScriptLogicalName, actionSet.ActionUp.ScriptSelector);
                        value += Environment.NewLine +
                                 string.Format("{0} вниз: {1}[{2}]", actionSetName, actionSet.ActionDown.ScriptLogicalName,
                                               actionSet.ActionDown.ScriptSelector);
                    }
                }
                    
                outItems.Add(new ItemEx
                                 {
                                     Name = item.Name,
                                     Obis = item.Obis,
                                     Property = item.Property,
                                     Value = value
                                 });

   
                return true;
            }
            catch (Exception ex)
            {
                LogManager.GetCurrentClassLogger().Error(ex, "Сбой при разборе данных списка листания");
            }
            return false;
        }

        /// <summary>
        /// Replaces the row value with the description of the property the monitor watches, looked
        /// up on the device definition rather than the device instance. If no property matches, the
        /// decoded CID/LN/Att string is shown; an undefined definition shows 'Не назначено'.
        /// </summary>
        private static bool RegisterMonitorMonitoredValue(IObjectBase device, ItemEx item, IList<ItemEx> outItems)
        {
            try
            {
                //Данная функция возвращает obis-код свойства, значение которого осматривается регистром монитором
                ValueDefinition monitoredValue = new ValueDefinition();
                monitoredValue.Deserialize(item.Property.Value as byte[], 0);
                string value;
                if (monitoredValue.Undefined)
                {
                    value = "Не назначено";
                }
                else
                {
                    var property = device.Definition.PropertyWithDLMSCode(monitoredValue.ToString(), true);
                    value = property == null ? monitoredValue.ToString() : property.Description;
                }

                outItems.Add(new ItemEx
                                 {
                                     Name = item.Name,
                                     Obis = item.Obis,
                                     Property = item.Property,
                                     Value = value
                                 });


                return true;
            }
            catch (Exception ex)
            {
                LogManager.GetCurrentClassLogger().Error(ex, "Сбой при разборе данных списка листания");
            }
            return false;
        }

        /// <summary>
        /// Uses the same labelling as the actions handler: index 0 is the upper threshold and all
        /// others are lower, each shown with the value's default ToString. It does not index fixed
        /// positions, so an empty array still returns true and yields one row with an empty value.
        /// </summary>
        private static bool RegisterMonitorThresholds(IObjectBase device, ItemEx item, IList<ItemEx> outItems)
        {
            try
            {
                DLMSArray<object> thresholds = new DLMSArray<object>();
                thresholds.Deserialize(item.Property.Value as byte[], 0);
                string value = string.Empty;
                for (int index = 0; index < thresholds.Items.Count; index++)
                {
                    if (index != 0)
                        value += Environment.NewLine + Environment.NewLine;
                    var thresholdName = index == 0 ? "Верхний порог" : "Нижний порог";
                    value += string.Format("{0} = {1}", thresholdName, thresholds.Items[index]);
                }
                outItems.Add(new ItemEx
                                 {
                                     Name = item.Name,
                                     Obis = item.Obis,
                                     Property = item.Property,
                                     Value = value
                                 });
                return true;
            }
            catch (Exception ex)
            {
                LogManager.GetCurrentClassLogger().Error(ex, "Сбой при разборе данных списка листания");
            }
            return false;
        }

        /// <summary>
        /// Часовой пояс задается в минутах, смещение которых закодировано со знаком минус
        /// К примеру для 3 часов будет -180и положительные значения - это смещение на Восток, отрицательные - на Запад
        /// Поэтому интерпретируем данные и выводим на экран его в UTC формате
        /// </summary>
        /// <returns></returns>
        private static bool TimeZoneDeviation(IObjectBase device, ItemEx item, IList<ItemEx> outItems)
        {
            // Only a boxed int is handled; any other value returns false, so Preprocess keeps the
            // item as it was.
            if (!(item.Value is int))
                return false;
            int value = (int) item.Value;
            // For example, -180 gives a span of +180 minutes and 'UTC +03:00'. For 180 the span is
            // -180 minutes, and because the hh\:mm custom format prints no sign the result is 'UTC
            // -03:00'. Zero yields 'UTC +00:00'.
            var deviationTimeSpan = System.TimeSpan.FromMinutes(-value);
            string zone = String.Format(value > 0 ? "UTC -{0}" : "UTC +{0}",
                                            deviationTimeSpan.ToString(@"hh\:mm"));
            outItems.Add(item.Clone(zone, "Часовой пояс"));
            return true;
        }

        private static bool TimeDstBegin(IObjectBase device, ItemEx item, IList<ItemEx> outItems)
        {
            return DateTimeItems("Начало летнего времени. ", item, outItems);
        }

        private static bool TimeDstEnd(IObjectBase device, ItemEx item, IList<ItemEx> outItems)
        {
            return DateTimeItems("Окончание летнего времени. ", item, outItems);
        }

        /// <summary>
        /// Splits one date-time octet value into eight rows, four date fields then four time
        /// fields, each named prefix plus field, e.g. 'Начало летнего времени. Год'. Only parsing
        /// is guarded: a failure there returns false and keeps the item, but exceptions from
        /// DateItems or TimeItems reach the caller.
        /// </summary>
        private static bool DateTimeItems(string prefix, ItemEx item, IList<ItemEx> outItems)
        {
            OctetDateTime dateTime = new OctetDateTime();
            try
            {
                // Reads item.Value rather than Property.Value; the as-cast turns a value that is
                // not a byte array into null before it reaches Deserialize.
                dateTime.Deserialize(item.Value as byte[], 0);
            }
            catch
            {
                return false;
            }
            DateItems(prefix, dateTime.Date, item, outItems);
            TimeItems(prefix, dateTime.Time, item, outItems);
            return true;
        }

        /// <summary>
        /// Year and month map their 'any' markers to 'Любой'. Otherwise the year is zero-padded to
        /// four digits (5 becomes '0005') and the month becomes its full name in
        /// CultureInfo.CurrentCulture, so the output depends on the thread culture.
        /// </summary>
        private static void DateItems(string prefix, OctetDate date, ItemEx item, IList<ItemEx> outItems)
        {
            //Год
            string year = date.Year == OctetDate.WithoutYear ? "Любой" : date.Year.ToString("D4");
            //Месяц
            string month = date.Month == OctetDate.WithoutMonth
                               ? "Любой"
                               : CultureInfo.CurrentCulture.DateTimeFormat.GetMonthName(date.Month);
            //День месяца
            string dayOfMonth = OctetDayInfo(date.DayOfMonth, false);
            //День недели
            string dayOfWeek = OctetDayInfo(date.DayOfWeek, true);

            outItems.Add(item.Clone(year, prefix + "Год"));    
            outItems.Add(item.Clone(month, prefix + "Месяц"));    
            outItems.Add(item.Clone(dayOfMonth, prefix + "День месяца"));    
            outItems.Add(item.Clone(dayOfWeek, prefix + "День недели"));    
        }

        /// <summary>
        /// The special markers are matched before any weekday mapping, so they take priority even
        /// in the weekday field. A weekday of 0 or above 7 falls through to the numeric form, as
        /// does every plain day of month, e.g. 5 becomes '05'.
        /// </summary>
        private static string OctetDayInfo(byte day, bool isWeek)
        {
            //где: значение 0xFF в поле месяца означает, что действие распространяется на любой месяц указанного года;
            //значение 0xFF в поле года означает, что действие распространяется на любой год
            //значение 0xFF в поле дня месяца – любой день месяца;
            //значение 0xFE в поле дня месяца – последний день месяца;
            //значение 0xFD в поле дня месяца – предпоследний день месяца;
            //значение 0xFF в поле дня недели – любой день недели
            switch (day)
            {
                case OctetDate.WithoutDay:  return "Любой";
                case OctetDate.LastDayInMonth: return  "Последний";
                case OctetDate.PreLastDayInMonth: return  "Предпоследний";
                default:
                    // Day of week 1 is Monday and 7 is Sunday, which is DayNames[0] in .NET.
                    if (isWeek && day > 0 && day < 8)
                        {
                            return CultureInfo.CurrentCulture.DateTimeFormat.DayNames[day % 7];
                        }
                    return day.ToString("D2");
            }
        }

        /// <summary>
        /// Adds hour, minute, second and hundredths rows holding the raw field values, with no
        /// formatting and no handling of 'any' markers.
        /// </summary>
        private static void TimeItems(string prefix, OctetTime time, ItemEx item, IList<ItemEx> outItems)
        {
            outItems.Add(item.Clone(time.Hour, prefix + "Час"));
            outItems.Add(item.Clone(time.Minute, prefix + "Минута"));
            outItems.Add(item.Clone(time.Second, prefix + "Секунда"));
            outItems.Add(item.Clone(time.Hunderths, prefix + "Миллисекунды"));
        }

        /// <summary>
        /// Registers every handler before the class is first used. Five display-list keys share
        /// DisplayLoop. The loop adds three keys for each register monitor number from 0 to 99, 300
        /// entries in all, such as 'CID=21;LN=0.0.16.0.5.255;Att=3' for
        /// RegisterMonitorMonitoredValue. Indexer assignment means a repeated key would overwrite
        /// the earlier handler.
        /// </summary>
        static ReportItemsPreprocessor()
        {
            Preprocessors["CID=7;LN=0.0.21.0.1.255;Att=3"] = DisplayLoop;
            Preprocessors["CID=7;LN=0.0.21.0.2.255;Att=3"] = DisplayLoop;
            Preprocessors["CID=7;LN=0.0.21.0.6.255;Att=3"] = DisplayLoop;
            Preprocessors["CID=7;LN=0.0.21.0.7.255;Att=3"] = DisplayLoop;
            Preprocessors["CID=7;LN=0.0.21.0.8.255;Att=3"] = DisplayLoop;

            Preprocessors["CID=10;LN=0.0.13.0.128.255;Att=2"] = RelayScheduling;

            for (int i = 0; i < 100; i++)
            {
                Preprocessors[string.Format("CID=21;LN=0.0.16.0.{0}.255;Att=2", i)] = RegisterMonitorThresholds;
                Preprocessors[string.Format("CID=21;LN=0.0.16.0.{0}.255;Att=3", i)] = RegisterMonitorMonitoredValue;
                Preprocessors[string.Format("CID=21;LN=0.0.16.0.{0}.255;Att=4", i)] = RegisterMonitorActions;
            }

            Preprocessors["CID=8;LN=0.0.1.0.0.255;Att=5"] = TimeDstBegin;
            Preprocessors["CID=8;LN=0.0.1.0.0.255;Att=6"] = TimeDstEnd;
            Preprocessors["CID=8;LN=0.0.1.0.0.255;Att=3"] = TimeZoneDeviation;
        }

        /// <summary>
        /// Предобработка последовательности свойств/параметров 
        /// </summary>
        /// <param name="items">последовательность свойств</param>
        /// <param name="device">объект базы данных устройства</param>
        /// <returns>Предобработанную последовательность свойств</returns>
        public static IEnumerable<ItemEx> Preprocess(IEnumerable<ItemEx> items, IObjectBase device)
        {
            List<ItemEx> preprocessedItems = new List<Config.ItemEx>();
            List<ItemEx> tmpOutput = new List<Config.ItemEx>();
            foreach (ItemEx item in items)
            {
                Func<IObjectBase, ItemEx, IList<ItemEx>, bool> preprocessFunc;
                if (Preprocessors.TryGetValue(item.Obis, out preprocessFunc))
                {
                    // The scratch list is shared across items, so it is cleared before each
                    // handler runs. When a handler returns false, any partial rows it added (e.g.
                    // DisplayLoop failing midway) are dropped and only the original item is added.
                    tmpOutput.Clear();
                    if (preprocessFunc(device, item, tmpOutput))
                    {
                        preprocessedItems.AddRange(tmpOutput);
                    }
                    else
                    {
                        preprocessedItems.Add(item);
                    }
                }
                else
                {
                    preprocessedItems.Add(item);
                }
            }

            return preprocessedItems;
        }

        /// <summary>
        /// Предобработка параметра
        /// </summary>
        /// <param name="item">параметр для предобработки</param>
        /// <param name="device">устройство</param>
        /// <returns>Возвращает один или несколько параметров</returns>
        public static IEnumerable<ItemEx> Preprocess(ItemEx item, IObjectBase device)
        {
            if (item == null)
                return Enumerable.Empty<ItemEx>();
            List<ItemEx> preprocessedItems = new List<Config.ItemEx>();
            List<ItemEx> tmpOutput = new List<Config.ItemEx>();
            Func<IObjectBase, ItemEx, IList<ItemEx>, bool> preprocessFunc;
            if (Preprocessors.TryGetValue(item.Obis, out preprocessFunc) && preprocessFunc(device, item, tmpOutput))
            {
                preprocessedItems.AddRange(tmpOutput);
            }
            else
            {
                preprocessedItems.Add(item);
            }

            return preprocessedItems;
        }

        /// <summary>
        /// Конвертация свойства прибора в элемент списка параметров
        /// </summary>
        /// <param name="p">Свойство для конвертации</param>
        /// <returns>Элемент списка параметров</returns>
        public static ItemEx PropertyToItem(IPropertyBase p)
        {
            if (p == null)
                return null;
            var ret = new ItemEx
                          {
                              Name = string.Format(p.Definition.Description, p.Owner.Name),
                              Obis = p.DLMSSpecs(),
                              Property = p,
                          };
            
            var pp =  p as IProperty;
            ret.Value = pp != null && pp.LinkedWithEnum() ? pp.ValueDescription : p.Value;

            return ret;
        }
    }

    /// <summary>
    /// Элемент списка параметров устройства
    /// </summary>
    public class Item
    {
        /// <summary>
        /// OBIS-код параметра согласно стандарту DLMS
        /// </summary>
        public string Obis;
        /// <summary>
        /// Имя (простое) параметра - для отображения
        /// </summary>
        public string Name;
        /// <summary>
        /// Значение параметра - для отображения
        /// </summary>
        public object Value;
    }
}
