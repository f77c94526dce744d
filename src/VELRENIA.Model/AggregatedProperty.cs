/*
 * Merges several source properties into one value by majority vote: the value held by the most
 * sources wins, and quality is derived from the sources' qualities. Source changes trigger a
 * re-vote unless the aggregate has its own edit, and ApplyValue (automatically when ApplyAlways is
 * set) writes the aggregate back to differing sources. Edits and re-votes raise "Different" and
 * "AllSourcesAreEquals" notifications.
 */
#region using

using System;
using System.Collections.Generic;
using System.Linq;
using Grid;
using VELRENIA.Utils;
using Thread.Utils;

#endregion

namespace VELRENIA.Model
{
    public class AggregatedPropertyException : ModelException
    {
        public AggregatedPropertyException(string message) : base(message)
        {
        }
    }

    public class AggregatedProperty : Property
    {
        /// <summary>
        /// Guarded by lock(this). Each entry is subscribed to source_ValueChanged by the Sources
        /// setter, not by AddSource.
        /// </summary>
        private readonly List<IPropertyBase> _sources=new List<IPropertyBase>();

        public AggregatedProperty(IPropertyDefinition definition) : base(new SlimSync(), 0, 0, definition, Source.Local)
        {
            // A definition with no DLMS protocol specification is rejected before any handler is
            // attached.
            if (definition.ProtocolSpecifications.All(sp => sp.Protocol != "DLMS"))
                throw new AggregatedPropertyException(string.Format("Свойство '{0}' ({1}) не имеет DLMS-кода",
                    definition.Name, definition.ID));

            // Any change of this property's own value refreshes "Different".
            Changed += AggregatedProperty_ValueChanged;
        }

        private void AddSource(IPropertyBase source)
        {
            if (string.IsNullOrEmpty(source.DLMSSpecs()))
                throw new AggregatedPropertyException(string.Format("Свойство '{0}' ({1}) не может являться источником, т.к. не имеет DLMS-кода",
                    source.Definition.Name, source.Definition.ID));

            // The lock is reentrant, so this works when called from the Sources setter, which
            // already holds it.
            lock (this)
            {
                _sources.Add(source);
            }
        }

        private void ClearSources()
        {
            lock (this)
            {
                foreach (IPropertyBase source in _sources)
                {
                    // Detaching first stops cleared sources from triggering re-votes later.
                    source.Changed -= source_ValueChanged;
                }
                _sources.Clear();
            }
        }

        private void AggregatedProperty_ValueChanged(object sender, PropertyBaseChangedEventArg e)
        {
            ChangeNotify("Different");
        }

        private void source_ValueChanged(object sender, PropertyBaseChangedEventArg e)
        {
            ChangeNotify("Different");
            ChangeNotify("AllSourcesAreEquals");
            var isCalculatedProperty = this.DLMSMetaAttribute("Calculated", 0) != 0;

            if (Dirty && isCalculatedProperty == false) // Если свойство было изменено и не является калькулированным, то игнорировать изменения в источниках. Их в группу источников можно и не добавить (философски).
                return;

            // The re-vote replaces Value and quality and resets Dirty to false.
            SetModaValue(false);
        }

        public bool AllSourcesAreEquals
        {
            get
            {
                // An empty list and a single source both count as equal.
                if (_sources.Count < 2)
                    return true;

                var property = Sources.First();
                return Sources.All(p => p.ValueEquals(property));
            }
        }

        public bool Different
        {
            get
            {
                lock (this)
                {
                    if (this.DLMSMetaAttribute("Calculated", 0) != 0) // Калькулированное свойство удовлетворяет сразу при редактировании
                    {
                        return Dirty;
                    }

                    return Sources.Any(p => !p.Value.ValueEquals(Value));
                }
            }
        }

        public override DateTime Timestamp
        {
            get
            {
                // With no sources the timestamp is DateTime(0), zero ticks.
                if (Sources == null || !Sources.Any())
                    return new DateTime(0);
                return Sources.First().Timestamp;
            }
            set
            {
                // Writing fans out to every source; the aggregate keeps no timestamp of its own.
                foreach (IPropertyBase source in Sources)
                {
                    source.Timestamp = value;
                }
            }
        }

        public override IObjectBase Owner
        {
            get
            {
                if (Sources == null)
                    return null;
                if (!Sources.Any())
                    return null;
                return Sources.First().Owner;
            }
        }

