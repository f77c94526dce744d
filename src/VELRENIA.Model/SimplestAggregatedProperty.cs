using System.Collections.Generic;
using System.Linq;
using Grid;
using Thread.Utils;

namespace VELRENIA.Model
{
    /// <summary>
    /// Реализация агрегированного свойства.
    /// Простой вариант - значение  Обертываемого свойства совпадает тогда и только тогда, когда все его составляющие имеют одинаковые значения.
    /// Значение Обертывающего свойства равно
    /// null, если составляющие свойства не одинаковы,
    /// Значению составляющего свойства, если все составляющие равны
    /// </summary>
    public class SimplestAggregatedProperty : Property
    {
        private readonly List<IPropertyBase> _sources=new List<IPropertyBase>();
        private readonly bool _applyValueAlways;

        /// <summary>
        /// The first source's definition becomes this property's definition, so sources must be
        /// non-empty; every source must share that definition or AddSource throws.
        /// </summary>
        public SimplestAggregatedProperty(IEnumerable<IPropertyBase> sources, bool applyValueAlways = false)
            : base(new SlimSync(), 0, 0, sources.First().Definition, Source.Remote)
        {
            SetSources(sources);
            // Set after SetSources, so the initial Value assignment inside SetSources never pushes
            // the value back to the sources.
            _applyValueAlways = applyValueAlways;
        }

        /// <summary>
        /// Очистить агрегированное свойство - удаление всех источников
        /// </summary>
        public void ClearProperty()
        {
            lock (this)
            {
                _sources.Clear();
            }
        }

        /// <summary>
        /// Добавить свойство в список источников
        /// </summary>
        /// <param name="source">Свойство для добавления</param>
        private void AddSource(IPropertyBase source)
        {
            lock (this)
            {
                if (source.Definition!=Definition)
                {
                    throw new AggregatedPropertyException("Все источники должны иметь одинаковое определение");
                }
                _sources.Add(source);
            }
        }

        /// <summary>
        /// Значение Обертывающего свойства равно
        /// null, если составляющие свойства не одинаковы,
        /// Значению составляющего свойства, если все составляющие равны
        /// </summary>
        /// <returns>Значение обертывающего свойства</returns>
        private object OwnValue()
        {
            lock (this)
            {
                if (_sources == null || !_sources.Any())
                {
                    return null;
                }
                var frirstProperty = _sources.First();
                // Returns the common value only if every source equals the first; any mismatch
                // gives null.
                return _sources.Any(source => !source.ValueEquals(frirstProperty)) ? null : frirstProperty.Value;
            }
        }

        private void SetSources(IEnumerable<IPropertyBase> sources)
        {
            lock (this)
            {
                foreach (var s in sources)
                {
                    AddSource(s);
                }
            }
            Value = OwnValue();
        }

        /// <summary>
        /// Установка всех свойств, включенных в SimplestAggregatedProperty
        /// </summary>
        public void ApplyValue()
        {
            // Writes this property's value into every source; with mixed sources that value is
            // null.
            foreach (var argument in _sources)            
            {
                argument.Value = Value;
            }
        }

        #region Overridables

        /// <summary>
        /// Обработка присваивания достоверного значения
        /// </summary>
        /// <param name="value">Новое значение свойства</param>
        public override object Value
        {
            set
            {
                // When applyValueAlways is set, every assignment is pushed on to all sources
                // immediately.
                base.Value = value;
                if (_applyValueAlways)
                {
                    ApplyValue();
                }
            }
        }
        #endregion
    }
}
