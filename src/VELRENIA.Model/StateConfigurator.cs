/*
 * Keeps a three-level selection for configuring devices, driven by SelectedChanged events from
 * address space objects. Level 1 objects are collected into a list that also feeds the property
 * aggregator. The level 2 object is resolved from a tag, with the last tag remembered separately
 * for devices, channels and multi-selections. Level 3 objects are children of the level 2 object,
 * found again by tag sets remembered per level 1 definition. Each change cascades downward: level
 * 1 recalculates level 2, whose setter recalculates level 3. Each level sends a
 * StateConfiguratorMessage after it changes. The constructor also loads the device state,
 * threshold action and relay action dictionaries.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using GalaSoft.MvvmLight;
using Grid;
using VELRENIA.Model.DLMS;
using VELRENIA.Model.Messages;
using VELRENIA.Model.Properties;
using VELRENIA.Utils;
using Sandbox;

namespace VELRENIA.Model
{
    public class StateConfigurator : ViewModelBase, IStateConfigurator
    {
        public const TagID DefaultLevel2Tag = TagID.VELRENIACommunicationConfig;
        public const TagID EmptyLevel3Tag = TagID.NoTag;

        private TagID DefaultLevel3Tag
        {
            // In template mode the fallback level 3 tag is VELRENIAConfigTime; otherwise it is
            // VELRENIAConfigDeviceSettings.
            get { return this.IsTemplateMode() ? TagID.VELRENIAConfigTime : TagID.VELRENIAConfigDeviceSettings; }
        }
        /// <summary>
        /// Last level 2 tag chosen for each kind of level 1 selection, used by RecalcLevel2Object
        /// to restore the tab the user had open.
        /// </summary>
        private TagID _lastL2ChannelTag = DefaultLevel2Tag;
        private TagID _lastL2DeviceTag = DefaultLevel2Tag;
        private TagID _lastL2MultiTag = DefaultLevel2Tag;
        private IObjectBase _selectedLevel2Object;
        private TagID _selectedLevel2Tag;
        private IObjectBase _selectedLevel3Object;
        private TagID _selectedLevel3Tag;
        private bool _remoteCustomerDisplay;
        private ReconnectMode _reconnectMode;
        /// <summary>
        /// Возвращается соответствующий объекта объект или объект его устройства. 
        /// </summary>        
        private IObjectBase GetObject(IObjectBase @object)
        {
            // Agent objects are replaced by their device, so selecting an agent selects its device
            // at level 1.
            return !@object.Definition.IsAgent() ? @object : @object.DeviceForAgent();
        }

        /// <summary>
        /// The same list instance is handed to the Aggregator as SourceObjects in the constructor,
        /// so the aggregator sees every Add and Remove here.
        /// </summary>
        private readonly IList<IObjectBase> _selectedLevel1Objects = new List<IObjectBase>();

        public IEnumerable<IObjectBase> SelectedLevel1Objects
        {
            get { return _selectedLevel1Objects; }
        }

        private void ProcessLevel1ObjectSelection(IObjectBase @object)
        {
            // The sender's Selected flag decides add or remove, but the list stores the mapped
            // object, so an agent and its device map to the same entry.
            var o = GetObject(@object);
            var count = _selectedLevel1Objects.Count;
            if (((ISelectableObject) @object).Selected)
            {
                AddLevel1Object(o);
            }
            else
            {
                RemoveLevel1Object(o);
            }
            // The argument is true only when the selection had fewer than two objects both before
            // and after. For example, 0→1 and 1→0 give true, while 1→2 and 2→1 give false.
            Aggregator.RenewAggregateProperties(count < 2 && !(_selectedLevel1Objects.Count > 1));
            // Runs after the list has changed, so the level 2 tag is resolved against the new
            // level 1 selection before the change message is sent.
            RecalcLevel2Object();
            MessengerInstance.Send(new StateConfiguratorMessage(StateConfiguratorMessageType.Level1ObjectChanged, @object));
        }

        private void AddLevel1Object(IObjectBase level1Object)
        {
            if (level1Object == null)
                return;
            if (_selectedLevel1Objects.Contains(level1Object))
                return;
            // A template triggers CleanSelection before being added. A non-template triggers it
            // when any template is already selected, so the two kinds are handled apart.
            if (level1Object.IsTemplate())
                this.CleanSelection();
            if (!level1Object.IsTemplate())
            {
                if (_selectedLevel1Objects.Any(o => o.IsTemplate()))
                {
                    this.CleanSelection();
                }
            }
            _selectedLevel1Objects.Add(level1Object);
        }

        private void RemoveLevel1Object(IObjectBase level1Object)
        {
            // A null object clears the whole level 1 list instead of removing one entry.
            if (level1Object == null)
            {
                _selectedLevel1Objects.Clear();
                return;
            }

            if (level1Object.IsTemplate())
            {
                // Deselecting a template first sends the write request, before the template leaves
                // the list.
                SaveTemplate();
            }

            if (_selectedLevel1Objects.Contains(level1Object))
                _selectedLevel1Objects.Remove(level1Object);
        }

        /// <summary>
        /// Tags that mark an object as a level 3 configuration page; ProcessLevel3ObjectSelection
        /// records the first of these found on a selected object.
        /// </summary>
        private readonly IEnumerable<TagID> _possibleLevel3Tags = new[]
                                                                    {
                                                                        TagID.VELRENIAConfigAuthorization,
                                                                        TagID.VELRENIAConfigDeviceSettings,
                                                                        TagID.VELRENIAConfigDeviceState,
                                                                        TagID.VELRENIAConfigExport,
                                                                        TagID.VELRENIAConfigInterfaces,
                                                                        TagID.VELRENIAConfigInterfaceEthernet,
                                                                        TagID.VELRENIAConfigInterfaceGSM,
                                                                        TagID.VELRENIAConfigInterfacePLC,
                                                                        TagID.VELRENIAConfigInterfaceRS485,
                                                                        TagID.VELRENIAConfigInterfaceZigBee,
                                                                        TagID.VELRENIAConfigLCD,
                                                                        TagID.VELRENIAConfigMeasurementGroup,
                                                                        TagID.VELRENIAConfigMeasurements,
                                                                        TagID.VELRENIAConfigRegisterMonitors,
                                                                        TagID.VELRENIAConfigRelay,
                                                                        TagID.VELRENIAConfigReport,
                                                                        TagID.VELRENIAConfigSchedule,
                                                                        TagID.VELRENIAConfigStateRelay,
                                                                        TagID.VELRENIAConfigTariffSchedule,
                                                                        TagID.VELRENIAConfigTime,
                                                                        TagID.VELRENIAConfigTransparentMode,
                                                                        TagID.VELRENIAConfigFunctionUSPD
                                                                    };
        /// <summary>
        /// Keyed by the definition ID of the first level 1 object, holding the full tag list of the
        /// last level 3 object shown for it. GetLevel3Tags uses it to reopen the same page.
        /// </summary>
        private readonly Dictionary<Int32, IEnumerable<TagID>> _selectedLevel3Tags = new Dictionary<Int32, IEnumerable<TagID>>();
        private void ProcessLevel3ObjectSelection(IObjectBase @object)
        {
            bool newSelectedValue = ((ISelectableObject) @object).Selected;
            if (!newSelectedValue)
            {
                // In template mode, leaving a level 3 page requests that its data be parsed for
                // writing before the tag is cleared.
                if (this.IsTemplateMode())
                {
                    MessengerInstance.Send(ParseAllDataMessage.ForWrite);
                }
                SelectedLevel3Tag = EmptyLevel3Tag;
            }
            else
            {
                // The object first: taking it deselects the previous one, which clears the tag.
                SelectedLevel3Object = @object;
                // Only the first tag in the object's definition that is also in
                // _possibleLevel3Tags is taken; with none, the tag becomes NoTag.
                var tag = @object.Definition.Tags.FirstOrDefault(t => _possibleLevel3Tags.Contains(t.ID));
                SelectedLevel3Tag = tag == null ? EmptyLevel3Tag : tag.ID;
            }
        }

        private DateTime _customTime = DateTime.Now;
        private DateTime _customDate = DateTime.Now;

        public PropertyAggregator Aggregator { get; private set; }

        public IAddressSpace AddressSpace { get; private set; }

        /// <summary>
        /// With no single level 1 definition, the multi-selection tag is reused. Tag VELRENIAService is kept
        /// only while every selected object is a device. Otherwise the last tag stored for devices
        /// or channels is applied. When the current level 2 object no longer belongs to the
        /// selection, the same tag is applied again so it resolves against the new level 1 object.
        /// </summary>
        private void RecalcLevel2Object()
        {
            var level1Definition = this.Level1Definition();
            // Multi-selection case: VELRENIAService is dropped back to the default as soon as one
            // selected object is not a device.
            if (level1Definition == null)
            {
                if (_lastL2MultiTag == TagID.VELRENIAService)
                {
                    if (!SelectedLevel1Objects.All(o => o.IsDevice()))
                    {
                        _lastL2MultiTag = DefaultLevel2Tag;
                    }
                }
                SelectedLevel2Tag = _lastL2MultiTag;
            }
            else if (SelectedLevel2Object == null)
            {
                // With no level 2 object yet, the remembered device or channel tag is applied,
                // which resolves a new level 2 object.
                SelectedLevel2Tag = level1Definition.IsDevice() ? _lastL2DeviceTag : _lastL2ChannelTag;
            }
            else if (!ObjectIsSubobjectOf(SelectedLevel2Object, SelectedLevel1Objects))
            {
                // When the current level 2 object still belongs to the selection, nothing is
                // reassigned and no messages are sent.
                SelectedLevel2Tag = _selectedLevel2Tag;
            }
        }

        private void RecalcLevel3Object()
        {
            // Without a level 2 object there is nothing to search, so level 3 is cleared, which
            // also deselects the previous level 3 object.
            if (SelectedLevel2Object == null)
            {
                SelectedLevel3Object = null;
                return;
            }
            // First tries the remembered or current tags; if no child matches, falls back to
            // DefaultLevel3Tag.
            if (!SelectLevel3ByTags(GetLevel3Tags())) SelectLevel3ByTags(new[] { DefaultLevel3Tag });
            // In template mode the level 3 object must carry tag VELRENIAConfigForTemplate, otherwise VELRENIAConfigTime is forced.
            // The check is skipped when no level 3 object was found.
            if (this.IsTemplateMode() && SelectedLevel3Object != null && !SelectedLevel3Object.CheckTag(TagID.VELRENIAConfigForTemplate))
            {
                SelectLevel3ByTags(new []{TagID.VELRENIAConfigTime});
            }
        }

        private bool SelectLevel3ByTags(IEnumerable<TagID> tags)
        {
            // An empty tag set clears level 3 rather than searching, and reports failure so the
            // caller tries its fallback.
            if (SelectedLevel2Object == null || !tags.Any())
            {
                SelectedLevel3Object = null;
                return false;
            }

            // Which child matches a set of several tags is up to FindChild.
            SelectedLevel3Object = SelectedLevel2Object.FindChild(tags);
            return SelectedLevel3Object != null;
        }

        private IEnumerable<TagID> GetLevel3Tags()
        {
            // No level 1 selection yields no tags, which makes RecalcLevel3Object fall back to the
            // default tag.
            if (!SelectedLevel1Objects.Any())
                return Enumerable.Empty<TagID>();

            var tags = new HashSet<TagID>();
            // When called from the level 2 setter, SelectedLevel3Object is still the page under
            // the previous level 2 object. Its tags carry over to pick the matching page under the
            // new one. The remembered per-definition tags are used only when no page is selected.
            if (SelectedLevel3Object == null)
            {
                var definitionId = SelectedLevel1Objects.First().Definition.ID;
                IEnumerable<TagID> level3Tags;
                if (_selectedLevel3Tags.TryGetValue(definitionId, out level3Tags))
                {
                    foreach (var tag in level3Tags)
                    {
                        tags.Add(tag);
                    }
                }
            }
            else
                foreach (var tag in SelectedLevel3Object.Definition.Tags.Select(tag => tag.ID))
                {
                    tags.Add(tag);
                }
            if (this.IsTemplateMode())
            {
                // In template mode VELRENIAConfigForTemplate is always added to the search set.
                tags.Add(TagID.VELRENIAConfigForTemplate);
            }
            return tags;
        }

        /// <summary>
        /// Проверяет является ли объект потомком или самим объектом из списка. 
        /// </summary>
        /// <param name="level1Objects">Список объектов-предков</param>
        private bool ObjectIsSubobjectOf(IObjectBase level2Object, IEnumerable<IObjectBase> level1Objects)
        {
            // An object tagged VELRENIALevel1 is never treated as a subobject here.
            if (level2Object.CheckTag(TagID.VELRENIALevel1))
            {
                return false;
            }
            // Only identity with a level 1 object or membership in its Children() counts. An empty
            // list returns false.
            foreach (var level1Object in level1Objects)
            {
                if (level2Object == level1Object)
                    return true;
                if (level1Object.Children().Any(child => child == level2Object))
                    return true;
            }
            return false;
        }

        public IObjectBase SelectedLevel2Object
        {
            get { return _selectedLevel2Object; }
            protected set
            {
                // Assigning the same object does nothing, so no level 3 recalculation or message
                // happens.
                if (_selectedLevel2Object == value) return;
                _selectedLevel2Object = value;
                // Order matters: custom properties are reset, then level 3 is recalculated against
                // the new object. Only then are listeners told of the level 2 change, after level
                // 3 is already settled.
                CustomReadProperties = null;
                RecalcLevel3Object();
                MessengerInstance.Send(new StateConfiguratorMessage(StateConfiguratorMessageType.Level2ObjectChanged, value));
            }
        }

        public virtual TagID SelectedLevel2Tag
        {
            get { return _selectedLevel2Tag; }

            // The tag is remembered by kind: device, channel, or multi-selection. The
            // multi-selection memory is reset whenever a single definition is selected. Tags 0 and
            // VELRENIA_RCD mean no level 2 object.
            set
            {
                _selectedLevel2Tag = value;
                var level1Definition = this.Level1Definition();
                if (level1Definition != null)
                {
                    if (level1Definition.IsDevice())
                    {
                        _lastL2DeviceTag = _selectedLevel2Tag;
                    }
                    else
                    {
                        _lastL2ChannelTag = _selectedLevel2Tag;
                    }
                    _lastL2MultiTag = DefaultLevel2Tag;
                }
                else
                {
                    _lastL2MultiTag = _selectedLevel2Tag;
                }
                if (_selectedLevel2Tag == TagID.NoTag || _selectedLevel2Tag == TagID.VELRENIA_RCD)
                {
                    SelectedLevel2Object = null;
                    return;
                }
                // Resolution needs a level 1 object; with none selected, level 2 is cleared.
                if (SelectedLevel1Objects == null || !SelectedLevel1Objects.Any())
                {
                    SelectedLevel2Object = null;
                    return;
                }
                // Only the first selected level 1 object is used to resolve the tag, even in a
                // multi-selection.
                var obj = SelectedLevel1Objects.First().Level2Object(_selectedLevel2Tag);

                if (obj == null)
                {
                    // If the tag resolves to nothing, the default tag is used instead. Only
                    // _selectedLevel2Tag changes, so the requested tag stays in the per-kind
                    // memory assigned above.
                    _selectedLevel2Tag = DefaultLevel2Tag;
                    obj = SelectedLevel1Objects.First().Level2Object(_selectedLevel2Tag);
                }
                SelectedLevel2Object = obj;
            }
        }

        public IObjectBase SelectedLevel3Object
        {
            get { return _selectedLevel3Object; }
            private set
            {
                if (_selectedLevel3Object == value) return;
                // The old object is deselected before the field changes. Per the comment in
                // ProcessLevel3ObjectSelection, that deselection clears SelectedLevel3Tag.
                if (_selectedLevel3Object != null)
                {
                    ((ISelectableObject)_selectedLevel3Object).Selected = false;
                }
                // The field is assigned before the new object is marked selected. If marking it
                // re-enters ProcessLevel3ObjectSelection, the equality check above stops the
                // recursion, and only the tag is updated.
                _selectedLevel3Object = value;
                if (_selectedLevel3Object != null)
                {
                    ((ISelectableObject)_selectedLevel3Object).Selected = true;
                    if (SelectedLevel1Objects != null && SelectedLevel1Objects.Any())
                    {
                        // Stores a copy of the tag list for the first level 1 definition, so
                        // GetLevel3Tags can reopen this page later.
                        _selectedLevel3Tags[SelectedLevel1Objects.First().Definition.ID] = _selectedLevel3Object.Definition.Tags.Select(tag => tag.ID).ToList();
                    }
                }
                // Pending aggregator edits are applied in template mode and discarded otherwise,
                // each time the page changes.
                if (this.IsTemplateMode())
                {
                    Aggregator.ApplyValues();
                }
                else
                {
                    Aggregator.UndoChanges();
                }
                CustomReadProperties = null;
                MessengerInstance.Send(new StateConfiguratorMessage(StateConfiguratorMessageType.Level3ObjectChanged, value));
            }
        }

        /// <summary>
        /// Plain storage: setting it neither notifies listeners nor changes any selected object.
        /// </summary>
        public TagID SelectedLevel3Tag
        {
            get { return _selectedLevel3Tag; }
            set
            {
                _selectedLevel3Tag = value;
            }
        }

        /// <summary>
        /// Reset to null whenever the level 2 or level 3 object changes.
        /// </summary>
        public IEnumerable<IPropertyBase> CustomReadProperties { get; set; }

        private readonly DeviceStateParser _deviceStateParser = new DeviceStateParser();
        private readonly ActionsDictionary _thresholdActionsDictionary = new ActionsDictionary();
        private readonly ActionsDictionary _relayActionsDictionary = new ActionsDictionary();

        public bool IsTemplateEditor { get; private set; }

        public bool RemoteCustomerDisplay
        {
            get { return _remoteCustomerDisplay; }
            set
            {
                _remoteCustomerDisplay = value;
                // Every assignment, even of the same value, sends a Level2ObjectChanged message
                // with a null object, so listeners refresh the current level 2 view.
                MessengerInstance.Send(new StateConfiguratorMessage(StateConfiguratorMessageType.Level2ObjectChanged, null));
                RaisePropertyChanged(() => RemoteCustomerDisplay);
            }
        }

        public DateTime CustomTime
        {
            get { return _customTime; }
            set
            {
                _customTime = value;
                RaisePropertyChanged(() => CustomTime);
            }
        }

        public DateTime CustomDate
        {
            get { return _customDate; }
            set
            {
                _customDate = value;
                RaisePropertyChanged(() => CustomDate);
            }
        }

        public ReconnectMode ReconnectMode
        {
            get { return _reconnectMode; }
            set
            {
                // Unlike CustomTime and CustomDate, change notification is raised only when the
                // value actually differs.
                if (_reconnectMode != value)
                {
                    _reconnectMode = value;
                    RaisePropertyChanged(() => ReconnectMode);
                }
            }
        }

        public DeviceStateParser DeviceStateParser
        {
            get { return _deviceStateParser; }
        }

        public ActionsDictionary ThresholdActionsDictionary
        {
            get { return _thresholdActionsDictionary; }
        }

        public ActionsDictionary RelayActionsDictionary
        {
            get { return _relayActionsDictionary; }
        }

        public SandboxConnectionEx SandboxConnection { get; private set; }

        private readonly HashSet<ISelectableObject> _subscribedObjects = new HashSet<ISelectableObject>();

        public StateConfigurator(IAddressSpace addressSpace, SandboxConnectionEx sandboxConnection, bool isTemplateEditor = false)
        {
            _lastL2MultiTag = DefaultLevel2Tag;
            _lastL2DeviceTag = DefaultLevel2Tag;
            _lastL2ChannelTag = DefaultLevel2Tag;
            IsTemplateEditor = isTemplateEditor;
            SandboxConnection = sandboxConnection;
            AddressSpace = addressSpace;
            // Only the non-template editor listens to the whole address space: objects already
            // loaded plus any created later. A template editor relies on SubscribeToObject or
            // SubscribeToObjects instead.
            if (!isTemplateEditor)
            {
                var internals = addressSpace as IAddressSpaceInternals;
                if (internals != null)
                {
                    foreach (var o in internals.LoadedObjects.OfType<ISelectableObject>())
                    {
                        o.SelectedChanged += OnChangeSelectedObject;
                    }
                }
                AddressSpace.ObjectCreated += AddressSpaceOnObjectCreated;
            }

            // Created after the event subscriptions, so a selection event arriving during
            // construction would find no Aggregator yet.
            Aggregator = new PropertyAggregator {RecursiveMode = true, SourceObjects = _selectedLevel1Objects};
            _selectedLevel2Tag = TagID.NoTag;

            string currentPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) ?? string.Empty;
            // Dictionary files are looked up in a settings-named folder beside the executing
            // assembly. The Load results are ignored, so a missing device state file just leaves
            // the descriptions on their fallback texts.
            string dataFileName = Path.Combine(currentPath, Settings.Default.DictionariesFolder, Settings.Default.DeviceStateXml);
            _deviceStateParser.Load(dataFileName);
            _thresholdActionsDictionary.Load(Path.Combine(currentPath, Settings.Default.DictionariesFolder, Settings.Default.ThresholdActionsXml));
            _relayActionsDictionary.Load(Path.Combine(currentPath, Settings.Default.DictionariesFolder, Settings.Default.RelayActionsXml));
        }

        private void AddressSpaceOnObjectCreated(object sender, ObjectBaseCreatedEventArg arg)
        {
            var o = arg.Object as ISelectableObject;
            if (o != null)
            {
                o.SelectedChanged += OnChangeSelectedObject;
            }
        }

        /// <summary>
        /// Objects tagged VELRENIALevel1 are level 1. Objects tagged VELRENIALevel3 but not VELRENIALevel2 are level 3. All
        /// others are ignored.
        /// </summary>
        private void OnChangeSelectedObject(object sender, ObjectSelectedChangedArgs args)
        {
            var selectedObject = args.Object;
            if (selectedObject.CheckTag(TagID.VELRENIALevel1))
            {
                ProcessLevel1ObjectSelection(selectedObject);
            }
            else if (!selectedObject.CheckTag(TagID.VELRENIALevel2) && selectedObject.CheckTag(TagID.VELRENIALevel3))
            {
                ProcessLevel3ObjectSelection(selectedObject);
            }
        }

        /// <summary>
        /// Unlike SubscribeToObjects, this neither records the object in _subscribedObjects nor
        /// walks its children.
        /// </summary>
        public void SubscribeToObject(IObjectBase objectToLook)
        {
            var s = objectToLook as ISelectableObject;
            if (s != null)
            {
                s.SelectedChanged += OnChangeSelectedObject;
            }
        }

        public void SubscribeToObjects(IEnumerable<IObjectBase> objectsToLook)
        {
            // HashSet.Add returns false for objects already recorded, so each object is subscribed
            // at most once through this method. The recursion into children also stops at objects
            // it has already seen.
            foreach (var selectableObject in objectsToLook.OfType<ISelectableObject>().Where(_subscribedObjects.Add))
            {
                selectableObject.SelectedChanged += OnChangeSelectedObject;
                SubscribeToObjects(selectableObject.Children());
            }
        }

        public void UnSubscribeFromObjects(IEnumerable<IObjectBase> objectsToLook)
        {
            // Only objects recorded by SubscribeToObjects are unsubscribed, and their children are
            // walked the same way.
            foreach (var selectableObject in objectsToLook.OfType<ISelectableObject>().Where(_subscribedObjects.Remove))
            {
                selectableObject.SelectedChanged -= OnChangeSelectedObject;
                UnSubscribeFromObjects(selectableObject.Children());
            }
        }

        public void UnSubscribeFromObject(IObjectBase objectToLook)
        {
            var s = objectToLook as ISelectableObject;
            if (s != null)
            {
                s.SelectedChanged -= OnChangeSelectedObject;
            }
        }

        public void SaveTemplate()
        {
            // Sends the same write request that ProcessLevel3ObjectSelection sends when a template
            // page is deselected.
            MessengerInstance.Send(ParseAllDataMessage.ForWrite);
        }
    }
}
