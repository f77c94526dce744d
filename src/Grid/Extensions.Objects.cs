using System;
using System.Collections.Generic;
using System.Linq;

namespace Grid
{
    /// <summary>
    /// Navigation and values on objects (IObjectBase). The parent is the object holding this one by
    /// a Contains link; an agent links its device (OwnedByAgent); a device hangs under the external
    /// devices and is reached from its agent. The number is the value of PropertyType.Number.
    /// </summary>
    public static class ObjectExtensions
    {
        public static IEnumerable<IObjectBase> Children(this IObjectBase obj, Relation relation = Relation.Contains)
        {
            return obj.Links.Where(l => relation == Relation.Any || l.Relation == relation).Select(l => l.To);
        }

        public static IEnumerable<IObjectBase> Parents(this IObjectBase obj, Relation relation)
        {
            return obj.IncomingLinks.Where(l => relation == Relation.Any || l.Relation == relation).Select(l => l.From);
        }

        public static IObjectBase Parent(this IObjectBase obj)
        {
            return obj.Parents(Relation.Contains).FirstOrDefault();
        }

        /// <summary>The nearest ancestor that matches, or null.</summary>
        public static IObjectBase Parent(this IObjectBase obj, Func<IObjectBase, bool> predicate)
        {
            return obj.Ancestors().Skip(1).FirstOrDefault(predicate);
        }

        public static IObjectBase GetParentOfType(this IObjectBase obj, ObjectType type)
        {
            return obj.Parent(o => o.Definition.Type == type);
        }

        public static bool IsAgent(this IObjectBase obj)
        {
            return obj.Definition.IsAgent();
        }

        public static bool IsDevice(this IObjectBase obj)
        {
            return obj.Definition.IsDevice();
        }

        public static bool IsLogicalChannel(this IObjectBase obj)
        {
            return obj.Definition.IsLogicalChannel();
        }

        /// <summary>The device an agent stands for, or null.</summary>
        public static IObjectBase DeviceForAgent(this IObjectBase agent)
        {
            return agent.Children(Relation.Any).FirstOrDefault(IsDevice);
        }

        /// <summary>The first agent standing for the device, or null.</summary>
        public static IObjectBase AgentForDevice(this IObjectBase device)
        {
            return device.Parents(Relation.Any).FirstOrDefault(IsAgent);
        }

        /// <summary>
        /// The device of an object: the object itself or its nearest device ancestor, or the device
        /// of the nearest agent on the way up.
        /// </summary>
        public static IObjectBase GetDevice(this IObjectBase obj)
        {
            var owner = obj.Ancestors().FirstOrDefault(o => o.IsDevice() || o.IsAgent());
            return owner == null || owner.IsDevice() ? owner : owner.DeviceForAgent();
        }

        /// <summary>The logical channel the object sits on (itself or an ancestor), or null.</summary>
        public static IObjectBase GetLogicalChannel(this IObjectBase obj)
        {
            return obj.Ancestors().FirstOrDefault(IsLogicalChannel);
        }

        /// <summary>The object itself when it is a server, else its server child, or null.</summary>
        public static IObjectBase ServerObject(this IObjectBase obj)
        {
            return obj.Definition.IsServer() ? obj : obj.Children().FirstOrDefault(c => c.Definition.IsServer());
        }

        public static bool IsType(this IObjectBase obj, int definitionId)
        {
            return obj.Definition.ID == definitionId;
        }

        public static bool IsType(this IObjectBase obj, ObjectConsts type)
        {
            return obj.IsType((int)type);
        }

        public static bool Is(this IObjectBase obj, ObjectConsts type)
        {
            return obj.IsType(type);
        }

        /// <summary>The first child of the type that also matches the condition, when one is given.</summary>
        public static IObjectBase ChildOfType(this IObjectBase obj, ObjectConsts type, Func<IObjectBase, bool> condition = null)
        {
            return obj.ChildrenOfType(type).FirstOrDefault(condition ?? (c => true));
        }

