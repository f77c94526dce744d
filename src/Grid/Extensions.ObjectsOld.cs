using System;
using System.Collections.Generic;
using System.Linq;

namespace Grid
{
    /// <summary>
    /// The same navigation on the older objects (IObject), which TalriVex works on. Names that also
    /// exist on IObjectBase are generic over the receiver, so that on a class implementing both
    /// generations (Grid.Object) these are the ones chosen rather than an ambiguous pair.
    /// </summary>
    public static class ObjectOldExtensions
    {
        public static bool IsLogicalChannel<T>(this T obj) where T : IObject
        {
            return obj.Definition.IsLogicalChannel();
        }

        public static bool CheckTag<T>(this T obj, TagID tag) where T : IObject
        {
            return obj.Definition.CheckTag(tag);
        }

        /// <summary>The object's number, or defaultValue when it has none.</summary>
        public static int GetNumber<T>(this T obj, int defaultValue = -1) where T : IObject
        {
            return obj.GetPropertyValue(PropertyType.Number, defaultValue);
        }

        public static void SetNumber<T>(this T obj, int number) where T : IObject
        {
            obj.SetPropertyValue(PropertyType.Number, number);
        }

        /// <summary>The device an agent stands for, or null.</summary>
        public static IObject DeviceForAgent<T>(this T agent) where T : IObject
        {
            return agent.Links.Where(l => !l.IsDeleted()).Select(l => l.To).FirstOrDefault(o => o.Definition.IsDevice());
        }

        /// <summary>The first agent standing for the device, or null.</summary>
        public static IObject AgentForDevice<T>(this T device) where T : IObject
        {
            return device.IncomingLinks.Where(l => !l.IsDeleted()).Select(l => l.From).FirstOrDefault(o => o.Definition.IsAgent());
        }

        /// <summary>
        /// The device of an object: the object itself or its nearest device ancestor, or the device
        /// of the nearest agent on the way up.
        /// </summary>
        public static IObject GetDevice<T>(this T obj) where T : IObject
        {
            var owner = Ancestors(obj).FirstOrDefault(o => o.Definition.IsDevice() || o.Definition.IsAgent());
            return owner == null || owner.Definition.IsDevice() ? owner : owner.DeviceForAgent();
        }

        /// <summary>The object itself or its nearest agent ancestor, or null.</summary>
        public static IObject GetAgent(this IObject obj)
        {
            return Ancestors(obj).FirstOrDefault(o => o.Definition.IsAgent());
        }

        /// <summary>
        /// The logical channel the object sits on (itself or an ancestor) that also matches the
        /// condition, when one is given; or null.
        /// </summary>
        public static IObject GetLogicalChannel<T>(this T obj, Predicate<IObject> condition = null) where T : IObject
        {
            return Ancestors(obj).FirstOrDefault(o => o.IsLogicalChannel() && (condition == null || condition(o)));
        }

        /// <summary>The object itself or its nearest ancestor of the type, or null.</summary>
        public static IObject GetFirstParentByType(this IObject obj, ObjectType type)
        {
            return Ancestors(obj).FirstOrDefault(o => o.Definition.Type == type);
        }

        public static IObject GetRoot(this IObject obj)
        {
            return Ancestors(obj).Last();
        }

        /// <summary>The server child of the object, or null.</summary>
        public static IObject GetServer(this IObject obj)
        {
            return obj.Children.FirstOrDefault(c => c.Definition.IsServer());
        }

        /// <summary>The object itself when it is a server, else its server child, or null.</summary>
        public static IObject ServerObject<T>(this T obj) where T : IObject
        {
            return obj.Definition.IsServer() ? obj : obj.GetServer();
        }

        public static IObject FindChild<T>(this T obj, Func<IObject, bool> predicate) where T : IObject
        {
            return obj.Children.FirstOrDefault(predicate);
        }

        public static ILink GetIncomingLinkFrom(this IObject obj, IObject from)
        {
            return obj.IncomingLinks.FirstOrDefault(l => l.From == from && !l.IsDeleted());
        }

        public static ILink GetOutgoingLinkTo(this IObject obj, IObject to)
        {
            return obj.Links.FirstOrDefault(l => l.To == to && !l.IsDeleted());
        }

        /// <summary>The link by which the parent holds the object, or null.</summary>
        public static ILink GetParentLink(this IObject obj)
        {
            return obj.Parent == null ? null : obj.GetIncomingLinkFrom(obj.Parent);
        }

        public static IPropertyDefinition PropertyStaticByType(this IObject obj, PropertyType type)
        {
            return obj.Definition.PropertyStaticByType(type);
        }

        public static bool HaveProperties(this IObject obj, params PropertyType[] types)
        {
            return types.All(t => obj.PropertyByType(t) != null);
        }

        public static PropertyType Type(this IProperty property)
        {
            return property.Definition.Type;
        }

        public static bool CheckTag(this IProperty property, TagID tag)
        {
            return property.Definition.CheckTag(tag);
        }

        /// <summary>Whether the property's values are read against an enumeration.</summary>
        public static bool LinkedWithEnum(this IProperty property)
        {
            return property.ValueEnum != null;
        }

        /// <summary>
        /// The device the object belongs to; an object under no device (a free one) stands for
        /// itself.
        /// </summary>
        public static IObject GetDeviceOrFree(this IObject obj)
        {
            return obj.GetDevice() ?? obj;
        }

        /// <summary>
        /// The object itself, then its parents up to the root. A null object (TalriVex's ObjectStub)
        /// is its own parent, which ends the walk.
        /// </summary>
        private static IEnumerable<IObject> Ancestors(IObject obj)
        {
            for (var o = obj; o != null; o = ReferenceEquals(o.Parent, o) ? null : o.Parent)
                yield return o;
        }
    }
}
