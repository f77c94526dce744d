/*
 * Wraps one JournalReadRecord for display. Most fields pass straight through, and the class adds a
 * localized code text, an event level name, colours and a priority. Level, colours and priority
 * are looked up once in the constructor from DefaultConfigLoader.EventsLevelsDefaults, keyed by
 * the numeric code, and fall back to entry -1. The code text is looked up in the resources on
 * every read of Code.
 */
using System;
using Valnevia.Journal.Viewer.Model;
using Valnevia.Journal.Viewer.Model.Configuration;
using Valnevia.Journal.Viewer.Properties;

namespace Valnevia.Journal.Viewer.ViewModel
{
    class RecordViewModel
    {
        private JournalReadRecord _record;
        private bool _isAddedFromUpdate;
        public RecordViewModel(JournalReadRecord record, bool isAddedFromUpdate)
        {
            _record = record;
            // Level, colours and priority all come from one lookup; a code missing from the
            // defaults, with no -1 entry, makes the constructor throw.
            EventLevel = GetEventLevelAndBackground(_record.Code, out string backgroundColor,
                out string foregroundColor, out EventLevels priority);
            BackgroundColor = backgroundColor;
            ForegroundColor = foregroundColor;
            Priority = priority;
            _isAddedFromUpdate = isAddedFromUpdate;
        }
        public int RecordId => _record.RecordId;
        public string Product => _record.Product;
        public string Module => _record.Module;
        public string Host => _record.Host;
        public string SourceHost => _record.SourceHost;
        public string User => _record.User;
        public string Parameter => _record.Parameter;
        public object Value => _record.Value;
        public string Code => GetCodeDescription(_record.Code);
        public string EventLevel { get; }
        public EventLevels Priority { get; }
        public string BackgroundColor { get; }
        public string ForegroundColor { get; }
        public DateTimeOffset Timestamp => _record.Timestamp;
        /// <summary>
        /// The "zzz" format gives the timestamp's offset as hours and minutes, for example +03:00.
        /// </summary>
        public string OffsetUTC => string.Format("{0:zzz}", _record.Timestamp);
        public string ExtendedData => _record.ExtendedData;
        /// <summary>
        /// При первом обращении вернуть True и сбросить флаг
        /// После без параметров вернет False
        /// </summary>
        public bool IsAddedFromUpdate
        {
            // A read has a side effect: whatever reads the property first, including the grid's
            // binding, clears the flag for all later readers.
            get
            {
                var result = _isAddedFromUpdate;
                _isAddedFromUpdate = false;
                return result;
            }
        }

        /// <summary>
        /// The lookup key is the enum name of _record.Code (the same value as the parameter in the
        /// only call). When the resource is missing or empty, the enum name itself is returned.
        /// </summary>
        private string GetCodeDescription(Code code)
        {
            var resultCode = Resources.ResourceManager.GetString(_record.Code.ToString());
            if (!string.IsNullOrEmpty(resultCode))
                return resultCode;

            return code.ToString();
        }

        /// <summary>
        /// Tries the exact code first, then entry -1. If neither exists, it throws with the
        /// defaults file path in the message. The returned level name is read from the resources by
        /// the EventLevel enum name.
        /// </summary>
        private string GetEventLevelAndBackground(Code code, out string backgroundColor, out string foregroundColor, out EventLevels priority)
        {
            backgroundColor = string.Empty;
            foregroundColor = string.Empty;
            var DefaultsEventsTypes = DefaultConfigLoader.EventsLevelsDefaults;
            if (DefaultsEventsTypes.TryGetValue((int)code, out EventItem eventItem) ||
            DefaultsEventsTypes.TryGetValue(-1, out eventItem))
            {
                foregroundColor = eventItem.ForegroundColor;
                backgroundColor = eventItem.Color;
                priority = eventItem.EventLevel;
                return Resources.ResourceManager.GetString(eventItem.EventLevel.ToString());
            }
            throw new Exception($"Ошибка в файле {DefaultConfigLoader.PathToEventsLevelsDefaults}");
        }
    }
}
