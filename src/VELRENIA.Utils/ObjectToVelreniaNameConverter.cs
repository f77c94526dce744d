using System.Linq;
using Grid;

namespace VELRENIA.Utils
{
    /// <summary>
    /// The names the configurator shows for meters and channels: the object's own name followed by
    /// what tells it apart, the serial number and the address. A value that is not set is left out.
    /// </summary>
    public static class ObjectToVelreniaNameConverter
    {
        /// <summary>
        /// The name of a meter's agent: its name, "№ serial" and "адрес address"; withChannel puts
        /// the channel's name in front.
        /// </summary>
        public static string GetDeviceName(IObjectBase agent, bool withChannel, string name)
        {
            string result = Join(name,
                Value(agent, TagIDs.Prop.SerialNumber, "№ {0}"),
                Value(agent, TagIDs.Prop.SystemDeviceAddress, "адрес {0}"));
            var channel = withChannel ? agent.GetLogicalChannel() : null;
            return channel == null ? result : channel.Name + ": " + result;
        }

        /// <summary>The name of a channel: its name and "адрес address".</summary>
        public static string GetChannelName(IObjectBase channel, string name)
        {
            return Join(name, Value(channel, TagIDs.Prop.SystemDeviceAddress, "адрес {0}"));
        }

        /// <summary>The value of the object's property, or else of its device's, formatted; null when unset.</summary>
        private static string Value(IObjectBase obj, PropertyType type, string format)
        {
            var property = obj[type] ?? obj.DeviceForAgent()?[type];
            var text = property?.Value?.ToString();
            return string.IsNullOrEmpty(text) ? null : string.Format(format, text);
        }

        private static string Join(string name, params string[] parts)
        {
            return string.Join(", ", new[] { name }.Concat(parts.Where(p => p != null)));
        }
    }
}
