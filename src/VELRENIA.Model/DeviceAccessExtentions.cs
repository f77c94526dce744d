/*
 * Decides which device access levels may read or write a property, and reads or writes an agent's
 * own level. A property's definition type selects one of four fixed level sets. CheckCurrentUser
 * tests the agent's level against that set, and AccesLevelsForReadWrite returns the set itself, so
 * both give the same answer for a given type. The agent's level lives in an AccessLevel property
 * stored as a uint, which AccessLevel and SetAccessLevel convert to and from the enum.
 */
using System.Collections.Generic;
using System.Linq;
using Grid;

namespace VELRENIA.Model
{
    public static class DeviceAccessExtentions
    {
        /// <summary>
        /// Returns true for any property type other than the three access-tagged ones. Example: an
        /// agent with no access-level property reads as Guest, and Guest is only in AllLevels, so
        /// it fails every tagged check.
        /// </summary>
        public static bool CheckCurrentUser(this IPropertyBase property, IObjectBase agent)
        {
            switch (property.Definition.Type)
            {
                case PropertyType.PropertyType_UserLevelAccess:
                    return UserLevels.Contains(AccessLevel(agent));
                case PropertyType.PropertyType_AdminLevelAccess:
                    return AdminLevels.Contains(AccessLevel(agent));
                case PropertyType.PropertyType_ManufactureLevelAccess:
                    return ManufactureLevels.Contains(AccessLevel(agent));
                default:
                    return true;
            }
        }

        /// <summary>
        /// Uses the same type-to-set mapping as CheckCurrentUser. The value returned is the shared
        /// static array field itself, so callers must not treat it as their own list.
        /// </summary>
        public static IEnumerable<DeviceAccessLevel> AccesLevelsForReadWrite(this IPropertyBase property)
        {
            switch (property.Definition.Type)
            {
                case PropertyType.PropertyType_UserLevelAccess:
                    return UserLevels;
                case PropertyType.PropertyType_AdminLevelAccess:
                    return AdminLevels;
                case PropertyType.PropertyType_ManufactureLevelAccess:
                    return ManufactureLevels;
                default:
                    return AllLevels;
            }
        }

        /// <summary>
        /// Each set below is this list with leading entries dropped. A property tagged for one
        /// level is therefore also open to every level listed after it.
        /// </summary>
        private static readonly IEnumerable<DeviceAccessLevel> AllLevels = new[]
                                                                               {
                                                                                   DeviceAccessLevel.Guest,
                                                                                   DeviceAccessLevel.User,
                                                                                   DeviceAccessLevel.Admin,
                                                                                   DeviceAccessLevel.Manufacture,
                                                                                   DeviceAccessLevel.Expert,
                                                                               };

        private static readonly IEnumerable<DeviceAccessLevel> UserLevels = new[]
                                                                                {
                                                                                    DeviceAccessLevel.User,
                                                                                    DeviceAccessLevel.Admin,
                                                                                    DeviceAccessLevel.Manufacture,
                                                                                    DeviceAccessLevel.Expert,
                                                                                };

        private static readonly IEnumerable<DeviceAccessLevel> AdminLevels = new[]
                                                                                 {
                                                                                     DeviceAccessLevel.Admin,
                                                                                     DeviceAccessLevel.Manufacture,
                                                                                     DeviceAccessLevel.Expert,
                                                                                 };

        private static readonly IEnumerable<DeviceAccessLevel> ManufactureLevels = new[]
                                                                                       {
                                                                                           DeviceAccessLevel.Manufacture,
                                                                                           DeviceAccessLevel.Expert,
                                                                                       };

        public static DeviceAccessLevel AccessLevel(this Grid.IObjectBase agent)
        {
            var property = agent.FindProperty(PropertyType.AccessLevel, 5);
            // With no access-level property the agent is treated as Guest, which is outside every
            // restricted set.
            if(property == null)
            {
                return DeviceAccessLevel.Guest;
            }

            // The value is stored as uint (SetAccessLevel).
            return (DeviceAccessLevel) (uint) property.Value;
        }

        public static void SetAccessLevel(this Grid.IObjectBase agent, DeviceAccessLevel access)
        {
            var property = agent.FindProperty(PropertyType.AccessLevel, 5);
            if(property == null)
            {
                // When the agent has no access-level property the call does nothing, so
                // AccessLevel keeps reporting Guest.
                return;
            }

            // AccessLevel unboxes with (uint), which only succeeds on a boxed uint, so the stored
            // value must keep this type.
            property.Value = (uint) access;
        }
    }
}
