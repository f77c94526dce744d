/*
 * Translates between relay modes and the three flags that describe them (automatic reconnect,
 * manual disconnect, reconnect command) through one static table. It also picks the reconnect
 * command each mode requires. Info and GetRelayMode are inverse lookups over the same table, so
 * the order of its entries fixes the numeric mode values.
 */
namespace VELRENIA.Model.RelayConfig
{
	using VELRENIA.Model.DLMS;

	using RelayMode = VELRENIA.Model.DLMS.RelayMode;
	public static class RelayExtentions
	{
		public static RelayModeInfo Info(this RelayMode mode)
		{
			if (mode == RelayMode.TurnedOff)
				return new RelayModeInfo
				{
					AutoReconnect    = false,
					ManualDisconnect = false,
					ReconnectCommand = ReconnectMode.Reconnect
				};
			// Table position is the enum value minus one, so mode 1 reads the first entry, and any
			// value other than TurnedOff below 1 or above 6 throws IndexOutOfRangeException.
			return RelayModes[(int)mode - 1];
		}

		/// <summary>
		/// Returns the first matching entry as its position plus one. TurnedOff's own flags (false,
		/// false, Reconnect) match the fourth entry first and give the value 4, so TurnedOff comes
		/// back only for combinations absent from the table.
		/// </summary>
		public static RelayMode GetRelayMode(bool autoReconnect, bool manualDisconnect, ReconnectMode reconnectMode)
		{
			var i = 1;
			foreach (var relayModeInfo in RelayModes)
			{
				if (relayModeInfo.AutoReconnect == autoReconnect && relayModeInfo.ManualDisconnect == manualDisconnect &&
					relayModeInfo.ReconnectCommand == reconnectMode)
					return (RelayMode)i;

				i++;
			}

			return RelayMode.TurnedOff;
		}

		public static ReconnectMode RequiredReconnectMode(this RelayMode mode)
		{
			return (mode == RelayMode.Mode2 || mode == RelayMode.TurnedOff ? ReconnectMode.Reconnect : ReconnectMode.ReadyForReconnect);
		}

		public const RelayMode RRERelayControlMode = RelayMode.Mode2;
		public const RelayMode PPRelayControlMode  = RelayMode.Mode5;

		private static readonly RelayModeInfo[] RelayModes =
		{
			new RelayModeInfo
			{
				AutoReconnect    = false,
				ManualDisconnect = true,
				ReconnectCommand = ReconnectMode.ReadyForReconnect
			},
			new RelayModeInfo
			{
				AutoReconnect    = false,
				ManualDisconnect = true,
				ReconnectCommand = ReconnectMode.Reconnect
			},
			new RelayModeInfo
			{
				AutoReconnect    = false,
				ManualDisconnect = false,
				ReconnectCommand = ReconnectMode.ReadyForReconnect
			},
			new RelayModeInfo
			{
				AutoReconnect    = false,
				ManualDisconnect = false,
				ReconnectCommand = ReconnectMode.Reconnect
			},
			new RelayModeInfo
			{
				AutoReconnect    = true,
				ManualDisconnect = true,
				ReconnectCommand = ReconnectMode.ReadyForReconnect
			},
			new RelayModeInfo
			{
				AutoReconnect    = true,
				ManualDisconnect = false,
				ReconnectCommand = ReconnectMode.ReadyForReconnect
			}
		};
	}
}
