using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;

namespace Valnevia.Journal.Viewer.Model.Configuration
{
    /// <summary>
    /// Уровень и цвета события одного кода (код -1: для кодов без своей записи).
    /// </summary>
    public class EventItem
    {
        [XmlAttribute] public int Code { get; set; }
        [XmlAttribute] public EventLevels EventLevel { get; set; }
        [XmlAttribute] public string Color { get; set; }
        [XmlAttribute] public string ForegroundColor { get; set; }
    }

    /// <summary>
    /// Уровни и цвета событий по умолчанию из файла EventsLevelsDefaults.xml рядом с программой.
    /// </summary>
    public static class DefaultConfigLoader
    {
        private static Dictionary<int, EventItem> _eventsLevelsDefaults;

        public static string PathToEventsLevelsDefaults =>
            Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "EventsLevelsDefaults.xml");

        public static Dictionary<int, EventItem> EventsLevelsDefaults =>
            _eventsLevelsDefaults ?? (_eventsLevelsDefaults = Load());

        private static Dictionary<int, EventItem> Load()
        {
            using (var stream = File.OpenRead(PathToEventsLevelsDefaults))
            {
                var items = (List<EventItem>)new XmlSerializer(typeof(List<EventItem>), new XmlRootAttribute("EventsLevels")).Deserialize(stream);
                return items.ToDictionary(i => i.Code);
            }
        }
    }
}
