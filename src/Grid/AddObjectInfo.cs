using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace Grid
{
    /// <summary>
    /// Информация для добавления объекта на сервере 
    /// </summary>
    [Serializable, DataContract]
    public class AddObjectInfo
    {
        /// <summary>
        /// Идентификатор объекта-родителя
        /// </summary>
        [DataMember]
        readonly int? _parentId;
        /// <summary>
        /// ID объекта-прототипа
        /// </summary>
        [DataMember]
        readonly int _definitionId;
        /// <summary>
        /// Значения полей
        /// </summary>
        [DataMember]
        readonly ObjectPropertyInfo[] _properties;
        /// <summary>
        /// Имя создаваемого объекта
        /// </summary>
        [DataMember]
        readonly string _name;



        #region конструкторы
        /// <summary>
        /// Создание инструкции на добавления объекта, базирующегося на прототипе
        /// </summary>
        /// <param name="definitionId">Идентификатор прототипа</param>
        public AddObjectInfo(int definitionId)
        {
            // Without a parent id, ParentId stays null.
            _parentId = null;
            _definitionId = definitionId;
            _properties = null;
            _name = null;
        }

        /// <summary>
        /// Создание инструкции на добавления объекта, базирующегося на прототипе
        /// </summary>
        /// <param name="definitionId">Идентификатор прототипа</param>
        /// <param name="properties">Значения полей объекта</param>
        public AddObjectInfo(int definitionId, IEnumerable<ObjectPropertyInfo> properties)
        {
            _parentId = null;
            _definitionId = definitionId;
            // The properties are copied into an array, so later changes to the source sequence do
            // not change this instruction. A null sequence stays null, not empty.
            _properties = properties != null ? properties.ToArray() : null;
            _name = null;
        }

        /// <summary>
        /// Создание инструкции на добавления объекта, базирующегося на прототипе, в определенный каталог
        /// </summary>
        /// <param name="parentId">Идентификатор объекта-родителя</param>
        /// <param name="definitionId">Идентификатор прототипа</param>
        public AddObjectInfo(int parentId, int definitionId)
        {
            _parentId = parentId;
            _definitionId = definitionId;
            _properties = null;
            _name = null;
        }

        /// <summary>
        /// Создание инструкции на добавления объекта, базирующегося на прототипе, в определенный каталог
        /// </summary>
        /// <param name="parentId">Идентификатор объекта-родителя</param>
        /// <param name="definitionId">Идентификатор прототипа</param>
        /// <param name="properties">Значения полей объекта</param>
        public AddObjectInfo(int parentId, int definitionId, IEnumerable<ObjectPropertyInfo> properties)
        {
            _parentId = parentId;
            _definitionId = definitionId;
            _properties = properties != null ? properties.ToArray() : null;
            _name = null;
        }

        /// <summary>
        /// Создание инструкции на добавления объекта по прототипу, в определенный каталог, с указанным именем и значениями полей
        /// </summary>
        /// <param name="parentId">Идентификатор объекта-родителя</param>
        /// <param name="definitionId">Идентификатор прототипа</param>
        /// <param name="name">Имя создаваемого объекта</param>
        /// <param name="properties">Значения полей объекта</param>
        public AddObjectInfo(int parentId, int definitionId, string name, IEnumerable<ObjectPropertyInfo> properties)
        {
            _parentId = parentId;
            _definitionId = definitionId;
            _properties = properties != null ? properties.ToArray() : null;
            _name = name;
        }
        #endregion



        /// <summary>
        /// Идентификатор объекта-родителя. null, если не установлен.
        /// </summary>
        public int? ParentId { get { return _parentId; } }

        /// <summary>
        /// Идентификатор прототипа объекта.
        /// </summary>
        public int DefinitionId { get { return _definitionId; } }

        /// <summary>
        /// Имя создаваемого объекта. Не обязательно к указанию.
        /// </summary>
        public string Name { get { return _name; } }

        /// <summary>
        /// Информация о свойствах объекта. Не обязательно к указанию.
        /// </summary>
        public ObjectPropertyInfo[] Properties { get { return _properties; } }
    }


    /// <summary>
    /// Информация для добавления объекта на сервере 
    /// </summary>
    [Serializable, DataContract]
    public class AddObjectInfoEx : AddObjectInfo
    {
        /// <summary>
        /// Коэффициент,используемый в логических коэффициентах.
        /// </summary>
        [DataMember]
        readonly double _coef;

        /// <summary>
        /// Время индстолляции устройства
        /// </summary>
        [DataMember]
        readonly DateTime? _linkTimeInstall;

        /// <summary>
        /// Время дислокации устройства
        /// </summary>
        [DataMember]
        readonly DateTime? _linkTimeUninstall;

        /// <summary>
        /// Создание информации для добавления объекта по прототипу, в определенный каталог, с указанием имени, коэффициента и значениями полей
        /// </summary>
        /// <param name="parentId">Идентификатор объекта-родителя</param>
        /// <param name="definitionId">Идентификатор прототипа</param>
        /// <param name="name">Имя создаваемого объекта</param>
        /// <param name="coef">Коэффициент, используемый в логических коэффициентах</param>
        /// <param name="timeInstall">Время индстолляции устройства</param>
        /// <param name="timeUninstall">Время дислокации устройства</param>
        /// <param name="properties">Значения полей объекта</param>
        public AddObjectInfoEx(int parentId, int definitionId, string name, double coef,
            DateTime? timeInstall, DateTime? timeUninstall, IEnumerable<ObjectPropertyInfo> properties)
            :base(parentId, definitionId, name, properties)
        {
            // The install and uninstall times may be null on their own; the constructor checks no
            // order or relation between them.
            _linkTimeInstall = timeInstall;
            _linkTimeUninstall = timeUninstall;
            _coef = coef;
        }

        /// <summary>
        /// Коэффициент,используемый в логических коэффициентах.
        /// </summary>
        public double Coef { get { return _coef; } }

        /// <summary>
        /// Время индстолляции устройства
        /// </summary>
        public DateTime? LinkTimeInstall { get { return _linkTimeInstall; } }

        /// <summary>
        /// Время дислокации устройства
        /// </summary>
        public DateTime? LinkTimeUninstall { get { return _linkTimeUninstall; } }
    }
}
