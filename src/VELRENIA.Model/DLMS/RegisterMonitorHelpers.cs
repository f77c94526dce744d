/*
 * Picks a register monitor object under a root for a given value definition.
 * FindRegisterMonitorObject tries four searches in order: a monitor already set for this value
 * with the action sets the delegate produces, then one for this value with no defined actions,
 * then one whose monitored value is empty or unreadable, and last any monitor with no defined or
 * readable actions. Each search walks the children by ascending MonitorNumber, returns the first
 * hit, and returns null when the root is missing or has no children.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Grid;
using VELRENIA.Utils;

namespace VELRENIA.Model.DLMS
{
	public class RegisterMonitorHelpers
	{
		/// <summary>
		/// Supplies, in order, the action sets that a monitor for the given value is expected to
		/// carry.
		/// </summary>
		public delegate IEnumerable<ActionSet> ActionsGetter(ValueDefinition monitoredValue);

		private readonly ActionsGetter _actionsGetter;
		private readonly IObjectBase _monitorsRoot;

		public RegisterMonitorHelpers(IObjectBase monitorsRoot, ActionsGetter actionsGetter)
		{
			_monitorsRoot = monitorsRoot;
			_actionsGetter = actionsGetter;
		}

		private IObjectBase FindConfiguredRegisterMonitorObject(ValueDefinition valueDefinition)
		{
			if (_monitorsRoot == null)
				return null;

			if (!_monitorsRoot.Children().Any())
				return null;

			// One scratch RegisterMonitor decodes each child in turn.
			var monitor = new RegisterMonitor();

			foreach (var child in _monitorsRoot.Children().OrderBy(c => (int)c[PropertyType.MonitorNumber].Value))
			{
				// A decoding error here skips the child, while the unused and disabled searches
				// below treat the same error as a free monitor.
				try
				{
					monitor.MonitoredValue.Deserialize(child.Get(PropertyType.MonitoredValueProperty, Utils.EmptyArray), 0);

					if (!monitor.MonitoredValue.Equals(valueDefinition))
						continue;

					monitor.Actions.Deserialize(child.Get(PropertyType.ActionsProperty, Utils.EmptyArray), 0);
					
					if (!monitor.HaveActions)
						continue;

					var actions = _actionsGetter(valueDefinition).ToList();

					// A child matches only if its action sets equal the expected ones in count and
					// position, so the same sets in another order don't count.
					if (monitor.Actions.Items.Count() != actions.Count())
						continue;

					var match = true;

					for (int i = 0; i < actions.Count; i++)
					{
						if (!actions[i].Equals(monitor.Actions.Items[i]))
						{
							match = false;
							break;
						}
					}

					if (!match)
						continue;

					return child;
				}
				catch (Exception)
				{
				}
			}

			return null;
		}

		private IObjectBase FindUnusedRegisterMonitorObject(IEnumerable<IObjectBase> blackList)
		{
			if (_monitorsRoot == null)
				return null;

			if (!_monitorsRoot.Children().Any())
				return null;

			var monitor = new RegisterMonitor();

			// Blacklisted children are left out here and in the other later searches.
			// FindConfiguredRegisterMonitorObject takes no blacklist, so it can return a
			// blacklisted monitor that matches.
			foreach (var child in _monitorsRoot.Children().Where(m => !blackList.Contains(m)).OrderBy(c => (int)c[PropertyType.MonitorNumber].Value))
			{
				try
				{
					monitor.MonitoredValue.Deserialize(child.Get(PropertyType.MonitoredValueProperty, Utils.EmptyArray), 0);

					if (monitor.MonitoredValue.Undefined)
						return child;
				}
				catch (Exception)
				{
					// An unreadable monitored value counts as a free slot, the same as an
					// undefined one.
					return child;
				}
			}

			return null;
		}

		private IObjectBase FindFirstDisabledRegisterMonitorObject(IEnumerable<IObjectBase> blackList)
		{
			if (_monitorsRoot == null)
				return null;

			if (!_monitorsRoot.Children().Any())
				return null;

			var monitor = new RegisterMonitor();

			foreach (var child in _monitorsRoot.Children().Where(m => !blackList.Contains(m)).OrderBy(c => (int)c[PropertyType.MonitorNumber].Value))
			{
				try
				{
					monitor.Actions.Deserialize(child.Get(PropertyType.ActionsProperty, Utils.EmptyArray), 0);
					if (!monitor.HaveActions)
						return child;
				}
				catch (Exception)
				{
					return child;
				}
			}

			return null;
		}

		public IObjectBase FindConfiguredDisabledRegisterMonitorObject(ValueDefinition valueDefinition, IEnumerable<IObjectBase> blackList)
		{
			if (_monitorsRoot == null)
				return null;

			if (!_monitorsRoot.Children().Any())
				return null;

			var monitor = new RegisterMonitor();

			foreach (var child in _monitorsRoot.Children().Where(m => !blackList.Contains(m)).OrderBy(c => (int)c[PropertyType.MonitorNumber].Value))
			{
				try
				{
					monitor.MonitoredValue.Deserialize(child.Get(PropertyType.MonitoredValueProperty, Utils.EmptyArray), 0);

					if (!monitor.MonitoredValue.Equals(valueDefinition))
						continue;

					monitor.Actions.Deserialize(child.Get(PropertyType.ActionsProperty, Utils.EmptyArray), 0);
					if (!monitor.HaveActions)
						return child;
				}
				catch (Exception)
				{
				}
			}

			return null;
		}

		public IObjectBase FindRegisterMonitorObject(ValueDefinition valueDefinition, IEnumerable<IObjectBase> blackList)
		{
			IObjectBase result;

			// Earlier searches win. The last search can return a monitor still assigned to another
			// value, as long as it has no defined actions.
			result = FindConfiguredRegisterMonitorObject(valueDefinition);
			if (result != null)
				return result;

			result = FindConfiguredDisabledRegisterMonitorObject(valueDefinition, blackList);
			if (result != null)
				return result;

			result = FindUnusedRegisterMonitorObject(blackList);
			if (result != null)
				return result;

			return FindFirstDisabledRegisterMonitorObject(blackList);
		}
	}
}