        /// <summary>The first object of the type linked from this one by any relation (an agent's device too).</summary>
        public static IObjectBase ChildOfType(this IObjectBase obj, int definitionId)
        {
            return obj.Children(Relation.Any).FirstOrDefault(c => c.IsType(definitionId));
        }

        public static IEnumerable<IObjectBase> ChildrenOfType(this IObjectBase obj, ObjectConsts type)
        {
            return obj.Children().Where(c => c.IsType(type));
        }

        public static IEnumerable<IObjectBase> ChildrenOfType(this IObjectBase obj, ObjectType type)
        {
            return obj.Children().Where(c => c.Definition.Type == type);
        }

        public static IEnumerable<IObjectBase> ChildrenWithTag(this IObjectBase obj, TagID tag)
        {
            return obj.Children().Where(c => c.CheckTag(tag));
        }

        public static IObjectBase FindChild(this IObjectBase obj, Func<IObjectBase, bool> predicate)
        {
            return obj.Children().FirstOrDefault(predicate);
        }

        /// <summary>
        /// The names from the root down joined by dots, e.g. "VELRENIA.Сервер.Канал RS-232 01".
        /// </summary>
        public static string FullName(this IObjectBase obj)
        {
            return string.Join(".", obj.Ancestors().Reverse().Select(o => o.Name));
        }

        public static bool CheckTag(this IObjectBase obj, TagID tag)
        {
            return obj.Definition.CheckTag(tag);
        }

        public static bool CheckTags(this IObjectBase obj, IEnumerable<TagID> tags)
        {
            return obj.Definition.CheckTags(tags);
        }

        /// <summary>The object's number, or defaultValue when it has none.</summary>
        public static int GetNumber(this IObjectBase obj, int defaultValue = -1)
        {
            return obj.Get(PropertyType.Number, defaultValue);
        }

        public static void SetNumber(this IObjectBase obj, int number)
        {
            obj.Set(PropertyType.Number, number);
        }

        /// <summary>
        /// The value of the object's property of the type as T, or defaultValue when the object has
        /// no such property or it holds no value.
        /// </summary>
        public static T Get<T>(this IObjectBase obj, PropertyType type, T defaultValue)
        {
            var property = obj[type];
            return property == null ? defaultValue : property.Get(defaultValue);
        }

        public static T Get<T>(this IObjectBase obj, int typeId, T defaultValue)
        {
            return obj.Get((PropertyType)typeId, defaultValue);
        }

        /// <summary>
        /// Sets the value of the object's property of the type, stamped with the timestamp (now when
        /// null) and the quality. An object without such a property is left as it is.
        /// </summary>
        public static void Set<T>(this IObjectBase obj, PropertyType type, T value, DateTime? timestamp = null, Quality quality = Quality.Good)
        {
            obj[type]?.Set(value, timestamp ?? DateTime.Now, quality);
        }

        public static void Set<T>(this IObjectBase obj, int typeId, T value, DateTime? timestamp = null, Quality quality = Quality.Good)
        {
            obj.Set((PropertyType)typeId, value, timestamp, quality);
        }

        /// <summary>Whether two values are equal, arrays by their items.</summary>
        public static bool ValueEquals(this object value, object other)
        {
            return System.Collections.StructuralComparisons.StructuralEqualityComparer.Equals(value, other);
        }

        public static bool ReadOnly(this IPropertyBase property)
        {
            return !property.Definition.AllowSetPropertyValue();
        }

        public static bool IsType(this IPropertyBase property, PropertyType type)
        {
            return property.Definition.Type == type;
        }

        public static bool IsDeleted(this ILinkBase link)
        {
            return ((ILink)link).IsDeleted();
        }

        public static bool IsForOpc(this ILinkBase link)
        {
            return ((ILink)link).ForOPC;
        }

        /// <summary>The object itself, then its parents up to the root.</summary>
        private static IEnumerable<IObjectBase> Ancestors(this IObjectBase obj)
        {
            for (var o = obj; o != null; o = o.Parent())
                yield return o;
        }
    }
}
