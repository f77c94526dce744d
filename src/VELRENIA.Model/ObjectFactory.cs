/*
 * Creates model Objects, each with a new id and handle from ObjectIdGenerator and its own
 * SlimSyncFactory. On first sight of an address space it subscribes to ObjectRemoved so removed
 * objects are deselected. For agent definitions it also adds three virtual check properties made
 * by a VirtualProperties instance built once, from the address space seen on the first agent
 * creation, and reused for later agents from any space.
 */
using System;
using System.Collections.Generic;
using Grid;
using Grid.Helpers;
using Thread.Utils;

namespace VELRENIA.Model
{
	public class ObjectFactory : IObjectFactory
	{
		/// <summary>
		/// Gets or sets dictionary instance which will be used for objects instantioation
		/// </summary>
		public IDictionary Dictionary { get; private set; }

		private RightLogic.VirtualProperties _virtProps;

		public ObjectFactory(IDictionary dictionary)
		{
			Dictionary = dictionary;
		}

        /// <summary>
        /// Records every address space already subscribed to, so each gets one removal handler; the
        /// list holds those spaces for the factory's lifetime.
        /// </summary>
        private readonly List<IAddressSpace> _registerdSpaces = new List<IAddressSpace>();

        public Grid.IObjectBase CreateInstance(Grid.IAddressSpace addressSpace, Grid.IObjectDefinition definition, Source source)
		{
            RegisterAddressSpace(addressSpace);
			var instance = new Object(new SlimSyncFactory(), ObjectIdGenerator.GetId(), ObjectIdGenerator.GetHandle(), definition, source);
			SetVirtualProps(instance, addressSpace);
			return instance;
		}

        private void RegisterAddressSpace(IAddressSpace addressSpace)
        {
            //не создавать лишний экземпляр обработчика
            if (_registerdSpaces.Contains(addressSpace))
                return;
            _registerdSpaces.Add(addressSpace);
            addressSpace.ObjectRemoved += new WeakEventHandler<Grid.ObjectBaseRemovedEventArg>(AddressSpace_ObjectDeleted).Handler;
        }

        private void AddressSpace_ObjectDeleted(object sender, ObjectBaseRemovedEventArg e)
        {
            // Objects that are not ISelectableObject are ignored.
            var selObj = e.Object as ISelectableObject;
            if (!(selObj is null))
            {
                //при удаление объекта после того как в нем было что то выбрано в дереве остается выделенным как выбранный 
                selObj.Selected = false;
            }
        }

		private void SetVirtualProps(Grid.Object instance, IAddressSpace addressSpace)
		{
			if (!instance.Definition.IsAgent())
				return;

			// Built on first agent creation and never replaced, even when later agents come from a
			// different address space.
			if (_virtProps == null)
				_virtProps = new RightLogic.VirtualProperties(addressSpace as IAddressSpaceCommon);

			var property = _virtProps.CreateProperty(Grid.TagValues.VirtualProperty.ScheduleCheck, "Последнее подходящее расписание", "Проверка расписания", -1);
			instance.AddProperty(property as IPropertyBase);

			property = _virtProps.CreateProperty(Grid.TagValues.VirtualProperty.IsScheduleTariff, "Последнее подходящее тарифное расписание", "Проверка тарифного расписания", -1);
			instance.AddProperty(property as IPropertyBase);

			property = _virtProps.CreateProperty(Grid.TagValues.VirtualProperty.TemplateCheck, "Последний подходящий шаблон", "Проверка шаблона устройства", -1);
			instance.AddProperty(property as IPropertyBase);
		}
	}
}
