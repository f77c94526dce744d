/*
 * Remembers which sub-objects are expanded, keyed by each object's name relative to its parent's
 * device. The map is loaded once from user settings in the static constructor. It is read and
 * changed under a lock, and Save writes it back to the settings as key=value strings.
 */
using Grid;
using System;
using System.Collections.Generic;
using System.Linq;

namespace VELRENIA.Model
{
    public static class SubObjectExpando
    {
        private static Dictionary<string, bool> _expandoMap = new Dictionary<string, bool>();
        private static object _guard = new object();

        private static string KeyName(this IObjectBase @object)
        {
            if (@object.Parent() == null)
                return string.Empty;

            // The key is the full name with the device's full name and one separator character
            // removed. For example, device "A.B" and object "A.B.C.D" give "C.D". All objects
            // without a parent share a single key.
            var parentName = @object.Parent().GetDevice().FullName();

            return @object.FullName().Remove(0, parentName.Length + 1);
        }

        static SubObjectExpando()
        {
            if (Properties.Settings.Default.Level3TreeState == null) return;

            foreach (var item in Properties.Settings.Default.Level3TreeState)
                //key=value
                try
                {
                    // Only the first two parts of each entry are used. Entries that fail to split
                    // or convert are logged and skipped, so one bad entry does not stop loading.
                    var keyVal = item.Split('=').ToList();
                    _expandoMap[keyVal[0]] = Convert.ToBoolean(keyVal[1]);
                }
                catch (Exception ex)
                {
                    NLog.LogManager.GetCurrentClassLogger().Error(ex, "Ошибка преобразования строки конфигурации");
                }
        }

        public static bool IsExpanded(IObjectBase @object)
        {
            var key = KeyName(@object);
            lock (_guard)
            {
                bool isExpanded = false;
                // An unknown key leaves isExpanded false, so objects start collapsed.
                _expandoMap.TryGetValue(key, out isExpanded);
                return isExpanded;
            }
        }

        public static void Expand(IObjectBase @object)
        {
            var key = KeyName(@object);
            lock (_guard)
            {
                _expandoMap[key] = true;
            }
        }

        public static void Collapse(IObjectBase @object)
        {
            var key = KeyName(@object);
            lock (_guard)
            {
                _expandoMap[key] = false;
            }
        }

        public static void Save()
        {
            var map = new System.Collections.Specialized.StringCollection();
            // The map is copied to the collection under the lock, and the settings are saved
            // outside it.
            lock (_guard)
            {
                foreach (var pair in _expandoMap)
                {
                    map.Add(string.Format("{0}={1}", pair.Key, pair.Value));
                }
            }
            Properties.Settings.Default.Level3TreeState = map;
            Properties.Settings.Default.Save();
        }
    }
}
