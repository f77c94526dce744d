/*
 * Extends the grid object with a display name built from its type, a comment backed by a property,
 * selection and expansion state, and change notifications. AddProperty watches the properties it
 * is given: the comment property backs Comment, address and serial number changes raise a Name
 * change, and a serial number also drives UpdateSubObjects. That method decodes device
 * capabilities from the serial number and adds or removes interface and relay-script children
 * under the device's configuration to match them. Those edits go through the address space stored
 * by SetAddressSpaceInternals, and a selected child hands its selection to a fallback object
 * before removal.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using Grid;
using VELRENIA.Utils;

namespace VELRENIA.Model
{
    public class ObjectSelectedChangedArgs : EventArgs
    {
        public ObjectSelectedChangedArgs(ISelectableObject @object)
        {
            Object = @object;
        }

        public ISelectableObject Object
        {
            get;
            private set;
        }
    }

    public class Object : Grid.Object, ISelectableObject, IObjectBase
    {
        /// <summary>
        /// Agents and logical channels get a name from ObjectToVelreniaNameConverter, which is
        /// given this object and base.Name; all other objects show base.Name unchanged.
        /// </summary>
        public override string Name
        {
            get
            {
                if (this.IsAgent())
                    return ObjectToVelreniaNameConverter.GetDeviceName(this, false, base.Name);
                else if (this.IsLogicalChannel())
                    return ObjectToVelreniaNameConverter.GetChannelName(this, base.Name);
                else
                    return base.Name;
            }

            // Only the stored base name is written, so for agents and logical channels the getter
            // can still return a different, converted value.
            set
            {
                base.Name = value;
            }
        }

        /// <summary>
        /// Set by AddProperty when a property of type Prop.Comment is added; it stays null until
        /// then.
        /// </summary>
        private IPropertyBase _propertyComment;
        public string Comment
        {
            get
            {
                // Empty string only when no comment property exists; a property holding a
                // non-string value yields null.
                if (_propertyComment != null)
                    return _propertyComment.Value as string;
                return string.Empty;
            }
            // With no comment property the value is dropped, but the Name notification is still
            // raised.
            set
            {
                if (_propertyComment != null)
                    _propertyComment.Value = value;
                OnPropertyChanged(() => Name);
            }
        }

        public IObjectBase Parent
        {
            get
            {
                return ((IObject)this).Parent as IObjectBase;
            }
        }

        public Object(ISyncFactory sync, int id, int handle, IObjectDefinition definition, Source source)
            : base(sync, id, handle, definition, source)
        {
            SelectedChildTags = new TagID[] { TagIDs.Para.LimiterExtended };
        }

        /// <summary>
        /// The base adds the property first, and the returned instance is inspected, so handlers
        /// attach to the stored property rather than to the argument.
        /// </summary>
        public override IPropertyBase AddProperty(IPropertyBase property)
        {
            var value = base.AddProperty(property);

            if (value.Definition.Type == TagIDs.Prop.Comment)
                _propertyComment = value;

            switch (value.Definition.Type)
            {
                case TagIDs.Prop.SystemDeviceAddress:
                    value.Changed += DeviceAddressChanged;
                    break;

                // Serial number changes both rebuild the device structure and raise a Name change;
                // the current value is applied at once, so an object added with a serial already
                // set gets its children without waiting for a change.
                case TagIDs.Prop.SerialNumber:
                    value.Changed += SerialNumberChanged;
                    value.Changed += DeviceAddressChanged;
                    UpdateSubObjects(value.Value as string);
                    break;
            }

            return value;
        }

        private void SerialNumberChanged(object sender, PropertyBaseChangedEventArg e)
        {
            UpdateSubObjects((e.Property.Value as string));
        }

        private void UpdateSubObjects(string serialNumber)
        {
            // Serials that are null, empty or "0" are skipped, as are objects with no device for
            // their agent. Using |= lets every interface update run even after one has already
            // changed something.
            if (string.IsNullOrEmpty(serialNumber) || serialNumber == "0")
                return;

            var device = this.DeviceForAgent() as IObjectBase;
            if (device == null)
                return;

            var deviceCodeInfo = HopeToDevice.GetDeviceInfo(serialNumber);
            var isStructureChanged = false;
            var configTags = device.FindChildByTag(TagIDs.Config.System, 3); //искать несколько не может, поэтому о нескольких конфигах забываем
            var interfacesConfig = configTags != null ? configTags.FindChildByTag(TagIDs.Config.InterfaceList, 3) : null;

            if (interfacesConfig != null)
            {
                isStructureChanged |= UpdateInterface(interfacesConfig, deviceCodeInfo.HasPLC, TagIDs.Config.InterfacePLC);
                isStructureChanged |= UpdateInterface(interfacesConfig, deviceCodeInfo.HasRadoInterface, TagIDs.Config.InterfacePrism);
                isStructureChanged |= UpdateInterface(interfacesConfig, deviceCodeInfo.HasRS485, TagIDs.Config.InterfaceRS485);
                isStructureChanged |= UpdateInterface(interfacesConfig, deviceCodeInfo.HasEthernet, TagIDs.Config.InterfaceTCP);
                isStructureChanged |= UpdateInterface(interfacesConfig, deviceCodeInfo.HasZigBee, TagIDs.Config.InterfaceZigBee);
                isStructureChanged |= UpdateInterface(interfacesConfig, deviceCodeInfo.HasGSM, TagIDs.Config.InterfaceGPRS);
            }

            // Runs even when no interface list was found, because UpdateRelays returns false by
            // itself for a null configuration.
            isStructureChanged |= UpdateRelays(configTags, deviceCodeInfo.RelayCount);
            // Aggregate properties are renewed only for the selected object, and only when at
            // least one child was added or removed.
            if (Selected && isStructureChanged)
                ApplicationContext.State.RenewAggregateProperties();
        }

        /// <summary>
        /// Returns false for a null object and true after removal; a selected object first passes
        /// its selection to defaultSelectedObject, so the selection stays on an object that still
        /// exists.
        /// </summary>
        private bool RemoveObjectFromAddressSpace(IObjectBase @object, IObjectBase defaultSelectedObject)
        {
            if (@object == null)
                return false;

            var selectableObj = @object as ISelectableObject;
            if (selectableObj.Selected)
            {
                selectableObj.Selected = false;
                (defaultSelectedObject as ISelectableObject).Selected = true;
            }
            _addressSpace.RemoveObject(@object);
            return true;
        }

        /// <summary>
        /// Adds a child of the first relation in the parent's definition whose CheckTags returns
        /// true for the tags; null when none matches, which callers count as no change.
        /// </summary>
        private IObjectBase AddObjectToAddressSpace(IObjectBase parent, IEnumerable<TagID> tags)
        {
            var objectRelation = parent.Definition.Relations.FirstOrDefault(r => r.Object.CheckTags(tags));
            if (objectRelation != null)
                return _addressSpace.AddObject(parent, objectRelation.Object);
            return null;
        }

        private bool UpdateTSInputs(IObjectBase config, int relayCount)
        {
            return true;
        }

        /// <summary>
        /// Makes the factory-script children match relayCount. With 0, scripts 2–4 go (selection
        /// falls back to script 1), then script 1 and the factory itself; with 1, scripts 2–4 go
        /// and script 1 is ensured; with 4, scripts 1–4 are ensured. A missing factory is created
        /// only for a positive count, and counts such as 2 or 3 change nothing beyond that.
        /// </summary>
        private bool UpdateRelays(IObjectBase config, int relayCount)
        {
            var updated = false;
            if (config == null)
                return false;

            var switches = config.FindChildByTag(TagIDs.Config.ArchCntrlList, 3);

            var factory = config.FindChildByTag(TagIDs.Config.FactoryScript, 3);
            if (factory == null && relayCount > 0)
            {
                factory = AddObjectToAddressSpace(config, new TagID[] { TagIDs.Config.ArchCntrlModule, TagIDs.Config.FactoryScript });
                updated = true;
            }
            if (factory == null)
                return false;

            var fac1Tags = new[] { Structure.Object, TagIDs.Dict.FactoryScript, TagIDs.Dict.ScriptArch1 };
            var fac2Tags = new[] { Structure.Object, TagIDs.Dict.FactoryScript, TagIDs.Dict.ScriptArch2 };
            var fac3Tags = new[] { Structure.Object, TagIDs.Dict.FactoryScript, TagIDs.Dict.ScriptArch3 };
            var fac4Tags = new[] { Structure.Object, TagIDs.Dict.FactoryScript, TagIDs.Dict.ScriptArch4 };

            var fac1 = factory.FindChildrenByTags(fac1Tags).FirstOrDefault();
            var fac2 = factory.FindChildrenByTags(fac2Tags).FirstOrDefault();
            var fac3 = factory.FindChildrenByTags(fac3Tags).FirstOrDefault();
            var fac4 = factory.FindChildrenByTags(fac4Tags).FirstOrDefault();

            if (relayCount == 0 || relayCount == 1)
            {
                updated |= RemoveObjectFromAddressSpace(fac2, fac1);
                updated |= RemoveObjectFromAddressSpace(fac3, fac1);
                updated |= RemoveObjectFromAddressSpace(fac4, fac1);

                if (relayCount == 0)
                {
                    updated |= RemoveObjectFromAddressSpace(fac1, factory);
                    updated |= RemoveObjectFromAddressSpace(factory, switches);
                    return updated;
                }
            }

            if (relayCount == 1 || relayCount == 4)
            {
                if (fac1 == null)
                    updated |= AddObjectToAddressSpace(factory, fac1Tags) != null;
            }

            if (relayCount == 4)
            {
                if (fac2 == null)
                    updated |= AddObjectToAddressSpace(factory, fac2Tags) != null;
                if (fac3 == null)
                    updated |= AddObjectToAddressSpace(factory, fac3Tags) != null;
                if (fac4 == null)
                    updated |= AddObjectToAddressSpace(factory, fac4Tags) != null;
            }
            return updated;
        }

        /// <summary>
        /// Returns false when presence already matches exist; otherwise adds the interface or
        /// removes it, with any selection falling back to the interface list.
        /// </summary>
        private bool UpdateInterface(IObjectBase interfaces, bool exist, TagID interfaceTag)
        {
            var isStructureChanged = false;
            var objectInterface = interfaces.FindChildByTag(interfaceTag, 1);
            if (!exist && objectInterface == null || exist && objectInterface != null)
                return false;

            if (exist)
                isStructureChanged = AddObjectToAddressSpace(interfaces, new[] { interfaceTag }) != null;
            else
                isStructureChanged = RemoveObjectFromAddressSpace(objectInterface, interfaces);
            return isStructureChanged;
        }

        public override void SetAddressSpaceInternals(IAddressSpaceInternals addressSpaceInternals)
        {
            base.SetAddressSpaceInternals(addressSpaceInternals);
            // The add and remove calls above use this field; it is null when the internals do not
            // implement IAddressSpace.
            _addressSpace = addressSpaceInternals as IAddressSpace;
        }

        private IAddressSpace _addressSpace;

        private void DeviceAddressChanged(object sender, PropertyBaseChangedEventArg e)
        {
            OnPropertyChanged(() => Name);
        }

        /// <summary>
        /// Passes the name of the member the lambda refers to, as resolved by Reflect.GetProperty,
        /// to ChangeNotify.
        /// </summary>
        protected void OnPropertyChanged<T>(Expression<Func<T>> expression)
        {
            ChangeNotify(Reflect.GetProperty(expression).Name);
        }

        public bool IsExpanded
        {
            // Expansion state is held by SubObjectExpando, keyed by this object, not in a field
            // here.
            get { return SubObjectExpando.IsExpanded(this); }
            set
            {
                if (value)
                    SubObjectExpando.Expand(this);
                else
                    SubObjectExpando.Collapse(this);
            }
        }

        private bool _selected;
        public bool Selected
        {
            get { return _selected; }
            set
            {
                // Only a real change notifies: first the Selected property change, then the
                // SelectedChanged event.
                if (_selected != value)
                {
                    _selected = value;
                    OnPropertyChanged(() => Selected);
                    OnSelectedChanged();
                }
            }
        }

        public IEnumerable<TagID> SelectedChildTags { get; set; }

        public event EventHandler<ObjectSelectedChangedArgs> SelectedChanged;
        private void OnSelectedChanged()
        {
            // Copying the delegate keeps a handler removed between the check and the call from
            // causing a null invocation.
            var handler = SelectedChanged;
            if (handler == null)
                return;
            var args = new ObjectSelectedChangedArgs(this);
            handler(this, args);
        }

        public IPropertyBase TariffActivation
        {
            get
            {
                // Looks up, on the agent's device, the property matching this DLMS code string.
                return ((IObjectBase)this).DeviceForAgent().PropertyWithDLMSCode("CID=20;LN=0.0.13.0.0.255;Att=10", true);
            }
        }

        public override ILinkBase AddIncomingLink(ILinkBase link)
        {
            // The IncomingLinks notification follows the base update, so listeners read the new
            // set.
            var result = base.AddIncomingLink(link);
            OnPropertyChanged(() => IncomingLinks);
            return result;
        }

        public override void RemoveIncomingLink(ILinkBase link)
        {
            base.RemoveIncomingLink(link);
            OnPropertyChanged(() => IncomingLinks);
        }
    }
}
