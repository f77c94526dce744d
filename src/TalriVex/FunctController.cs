/*
 * Static helpers that classify definitions as controller channels by type, subtype and tags, find
 * a controller's related children, and derive channel display names and per-controller document
 * folder paths. Overloads taking an IObject forward its Definition.
 */
using System;
using Grid;

namespace TalriVex
{
	public static class FunctController
	{
		/// <summary>
		/// True for either the main or the reserve server channel; both require type
		/// PowerChannelNetwork and differ only in subtype.
		/// </summary>
		public static bool IsChannelToServer(IObjectDefinition definition)
		{
			return (IsMainChannelToServer(definition) || IsReserveChannelToServer(definition));
		}

		public static bool IsChannelToServer(IObject Object)
		{
			return FunctController.IsChannelToServer(Object.Definition);
		}

		public static bool IsChannelForKP(IObject Object)
		{
			return FunctController.IsChannelForKP(Object.Definition);
		}

		/// <summary>
		/// Any Channel-typed definition qualifies unless it carries the TagID.НетПоискаPnP tag.
		/// </summary>
		public static bool IsChannelForKP(IObjectDefinition definition)
		{
			return (definition.Type == ObjectType.Channel
				&& !definition.CheckTag(TagID.НетПоискаPnP));
		}

		public static bool IsMainChannelToServer(IObject Object)
		{
			return FunctController.IsMainChannelToServer(Object.Definition);
		}

		public static bool IsMainChannelToServer(IObjectDefinition definition)
		{
			return (
				definition.Type == ObjectType.PowerChannelNetwork 
				&& (Functions.EqualSubType(definition, ObjectSubtype.MasterChannelToServer))
				);
		}

		public static bool IsReserveChannelToServer(IObject Object)
		{
			return FunctController.IsReserveChannelToServer(Object.Definition);
		}

		public static bool IsReserveChannelToServer(IObjectDefinition definition)
		{
			return (definition.Type == ObjectType.PowerChannelNetwork
				&& Functions.EqualSubType(definition, ObjectSubtype.ResChannelToServer));
		}

		public static bool IsChannelConfigProtocol(IObjectDefinition definition)
		{
			return (
				definition.Type == ObjectType.Conf
				&& (definition.CheckTag(TagID.КПConfigParams))
				);
		}

		public static bool IsExternalDevices(IObject parent)
		{
			return parent.CheckTag(TagID.ПоставщикВнешнихУстройств);
		}

		public static IObject ChannelMainKP(IObject kp)
		{
			return kp.FindChild(FunctController.IsMainChannelToServer);
		}

		public static IObject ChannelReserveKP(IObject kp)
		{
			return null;
		}

		public static IObject GetEquipmentSet(this IObject controller)
		{
			return controller.FindChildByTag(TagID.СсылкаНаСостав);
		}

		/// <summary>
		/// Вычислить имя канала и удаленного объекта
		/// </summary>
		/// <param name="kp">родитель канала</param>
		/// <param name="channel">канал, которому выстраивается имя</param>
		public static void PrintNameChannelServer(string name, IObject kp, IObject channel)
		{
			// Leaves channel untouched when kp has no logical channel. Example: name "KP", logical
			// channel "Line" numbered 3 gives "KP\Line №03", written to both PrintName and
			// NameChannel.
			IObject logChannel = kp.GetLogicalChannel();
			if (logChannel == null)
				return;
			string devName = name + @"\" + logChannel.Name + (" №" + String.Format("{0:D2}", logChannel.GetNumber(1)));
			channel.SetPropertyValue(PropertyType.PrintName, devName);
			channel.SetPropertyValue(PropertyType.NameChannel, devName);
		}

		/// <summary>
		/// Builds a backslash-terminated path: base folder (the docs folder when baseDir is empty),
		/// then "Сервер\", then either the logical channel and controller OPC names, or for direct
		/// connections a MAC, GUID or OPC-name folder chosen in that order.
		/// </summary>
		public static string GetNameDirKP(IObject controller, string baseDir = "")
		{
			string rez = baseDir;
			// A given baseDir gets a trailing backslash only if it ends with neither separator.
			if (rez.Length <= 0)
				rez = EnvironmentHelper.EnvTALSATORDir.GetTALSATORDocsFolder();
			else if(rez[rez.Length - 1] != '\\' && rez[rez.Length - 1] != '/')
				rez = rez + @"\";
			if (controller == null)
				return rez + "UndefController\\";
			rez = rez + "Сервер\\";
			IObject channel = controller.GetLogicalChannel();
			if (channel == null)
			{
				rez = rez + "Непосредственное подключение\\";
				string mac = controller.GetMAC();
				// GetMAC and GetGUID return "-" when the property is absent, so these length
				// checks also send missing values to the next fallback.
				if (mac.Length >= 12)
					rez = rez + "MAC-" + mac + "\\";
				else
				{
                    string guid = controller.GetGUID();
                    if (guid.Length > 10)
                        rez = rez + guid + @"\"; 
                    else
                        rez = rez + GetOPCNameNode(controller) + @"\"; 
				}
			}
			else
			{
				rez = rez + GetOPCNameNode(channel) + @"\";
				rez = rez + GetOPCNameNode(controller) + @"\";
			}
			return rez;
		}

		/// <summary>
		/// Appends the number after an underscore, zero-padded to the subtype's minimum width, only
		/// for positive numbers with a non-zero width. Example: PrintName "KP", width 3, number 7
		/// gives "KP_007".
		/// </summary>
		private static string GetOPCNameNode(IObject obj)
		{
			IObjectDefinition def = obj.Definition;
			int number = obj.GetNumber(1);
			string rez;
			if (number > 0 && def.SubType.OPCMinNumberWidth != 0)
			{
				rez = def.PrintName + "_";
				string format = "{0:D" + def.SubType.OPCMinNumberWidth + "}";
				rez += String.Format(format, number);
			}
			else
				rez = def.PrintName;
			return rez;
		}
	}
}