        public IEnumerable<IPropertyBase> Sources
        {
            get { return _sources; }
            // If AddSource throws partway, the sources already added stay in the list and
            // subscribed.
            set
            {
                lock (this)
                {
                    ClearSources();
                    foreach (IPropertyBase source in value)
                    {
                        AddSource(source);
                        source.Changed += source_ValueChanged;
                    }
                }
                // ApplyAlways is turned off for the re-vote so the fresh majority value is not
                // written back to the sources through the Value setter, then restored.
                var savedApplyAlways = ApplyAlways;
                ApplyAlways = false;
                SetModaValue(false);
                ApplyAlways = savedApplyAlways;
                ChangeNotify("AllSourcesAreEquals");
            }
        }

        public bool ApplyAlways { get; set; }

        public void ApplyValue()
        {
            foreach (IPropertyBase source in Sources.Where(p => p.ValueEquals(this) == false))
            {
                // Unsubscribing around the write stops this source's change event from triggering
                // a re-vote of the value just pushed.
                source.Changed -= source_ValueChanged;
                source.Value = Value;
                source.Changed += source_ValueChanged;
            }
        }

        public void UndoChanges()
        {
            SetModaValue(false);
        }

        public void RevoteModaValue()
        {
            // Same vote as UndoChanges, but the result is marked Dirty, so later source changes
            // are ignored unless the property is calculated.
            SetModaValue(true);
        }

        private void SetModaValue(bool dirty)
        {
            Value = ModaValue();
            Dirty = dirty;
            Quality = QualityByModa();
        }

        /// <summary>
        /// Checks run in order and the first match wins. Example: with CID set and sources Good,
        /// NoReply, Caution, neither "all" test holds, and the loop passes Good and NoReply and
        /// returns Caution on the third. With no sources, All is true, so the result is Good, or
        /// Caution for an immutable measuring channel.
        /// </summary>
        private Quality QualityByModa()
        {
            if (this.DLMSSpecAttribute("CID", 0) == 0) //для неиспользуемых свойств с пустым значением должно быть нездоровое состояние
            {
                return Quality.Bad;
            }

            if (this.IsType(PropertyType.ImmutableMeasuringChannel) && _sources.All(p => !p.IsAlmostGood()))
            {
                return Quality.Caution;
            }

            if (_sources.All(p => p.IsGood()))
                return Quality.Good;

            if (_sources.All(p => p.Quality == Quality.NoReply))
                return Quality.NoReply;

            // Sources are scanned in list order, so whichever of Initial or Caution comes first
            // decides.
            foreach (IPropertyBase p in _sources)
            {
                switch (p.Quality)
                {
                    case Quality.Initial:
                        return Quality.Initial;

                    case Quality.Caution:
                        return Quality.Caution; // при несовпадении возвращаем нездоровое состояние
                }
            }

            return Quality.Bad;
        }

        /// <summary>
        /// Counts, for each non-null source value, how many sources hold an equal value, in O(n²)
        /// time. Example: 5, 7, 7, null gives 7 (count 2). On a tie the earlier value stays,
        /// because only a strictly larger count replaces it: 5, 7 gives 5. All null or no sources
        /// gives null.
        /// </summary>
        private object ModaValue()
        {
            lock (this)
            {
                if (Sources == null)
                    return null;
                if (_sources.Count == 0)
                    return null;

                object moda         = null;
                int    modaCount = 0;
                for (int i = 0; i < _sources.Count; ++i)
                {
                    object target     = _sources[i].Value;
                    int    targetCount = 0;
                    if (target == null)
                        continue;

                    foreach (IPropertyBase p in _sources)
                    {
                        // object.Equals is used, so values of different boxed types never match
                        // even when numerically equal.
                        if (target.Equals(p.Value))
                            targetCount++;
                    }

                    if (targetCount > modaCount)
                    {
                        moda         = target;
                        modaCount = targetCount;
                    }
                }

                return moda;
            }
        }

        public override object Value
        {
            get { return base.Value; }
            set
            {
                base.Value = value;
                // With ApplyAlways set, each assignment, including a re-vote, is pushed to the
                // sources that differ.
                if (ApplyAlways)
                    ApplyValue();
            }
        }

        public void SetDirty()
        {
            Quality = Quality.Device;
            foreach (IPropertyBase p in _sources)
            {
                // Detaching around the change stops source_ValueChanged from re-voting and
                // overwriting the aggregate's Device quality.
                p.Changed -= source_ValueChanged;
                p.Quality = Quality.Device;
                p.Changed += source_ValueChanged;
            }
        }
    }
}
