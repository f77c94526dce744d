/*
 * Keeps a RegisterMonitor in step with three properties of a device object: monitored value,
 * thresholds and actions. Init checks the property kinds, loads their byte values into the monitor
 * and subscribes to their changes, and each reload ends in PrepareMonitor. PrepareMonitor pads
 * both lists to one entry per configured action. Callers read or set thresholds in scaled units
 * and toggle Enabled, and only Apply writes the monitor's state back to the properties. The
 * configured fields must be set before Init, because PrepareMonitor reads them.
 */
using System;
using System.Linq;
using Grid;
using GuruxDLMS2;

namespace VELRENIA.Model.DLMS
{
    public class RegisterMonitorWrapper
    {
        private readonly RegisterMonitor _monitor = new RegisterMonitor();

        private readonly ValueDefinition _monitoredValue;
        private readonly DLMS_DATA_TYPE _thresholdsDataType;
        private readonly int _scale;
        private readonly System.Collections.Generic.IEnumerable<ActionSet> _actions;
        private readonly int _thresholdsCount;
        private IProperty _monitoredValueProperty;
        private IProperty _thresholdsProperty;
        private IProperty _actionsProperty;

        /// <summary>
        /// Only integer types pass, the same eight that Utils.GetType maps, so PrepareMonitor never
        /// hands Convert.ChangeType a null type.
        /// </summary>
        private bool CheckThresholdDataType(DLMS_DATA_TYPE dataType)
        {
            switch (dataType)
            {
                case DLMS_DATA_TYPE.INT32:
                case DLMS_DATA_TYPE.UINT32:
                case DLMS_DATA_TYPE.INT8:
                case DLMS_DATA_TYPE.INT16:
                case DLMS_DATA_TYPE.UINT8:
                case DLMS_DATA_TYPE.UINT16:
                case DLMS_DATA_TYPE.INT64:
                case DLMS_DATA_TYPE.UINT64:
                    return true;
                default:
                    return false;
            }
        }

        private void Init(IProperty monitoredValue, IProperty thresholds, IProperty actions)
        {
            if (monitoredValue.Type() != PropertyType.MonitoredValue ||
                thresholds.Type() != PropertyType.Thresholds ||
                actions.Type() != PropertyType.Actions)
            {
                throw new ArgumentException("Суть одного или нескольких свойств не соответствует требованиям");
            }
            _actionsProperty = actions;
            _monitoredValueProperty = monitoredValue;
            _thresholdsProperty = thresholds;
            // Any deserialization error is swallowed, and a throw skips the reads after it in this
            // block. PrepareMonitor then resizes whichever lists came out the wrong length.
            try
            {
                _monitor.Actions.Deserialize(actions.Value as byte[], 0);
                _monitor.MonitoredValue.Deserialize(monitoredValue.Value as byte[], 0);
                _monitor.Thresholds.Deserialize(thresholds.Value as byte[], 0);
            }
            catch (Exception)
            {
            }
            PrepareMonitor();
            // Each property reports later changes to PropertyValueChanged through a
            // WeakEventHandler wrapper.
            actions.ValueChanged += new Thread.Utils.WeakEventHandler<PropertyValueChangedArg>(PropertyValueChanged).Handler;
            monitoredValue.ValueChanged += new Thread.Utils.WeakEventHandler<PropertyValueChangedArg>(PropertyValueChanged).Handler;
            thresholds.ValueChanged += new Thread.Utils.WeakEventHandler<PropertyValueChangedArg>(PropertyValueChanged).Handler;
        }

        private void PrepareMonitor()
        {
            if (_monitor == null)
            {
                return;
            }

            // Rebuilds only when the lists differ in length or hold fewer thresholds than
            // configured, and a list already at the configured count is kept. Example with 2
            // actions configured: 3 thresholds and 1 action set are both cleared and refilled to 2
            // zero thresholds and 2 empty sets, while 3 and 3 are left as they are.
            if (_monitor.Thresholds.Items.Count != _monitor.Actions.Items.Count || _monitor.Thresholds.Items.Count < _thresholdsCount)
            {
                if (_monitor.Thresholds.Items.Count != _thresholdsCount)
                {
                    _monitor.Thresholds.Items.Clear();
                }
                if (_monitor.Actions.Items.Count != _thresholdsCount)
                {
                    _monitor.Actions.Items.Clear();
                }
                var type = Utils.GetType(_thresholdsDataType);
                // The loop only counts. It runs once per configured action, adding a zero of the
                // configured integer type and an empty ActionSet until each list reaches that
                // count.
                foreach (var action in _actions)
                {
                    if (_monitor.Thresholds.Items.Count < _thresholdsCount)
                    {
                        _monitor.Thresholds.Items.Add(Convert.ChangeType(0, type));
                    }
                    if (_monitor.Actions.Items.Count < _thresholdsCount)
                    {
                        _monitor.Actions.Items.Add(new ActionSet());
                    }
                }
            }
        }

