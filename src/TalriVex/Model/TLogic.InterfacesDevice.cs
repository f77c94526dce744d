using System.Collections.Generic;
using System.Linq;
using OPCBase;

namespace TalriVex.Model
{
	class InterfacesDevice
	{
		/// <summary>
		/// Group codes are multiples of 100, except Service at 50; the port number within a group
		/// is value % 100.
		/// </summary>
		public enum EGroups
		{
			Service	                = 50,	// Тип порта УСО - Сервисный порт. Только для bgX-USBA+
			CAN		                = 100,	// Тип порта УСО - Интерфейс (в случае bg2, канал) CAN
			RS232	                = 200,	// Тип порта УСО - Интерфейс (в случае bg2, канал) RS-232
			Optoport                = 300,	// Тип порта УСО - Интерфейс (в случае bg2, канал) Оптопорт
			RS485	                = 400,	// Тип порта УСО - Интерфейс (в случае bg2, канал) RS-485
			Ethernet				= 500,	// Тип порта УСО - Интерфейс (в случае bg2, канал) Ethernet
		}

		#region Private
		private readonly IEnumDefinition _enumPorts;
		#endregion

		#region Constructor
		public InterfacesDevice(IEnumDefinition enumPorts)
		{
			_enumPorts = enumPorts;
		}
		#endregion

		#region
		public IEnumDefinition FilteredPorts(InterfacesDevice.EGroups[] skipGroupPorts)
		{
			return FilteredPorts(skipGroupPorts.Cast<int>().ToArray(), false);
		}
		
		public IEnumDefinition FilteredPorts(int[] skipGroupPorts, bool isAllowed)
		{
			var filteredValues = new List<IEnumValue>();
			// Each given code is rounded down to its hundred, so 412 means RS485 (400). Service
			// (50) becomes 0 and matches no group.
			var skipEnumGroupPorts = skipGroupPorts.Select(g => (EGroups) (g - (g % 100))).ToArray();

			foreach (var enumPort in _enumPorts.Values)
			{
				var typeGroup = TypePortProperty(enumPort.OPCValue);
				// With isAllowed false, ports in the listed groups are dropped; with true, only
				// those ports are kept.
				if (isAllowed == skipEnumGroupPorts.Contains(typeGroup))
					filteredValues.Add(enumPort);
			}
			return RightLogic.VirtualProperties.CreateEnum(filteredValues);
		}

		private int PortProperty(int value, out EGroups typePort)
		{
			// For example, 412 gives port 12 and group 400.
			var a = value % 100;
			typePort = (EGroups)(value - a);
			return a;
		}

		private EGroups TypePortProperty(int value)
		{
			EGroups typePort = 0;
			PortProperty(value, out typePort);
			return typePort;
		}
		#endregion
	}
}
