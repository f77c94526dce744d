/*
 * Models a register monitor as a monitored value, a threshold array and an action-set array,
 * decoded from three properties of a monitor object. RegisterMonitorEx keeps those properties,
 * lets callers edit thresholds and action sets by index, and writes all three back through
 * SaveToProperties.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Grid;
using VELRENIA.Utils;

namespace VELRENIA.Model.DLMS
{
	public class RegisterMonitor
	{
		public DLMSArray<object> Thresholds { get; private set; }
		public ValueDefinition MonitoredValue { get; set; }
		public DLMSArray<ActionSet> Actions { get; private set; }

		/// <summary>
		/// The monitor is enabled only when its monitored value is defined and at least one action
		/// set has a defined direction.
		/// </summary>
		public bool Enabled
		{
			get { return !MonitoredValue.Undefined && HaveActions; }
		}

		public bool HaveActions
		{
			get { return Actions.Items.Any(a => !a.Undefined); }
		}

		public RegisterMonitor()
		{
			Thresholds = new DLMSArray<object>();
			Actions = new DLMSArray<ActionSet>();
			MonitoredValue = new ValueDefinition();
		}

		public RegisterMonitor(IObjectBase monitorObject)
			: this(
				monitorObject[PropertyType.MonitoredValueProperty],
				monitorObject[PropertyType.TresholdsProperty],
				monitorObject[PropertyType.ActionsProperty]) {}

		/// <summary>
		/// Each property is decoded in its own try block, so one unreadable property leaves only
		/// that part at its empty default while the other two still load.
		/// </summary>
		protected RegisterMonitor(IPropertyBase monitoredValueProperty, IPropertyBase thresholdsProperty, IPropertyBase actionsProperty)
			: this()
		{
			try
			{
				MonitoredValue.Deserialize(monitoredValueProperty.Get(Utils.EmptyArray), 0);
			}
			catch (Exception) {}

			try
			{
				Thresholds.Deserialize(thresholdsProperty.Get(Utils.EmptyArray), 0);
			}
			catch (Exception) { }

			try
			{
				Actions.Deserialize(actionsProperty.Get(Utils.EmptyArray), 0);
			}
			catch (Exception) { }
		}
	}

	public class RegisterMonitorEx : RegisterMonitor
	{
		private readonly IPropertyBase _monitoredValueProperty;
		private readonly IPropertyBase _thresholdsProperty;
		private readonly IPropertyBase _actionsProperty;

		public IEnumerable<IPropertyBase> Properties()
		{
			return new[] {_monitoredValueProperty, _thresholdsProperty, _actionsProperty};
		}

		public RegisterMonitorEx(IPropertyBase monitoredValueProperty, IPropertyBase thresholdsProperty, IPropertyBase actionsProperty)
			: base(monitoredValueProperty, thresholdsProperty, actionsProperty)
		{
			_monitoredValueProperty = monitoredValueProperty;
			_thresholdsProperty = thresholdsProperty;
			_actionsProperty = actionsProperty;
		}

		public ActionSet GetActionSet(int index)
		{
			return Actions.Items[index];
		}

		public void SetActionSet(ActionSet actionSet, int index)
		{
			Actions.Items[index] = actionSet;
		}

		public void ResetActions()
		{
			for (int i = 0; i < Actions.Items.Count(); i++)
				Actions.Items[i] = new ActionSet();
		}

		/// <summary>
		/// Thresholds are stored as raw numbers scaled by increment: a stored 2300 with increment
		/// 0.1 gives 230.
		/// </summary>
		public double GetThreshold(int index, double increment)
		{
			return Convert.ToDouble(Thresholds.Items[index])*increment;
		}

		public void SetThreshold(int index, double value, double increment)
		{
			// Divides by increment and rounds half up by adding 0.5 before truncating: 230.04 with
			// increment 0.1 gives 2300.4, plus 0.5 is 2300.9, truncated to 2300. The result takes
			// the type of the element it replaces, so the encoded type stays the same.
			Thresholds.Items[index] = Convert.ChangeType(Math.Truncate(value/increment + 0.5), Thresholds.Items[index].GetType());
		}

		public void SaveToProperties()
		{
			_monitoredValueProperty.Value = MonitoredValue.SerializeWithType();
			_thresholdsProperty.Value = Thresholds.SerializeWithType();
			_actionsProperty.Value = Actions.SerializeWithType();
		}
	}
}
