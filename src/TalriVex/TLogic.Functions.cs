/*
 * Extension helpers over the object model. They read enum descriptions, climb from an object to
 * its device controller or XAgent, find channel lists and the external-devices node, check meter
 * tags, and compare definition types.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Grid;

namespace TalriVex
{
	public static class Functions
	{
		/// <summary>
		/// Returns the DescriptionAttribute text when present and the enum member name otherwise. A
		/// matched attribute that is not a DescriptionAttribute gives "".
		/// </summary>
		public static string Description(this Enum enumObj)
		{
			object[] attrib = enumObj.GetType().GetField(enumObj.ToString()).GetCustomAttributes(typeof(System.ComponentModel.DescriptionAttribute), false);
			if (attrib.Length == 0)
				return enumObj.ToString();
			System.ComponentModel.DescriptionAttribute atr = attrib[0] as System.ComponentModel.DescriptionAttribute;
			if (atr != null)
			{
				return atr.Description;
			}
			else
			{
				return "";
			}
		}

		/// <summary>
		/// A device of type DeviceController is returned directly. For a plain Device, the search
		/// repeats from the parent, so it climbs until it finds a DeviceController, reaches a null
		/// parent, or finds no device.
		/// </summary>
		public static IObject GetDeviceController(this IObject Object)
		{
			IObject dev = Object.GetDevice();
			if (dev != null)
			{
				if (dev.EqualType(ObjectType.DeviceController))
				{
					return dev;
				}
				var par = Object.Parent;
				if (par != null && dev.EqualType(ObjectType.Device))
				{
					return par.GetDeviceController();
				}
			}
			return null;
		}

		/// <summary>
		/// Same climb as GetDeviceController: it returns an XAgent directly and moves to the parent
		/// when the agent is a plain Agent.
		/// </summary>
		public static IObject GetController(this IObject Object)
		{
			IObject agent = Object.GetAgent();
			if (agent != null)
			{
				if (agent.EqualType(ObjectType.XAgent))
				{
					return agent;
				}
				var par = Object.Parent;
				if (par != null && agent.EqualType(ObjectType.Agent))
				{
					return par.GetController();
				}
			}
			return null;
		}

		/// <summary>
		/// Returns children of the nearest Server ancestor that pass IsChannelForKP, or an empty
		/// sequence when there is no such ancestor.
		/// </summary>
		public static IEnumerable<IObject> GetChannelsControllersList(IObject node)
		{
			return GetObjectsList(node, ObjectType.Server, FunctController.IsChannelForKP);
		}

		/// <summary>
		/// Tries the root, then the root's server, then a root child found by definition ID, and
		/// the first non-null result wins. GetExternalDevices accepts null, so each fallback step
		/// can receive null.
		/// </summary>
		public static IObject GetExternalDevicesForServer(IObject Object)
		{
			var server = Object.GetRoot();
			IObject externalDevices = GetExternalDevices(server);
			if (externalDevices == null)
				externalDevices = GetExternalDevices(server.GetServer());
			if (externalDevices == null)
				externalDevices = GetExternalDevices(server.FindChildByDefinition(502000));
			return externalDevices;
		}

		public static IObject GetExternalDevices(IObject Object)
		{
			if (Object == null)
				return null;
			return Object.FindChildByTag(TagID.ExternalDevices);
		}

		/// <summary>
		/// True when any one of the three meter repository tags is present.
		/// </summary>
		public static bool IsAllowedRepoMeters(this IObjectDefinition defDevice)
		{
			return defDevice.CheckTag(TagID.RepoElectricMeter) || defDevice.CheckTag(TagID.RepoGasMeter) || defDevice.CheckTag(TagID.RepoHeatMeter);
		}

		public static bool IsAgentMeter(this IObjectDefinition defDevice)
		{
			// Requires type Agent exactly, so an XAgent definition returns false even with a meter
			// tag.
			return defDevice.Type == ObjectType.Agent && defDevice.IsAllowedRepoMeters();
		}

		public static bool IsAgentMeter(this IObject device)
		{
			return device.Definition.IsAgentMeter();
		}

		#region BaseObjects
		internal static bool EqualType(this IObject Object, ObjectType type)
		{
			return (Object.Definition.Type == type);
		}

		internal static bool EqualSubType(this IObjectDefinition def, ObjectSubtype subtype)
		{
			return (def.SubType.ID == subtype);
		}
		#endregion

		#region iterations
		/// <summary>
		/// Lazy: the ancestor lookup and condition run only during enumeration, and condition is
		/// re-evaluated on every pass.
		/// </summary>
		internal static IEnumerable<IObject> GetObjectsList(IObject node, ObjectType parentType, Predicate<IObject> condition)
		{
			var Obj = node.GetFirstParentByType(parentType);
			if (Obj != null)
			{
				foreach (IObject child in Obj.Children.Where(child => condition(child)))
				{
					yield return child;
				}
			}
		}
		#endregion
	}
}
