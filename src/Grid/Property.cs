/*
 * Holds one property's value, timestamp and quality for both object-model generations. Most
 * writes, whether through Value, Timestamp, Quality or the Set overloads, end in SetValue, which
 * stores all three under the injected lock and then raises events outside it. Changed fires when
 * any part differs; ValueChanged and PropertyChanged("Value") fire only when the value differs.
 * Get, EncodedValue and SetFromEncodedValue convert the value to a typed form or to protocol text,
 * using the invariant culture.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using Thread.Utils;

namespace Grid
{
    /// <summary>
    /// A property of an address-space object: a value with its timestamp and quality. It serves
    /// both object-model generations (IPropertyBase and IProperty); 009's ModelProperty and
    /// AggregatedProperty derive from it.
    /// </summary>
    public class Property : IPropertyBase, IProperty, INotifyPropertyChanged
    {
        private readonly ISynchronizable _sync;
        private object _value;
        private DateTime _timestamp;
        private Quality _quality = Quality.Initial;
        private IObjectBase _owner;
        private OPCBase.IEnumDefinition _valueEnum;

        public Property(ISynchronizable sync, int id, int handle, IPropertyDefinition definition, Source source)
        {
            // Without a given lock a SlimSync is made, so SetValue can always bracket its writes
            // with BeginWrite and EndWrite.
            _sync = sync ?? new SlimSync();
            Id = id;
            Handle = handle;
            Definition = definition;
            Source = source;
            // A new property starts with the definition's default value, the Initial quality and
            // the current time.
            _value = definition.DefaultValue;
            _timestamp = DateTime.Now;
        }

        public int Id { get; }
        public int Handle { get; }
        public IPropertyDefinition Definition { get; }
        public Source Source { get; }
        public OPCBase.IProperty OpcProperty { get; set; }

        /// <summary>Set by a user's write through Value, cleared by whoever applies it.</summary>
        public bool Dirty { get; protected set; }

        public event EventHandler<PropertyBaseChangedEventArg> Changed;
        public event EventHandler<PropertyValueChangedArg> ValueChanged;
        public event PropertyChangedEventHandler PropertyChanged;

        public virtual IObjectBase Owner
        {
            get { return _owner; }
        }

        IObject IProperty.Owner
        {
            get { return Owner as IObject; }
        }

        internal void SetOwner(IObjectBase owner)
        {
            _owner = owner;
        }

        /// <summary>
        /// A write here is a user's edit: it marks the property dirty and keeps the quality.
        /// </summary>
        public virtual object Value
        {
            get { return _value; }
            set
            {
                // Keeps the current quality but stamps the write with the current time.
                SetValue(this, value, DateTime.Now, _quality);
                // Dirty is set only after SetValue has raised its events, so handlers still see
                // the previous Dirty state.
                Dirty = true;
            }
        }

        public virtual DateTime Timestamp
        {
            get { return _timestamp; }
            // Keeps the value and quality; Changed fires when only the time differs.
            set { SetValue(this, _value, value, _quality); }
        }

        public Quality Quality
        {
            get { return _quality; }
            set { SetValue(this, _value, _timestamp, value); }
        }

        public OPCBase.IEnumDefinition ValueEnum
        {
            // With no enumeration set, or after setting null, the definition's enumeration is
            // used.
            get { return _valueEnum ?? Definition.ValueEnum; }
            set { _valueEnum = value; }
        }

        public string ValueDescription
        {
            get
            {
                var text = Convert.ToString(Value, CultureInfo.InvariantCulture);
                // The value's invariant text is matched against the members' Value strings; for
                // example, a value of 3 whose enumeration has a member with Value "3" yields that
                // member's Text.
                var member = ValueEnum?.Values.FirstOrDefault(v => v.Value == text);
                return member != null ? member.Text : text;
            }
        }

        public void Set(object value)
        {
            // Unlike the other overloads, this goes through the Value setter and so marks the
            // property dirty.
            Value = value;
        }

        public void Set(object value, DateTime timestamp, Quality quality)
        {
            SetValue(this, value, timestamp, quality);
        }

        public void Set(object sender, object value, DateTime timestamp, Quality quality)
        {
            SetValue(sender, value, timestamp, quality);
        }

        /// <summary>Sets the value and raises no event (a value made at creation).</summary>
        public void SetOnlyValue(object value)
        {
            // Bypasses the lock and SetValue: no event fires, and timestamp, quality and Dirty
            // stay as they are.
            _value = value;
        }

        /// <summary>
        /// Stores the three parts under the lock, then raises Changed when any of them changed, and
        /// ValueChanged when the value did.
        /// </summary>
        protected void SetValue(object sender, object value, DateTime timestamp, Quality quality)
        {
            bool valueChanged, changed;
            _sync.BeginWrite();
            try
            {
                // The old value is compared with the new one before it is overwritten.
                valueChanged = !_value.ValueEquals(value);
                changed = valueChanged || _timestamp != timestamp || _quality != quality;
                _value = value;
                _timestamp = timestamp;
                _quality = quality;
            }
            finally
            {
                _sync.EndWrite();
            }
            // Events are raised only after EndWrite, so handlers run without the write lock held.
            if (!changed)
                return;
            // The caller's sender is passed on, so Set(sender, …) lets a writer name itself to
            // handlers.
            new PropertyBaseChangedEventArg(this, value, valueChanged).Raise(sender, ref Changed);
            if (!valueChanged)
                return;
            new PropertyValueChangedArg(this, value).Raise(sender, ref ValueChanged);
            ChangeNotify("Value");
        }

        protected void ChangeNotify(string propertyName)
        {
            new PropertyChangedEventArgs(propertyName).Raise(this, ref PropertyChanged);
        }

        public T Get<T>(T defaultValue)
        {
            object value = Value;
            // For example, a stored int 5 read as double is converted to 5.0, while "abc" read as
            // int throws FormatException and returns defaultValue.
            if (value is T)
                return (T)value;
            if (value == null || !(value is IConvertible))
                return defaultValue;
            try
            {
                return (T)Convert.ChangeType(value, typeof(T), CultureInfo.InvariantCulture);
            }
            catch (Exception e) when (e is InvalidCastException || e is FormatException || e is OverflowException)
            {
                return defaultValue;
            }
        }

        public object GetValueAsObject()
        {
            return Value;
        }

        public bool ValueEquals(IPropertyBase other)
        {
            return other != null && Value.ValueEquals(other.Value);
        }

        public bool IsGood()
        {
            return Quality == Quality.Good;
        }

        /// <summary>Any quality of the good family (historical, calculated, …).</summary>
        public bool IsAlmostGood()
        {
            return (Quality & Quality.Mask) == Quality.Good;
        }

        /// <summary>The value as protocol text: octets in hex, the rest in the invariant culture.</summary>
        public string EncodedValue()
        {
            object value = Value;
            var bytes = value as byte[];
            // For example, the bytes 0x0A and 0xFF encode as "0AFF".
            if (bytes != null)
                return string.Concat(bytes.Select(b => b.ToString("X2")));
            return Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Reads text made by EncodedValue into the type of the definition (or of the value held).
        /// </summary>
        public void SetFromEncodedValue(string value, DateTime timestamp, Quality quality)
        {
            // The target type is the definition's TypeOfValue, else the runtime type of the value
            // held, else string.
            Type type = Definition.TypeOfValue ?? Value?.GetType() ?? typeof(string);
            object decoded;
            // Two hex characters make each byte, so "0AFF" decodes to 10 and 255; an odd final
            // character is dropped because Length / 2 rounds down.
            if (type == typeof(byte[]))
                decoded = Enumerable.Range(0, value.Length / 2).Select(i => Convert.ToByte(value.Substring(i * 2, 2), 16)).ToArray();
            else if (type == typeof(bool) && (value == "1" || value == "0"))
                decoded = value == "1";
            else
                decoded = Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
            // Goes through SetValue rather than the Value setter, so a decoded write does not mark
            // the property dirty.
            SetValue(this, decoded, timestamp, quality);
        }

        public string ProtocolSpecification(string protocol)
        {
            return Definition.ProtocolSpecification(protocol);
        }

        public bool CheckTag(TagID tag)
        {
            return Definition.CheckTag(tag);
        }

        public override string ToString()
        {
            return Definition.Name + " = " + Value;
        }
    }
}