        /// <summary>
        /// Reloads only the monitor part that matches the changed property, swallows parse errors,
        /// then reshapes the lists. Other property types return before the reshape.
        /// </summary>
        private void PropertyValueChanged(object sender, PropertyValueChangedArg e)
        {
            if (_monitor == null) return;
            try
            {
                switch (e.Property.Type())
                {
                    case PropertyType.Actions:
                        _monitor.Actions.Deserialize(e.NewValue as byte[], 0);
                        break;
                    case PropertyType.Thresholds:
                        _monitor.Thresholds.Deserialize(e.NewValue as byte[], 0);
                        break;
                    case PropertyType.MonitoredValue:
                        _monitor.MonitoredValue.Deserialize(e.NewValue as byte[], 0);
                        break;
                    default:
                        return;
                }
            }
            catch (Exception)
            {
            }
            PrepareMonitor();
        }

        public bool Enabled
        {
            get { return _monitor.Enabled; }
            set 
            {
                // Reshaping first guarantees at least as many action slots as configured actions,
                // so the indexed copy below stays in range. Slots beyond that count keep their
                // contents when enabling.
                PrepareMonitor();
                _monitor.MonitoredValue.CopyFrom(_monitoredValue);
                // Enabling copies each configured action set into the slot of the same index, and
                // disabling clears every slot. Neither change reaches the device properties until
                // Apply runs.
                if (value)
                {
                    int actionSetId = 0;
                    foreach (var action in _actions)
                    {
                        _monitor.Actions.Items[actionSetId++].CopyFrom(action);
                    }
                }
                else
                {
                    foreach (var actionSet in _monitor.Actions.Items)
                    {
                        actionSet.Clear();
                    }
                }
            }
        }

        public RegisterMonitorWrapper(IObject monitorObject, ValueDefinition monitoredValue, DLMS_DATA_TYPE thresholdsDataType, int scale, System.Collections.Generic.IEnumerable<ActionSet> actions)
        {
            if (monitorObject == null)
                throw new ArgumentNullException("Не указан объект Register Monitor");
            if (thresholdsDataType == DLMS_DATA_TYPE.NONE)
                thresholdsDataType = DLMS_DATA_TYPE.UINT32;

            if (monitorObject.HaveProperties(PropertyType.Thresholds, PropertyType.MonitoredValue, PropertyType.Actions))
            {
                _monitoredValue = monitoredValue;
                _actions = actions;
                _thresholdsCount = actions.Count();
                _scale = scale;
                _thresholdsDataType = thresholdsDataType;

                if (!CheckThresholdDataType(_thresholdsDataType))
                    throw new ArgumentException("Неподдерживаемый тип значения порога");

                Init(monitorObject.PropertyByType(PropertyType.MonitoredValue),
                     monitorObject.PropertyByType(PropertyType.Thresholds),
                     monitorObject.PropertyByType(PropertyType.Actions));
            }
            else
            {
                throw new ArgumentException("Указанный объект не содержит требуемых свойств");
            }
        }

        /// <summary>
        /// Does the same setup as the other constructor but takes the three properties directly.
        /// Init still rejects them if their kinds do not match.
        /// </summary>
        public RegisterMonitorWrapper(IProperty monitoredValueProperty, IProperty thresholdsProperty, IProperty actionsProperty, ValueDefinition monitoredValue, DLMS_DATA_TYPE thresholdsDataType, int scale, System.Collections.Generic.IEnumerable<ActionSet> actions)
        {
            if (thresholdsDataType == DLMS_DATA_TYPE.NONE)
                thresholdsDataType = DLMS_DATA_TYPE.UINT32;
            _monitoredValue = monitoredValue;
            _actions = actions;
            _thresholdsCount = actions.Count();
            _scale = scale;
            _thresholdsDataType = thresholdsDataType;
            if (!CheckThresholdDataType(_thresholdsDataType))
                throw new ArgumentException("Неподдерживаемый тип значения порога");
            Init(monitoredValueProperty, thresholdsProperty, actionsProperty);

        }

        public void Apply()
        {
            // Writes the configured monitored-value definition rather than the monitor's copy,
            // followed by the monitor's thresholds and action sets, each with its type tag.
            _monitoredValueProperty.Value = _monitoredValue.SerializeWithType();
            _thresholdsProperty.Value = _monitor.Thresholds.SerializeWithType();
            _actionsProperty.Value = _monitor.Actions.SerializeWithType();
        }

        public double Increment
        {
            // Value of one raw threshold step, so scale -2 gives 0.01.
            get { return Math.Pow(10, _scale); }
        }

        public double Threshold(int index)
        {
            // Raw integer times 10^scale, so raw 235 with scale -1 gives 23.5.
            return Convert.ToDouble(_monitor.Thresholds.Items[index]) * Math.Pow(10, _scale);
        }

        public void SetThreshold(int index, double value)
        {
            // Divides by 10^scale, adds 0.5 and truncates, then converts to the slot's existing
            // integer type. For example, 23.46 at scale -1 gives 234.6 + 0.5 = 235.1, stored as
            // 235. A result outside that type's range, such as a negative number for an unsigned
            // type, makes Convert.ChangeType throw OverflowException.
            _monitor.Thresholds.Items[index] = Convert.ChangeType(Math.Truncate(value / Math.Pow(10, _scale) + 0.5), _monitor.Thresholds.Items[index].GetType());
        }
    }
}
