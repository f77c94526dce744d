/*
 * Keeps a device-and-agent model consistent as a Grid address space changes, and hands out free
 * numbers for new objects. Init or InitModule subscribes to the address space's events and sets
 * the policy that InsertNewNode needs. The constructor fills a table that maps pair predicates to
 * link reactions. Those reactions create agents on logical channels, make agents own devices and
 * hang devices under an external-devices object that is cached once found. Deleting a device
 * removes its agents, and deleting a device's last agent removes the device. Type changes clone an
 * object under a new definition, record the copied objects and properties in two shared maps, then
 * drop either the old or the new side.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Globalization;
using System.IO;
using Obj = Grid.IObject;
using Def = Grid.IObjectDefinition;
using Prop = Grid.IProperty;
using Grid;
using Grid.Helpers;
using TalriVex.Static;

namespace TalriVex {

    public class TalriVex: Core, ITalriVex, IDisposable {
        /// <summary>
        /// Set by Init, with DefaultCommonPolicy when none is given. InsertNewNode calls it for
        /// IgnoreAdding, NameObject and FormatNumber, so Init must run before any insertion.
        /// </summary>
        protected ITLCommonPolicy _policy;

        /// <summary>
        /// Filled lazily by GetExternalDevices and then returned for every later caller, whatever
        /// parent they pass. Only Dispose resets it; ClearCollections leaves it set.
        /// </summary>
        private Obj _externalDevices;

        //старый способ удаления объекта
        private readonly IDictionary<Obj, FnOnDeleteObject> _objectsForDelete = new Dictionary<Obj, FnOnDeleteObject>();

        /// <summary>
        /// A device is only recorded here, so that OnDeleteDevice runs after removal through
        /// ObjectDeleted. An agent removes its device at once, but only when no other agent still
        /// owns it. For example, a device owned by agents A and B survives A's deletion and is
        /// removed when B goes.
        /// </summary>
        private void BeforeObjectDelete(Obj node) {
            if(node.Definition.IsDevice()) {
                _objectsForDelete[node] = OnDeleteDevice;
                return;
            }
            if(node.Definition.IsAgent()) {
                Obj dev = node.DeviceForAgent();
                if(dev != null) {
                    if(!dev.Owners.Where(o => o != node && o.Definition.IsAgent()).Any()) {
                        FAddressSpace.RemoveObject(dev);
                    }
                }
            }
        }

        /// <summary>
        /// Runs the callback that BeforeObjectDelete recorded and then drops the entry, so each
        /// recorded deletion fires at most once.
        /// </summary>
        private void ObjectDeleted(Obj parent, Obj node) {
            if(_objectsForDelete.ContainsKey(node)) {
                _objectsForDelete[node](parent, node);
                _objectsForDelete.Remove(node);
            }
        }

        /// <summary>
        /// Agent owners are copied into a list first, so the loop does not enumerate the device's
        /// owner collection while removals run.
        /// </summary>
        private void OnDeleteDevice(Obj parent, Obj obj) {
            List<Obj> tmp = new List<Obj>();
            tmp.AddRange(obj.Owners.Where(o => o.Definition.IsAgent()));
            foreach(Obj o in tmp) {
                FAddressSpace.RemoveObject(o);
            }
            tmp.Clear();
        }

        /// <summary>
        /// Registered in the link table for the point–agent pair, but takes no action.
        /// </summary>
        private void LinkedPointAndAgent(Obj parent, Obj agent) {
        }

        /// <summary>
        /// Sets the base-class flag for reserve channels and makes sure the parent has a config
        /// server.
        /// </summary>
        private void LinkedServerAndChannel(Obj parent, Obj channel) {
            _isNeedRefreshReserveChannelsProp = true;
            AddObjectConfigServer(parent);
        }

        /// <summary>
        /// Acts only when the node has no server yet. It then inserts the first config-server tag
        /// definition that the node's rules allow, with number 1.
        /// </summary>
        private void AddObjectConfigServer(Obj node) {
            if(node.GetServer() == null) {
                IObjectRelation rel = FunctDictionary.FirstRelationByTypeSubType(node, ObjectType.Tag, ObjectSubtype.Tag_ConfigServer);
                if(rel != null) {
                    TalsatorInsertNewNode(node, rel.Object, 1);
                }
            }
        }

        /// <summary>
        /// A device linked under an object that waits for agents gets an agent there, and is then
        /// hung at its physical location. If that location can't be found, it throws. The result of
        /// CreateAgent is not checked here.
        /// </summary>
        private void LinkedObjectWaitingAgentsAndDevice(Obj parent, Obj device) {
            CreateAgent(parent, device);
            if(AddToExternalDevices(parent, device) == null) {
                throw new Internal.TLException("Не удалось добавить объект во внешние устройства", device);
            }
        }

        /// <summary>
        /// The device is the first child of the parent whose definition appears among the device
        /// definitions that the agent's definition relates to. With no such child, the method
        /// returns without linking anything.
        /// </summary>
        private void LinkedObjectWaitingAgentsAndAgent(Obj parent, Obj agent) {
            Def[] deviceDefinitions = agent.Definition.Relations.Where(r => r.Object.IsDevice()).Select(r => r.Object).ToArray();
            Obj device = parent.Children.FirstOrDefault(o => deviceDefinitions.Contains(o.Definition));
            if(device == null) {
                return;
            }
            CreateAgentSubObjects(agent, device);
            if(AddToExternalDevices(parent, device) == null) {
                throw new Internal.TLException("Не удалось добавить объект во внешние устройства", device);
            }
        }

        /// <summary>
        /// Makes the agent own the device through an OwnedByAgent link. An existing link from agent
        /// to device is reused and retyped, not duplicated.
        /// </summary>
        private void CreateAgentSubObjects(Obj agent, Obj device) {
            //Перевязка потомков устройства к представителю
            SimpleLinkObjects(agent, device, Relation.OwnedByAgent);
        }

        /// <summary>
        /// Works through the agent definition's relations. OwnedByRequirePropagate makes the agent
        /// own each device child of that definition. OwnedByToCreate with a positive RequiredCount
        /// inserts numbers 1..RequiredCount that are still free. If the device has no rule for that
        /// definition, the agent's existing child loses the agent as owner instead.
        /// </summary>
        private void LinkedAgentAndDevice(Obj agent, Obj device) {
            foreach(IObjectRelation rp in agent.Definition.Relations) {
                if(rp.Type == Relation.OwnedByRequirePropagate) {
                    IObjectRelation rel = rp;
                    foreach(Obj child in device.Children.Where(child => rel.Object == child.Definition)) {
                        SimpleLinkObjects(agent, child, Relation.OwnedByAgent);
                    }
                } else if(rp.Type == Relation.OwnedByToCreate) {
                    if(rp.RequiredCount > 0) {
                        if(FunctDictionary.FirstRelationByObjectDefinition(device, rp.Object) == null) {
                            Obj child = FunctFinders.FindChildByDefinition(agent, rp.Object, 0);
                            if(child != null) {
                                child.RemoveOwner(agent);
                            }
                        } else {
                            for(int number = 1; number <= rp.RequiredCount; number++) {
                                // GetUnicalNode returns the number itself only when it is free,
                                // and -2 or -4 otherwise. With RequiredCount 2 and number 1
                                // already used, only number 2 is inserted.
                                if(GetUnicalNode(agent, rp.Object, number) > 0) {
                                    TalsatorInsertNewNode(agent, rp.Object, number);
                                }
                            }
                        }
                    }
                }
            }
            // Station-config agents get their channel links rebuilt through Model.Controller.
            if(agent.EqualType(ObjectType.StationConfig)) {
                Model.Controller controller =  new Model.Controller(agent);
                controller.RelinkChannels();
            }
            // For Device-type devices, the directory named by GetNameDirKP for the agent is
            // created if it is missing.
            if(device.EqualType(ObjectType.Device)) {
                string dir = FunctController.GetNameDirKP(agent);
                if(!Directory.Exists(dir)) {
                    Directory.CreateDirectory(dir);
                }
            }
        }

        /// <summary>
        /// Удаляем все временные связи, а если родитель логический канал, то и связь с потомком
        /// </summary>
        private static void DeleteTemporaryLinks(IAddressSpaceCommon addressSpace, Obj parent, Obj child) {
            // Links are gathered first and removed afterwards, so parent.Links is not changed
            // while it is being enumerated. Links already deleted are skipped.
            List<ILink> lls = new List<ILink>();
            foreach(ILink l in parent.Links) {
                if(l.IsDeleted()) continue;
                if(l.Relation == Relation.Temporary) {
                    lls.Add(l);
                    continue;
                }
                if(l.To == child && parent.IsLogicalChannel()) {
                    lls.Add(l);
                    continue;
                }
            }
            foreach(ILink l in lls) {
                addressSpace.RemoveLink(l);
            }
        }

        /// <summary>
        /// Returns the location used, or null after a warning. Both linked-object reactions throw
        /// on null. The device gets an OwnedBy link unless one of OwnedBy or OwnedByAgent already
        /// exists; another relation, such as Temporary, is retyped to OwnedBy. The parent's
        /// temporary links are then removed.
        /// </summary>
        private Obj AddToExternalDevices(Obj parent, Obj device) {
            //поиск потомка для вешения устройства.
            Obj ed = GetPhisicalLocate(parent, device.Definition);
            if(ed == null) {
                OutWarning("Отсутствует объект \"Внешние устройства\"", device);
            } else {
                ILink previousLink = device.GetIncomingLinkFrom(ed);
                if((previousLink == null) || ((previousLink.Relation != Relation.OwnedByAgent) && previousLink.Relation != Relation.OwnedBy)) {
                    SimpleLinkObjects(ed, device, Relation.OwnedBy);
                }
                DeleteTemporaryLinks(_coreProp.AddressSpace, parent, device);
            }
            return ed;
        }

        /// <summary>
        /// создадим представителя для объекта
        /// </summary>
        /// <param name="logicChannel">Логический канал</param>
        /// <param name="device">Устройство для которого создается представитель</param>
        protected Obj CreateAgent(Obj logicChannel, Obj device, bool checkLimit = true) {
            // The agent definition is picked from the device and the channel, and the agent takes
            // the device's number. PauseReactorProperty stays true from insertion until the name,
            // description and ownership link are set. With checkLimit false, insertion goes
            // through ForceWithoutLimit.
            Def agentDef = FunctDictionary.DefinitionAgentForDevice(device, logicChannel);
            if(agentDef == null) {
                OutError("Отсутствует объект представитель для объекта", device);
                return null;
            }
            PauseReactorProperty = true;
            Obj agent = checkLimit ? TalsatorInsertNewNode(logicChannel, agentDef, device.GetNumber()) : TalsatorInsertNewNodeWithoutLimit(logicChannel, agentDef, device.GetNumber());
            if(agent == null) {
                OutError("Представитель не создан для объекта", device);
            } else {
                agent.Name = device.Name;
                agent.Description = device.Description;
                //Перевязка потомков устройства к представителю
                CreateAgentSubObjects(agent, device);
            }
            PauseReactorProperty = false;
            return agent;
        }

        /// <summary>
        /// Inserts with the address space's default insert type, which includes its count limits.
        /// </summary>
        protected Obj TalsatorInsertNewNode(Obj parent, Def def, int number = 1) {
            return FAddressSpace.AddObject(parent, def, number, true);
        }

        /// <summary>
        /// Same insertion, but with ForceWithoutLimit.
        /// </summary>
        protected Obj TalsatorInsertNewNodeWithoutLimit(Obj parent, Def def, int number = 1) {
            return FAddressSpace.AddObject(parent, def, number, true, TLTypeInsert.ForceWithoutLimit);
        }

        /// <summary>
        /// Получить объект куда надо вешать данное устройство, представителей не получится
        /// </summary>
        public Obj GetPhisicalLocate(Obj owner, Grid.IObjectDefinition def) {
            Obj ed = owner;
            if(def.IsDevice()) {
                if(def.CheckTag(TagID.ExternalDevices)) {
                    ed = GetExternalDevices(owner);
                } else {
                    if(def.CheckTag(TagID.MainModule)) {
                        return GetExternalModules(owner) ?? owner;
                    }
                    if(PairObjects.IsObjectWaitingAgents(owner)) {
                        ed = GetExternalDevices(owner);
                    }
                }
            }
            return ed ?? GetExternalDevices(owner);
        }

        /// <summary>
        /// Lookup order is: the cache, the root's existing external-devices object, a new one
        /// created from the root's ExternalDevices_Add rule, then a new config server. Only a
        /// non-null result is cached. Otherwise the parent itself is returned.
        /// </summary>
        private Obj GetExternalDevices(Obj parent) {
            if(_externalDevices != null) return _externalDevices;
            Obj root = parent.GetRoot();
            if(root != null) {
                _externalDevices = Functions.GetExternalDevicesForServer(root);
                if(_externalDevices == null) {
                    _externalDevices = CreateExternalDevices(root) ?? CreateServer(root);
                }
            }
            return _externalDevices ?? parent;
        }

        /// <summary>
        /// Returns null when the parent has no device, and GetPhisicalLocate then falls back to the
        /// owner.
        /// </summary>
        private Obj GetExternalModules(Obj parent) {
            Obj dev = parent.GetDevice();
            if(dev != null) {
                Obj set = dev.GetEquipmentSet();
                //Set нет, если контроллер импортирован из полной конфигурации КМ
                if(set != null) {
                    dev = set;
                }
            }
            return dev;
        }

        private Obj CreateExternalDevices(Obj owner) {
            IObjectRelation rel = FunctDictionary.FirstRelationByTag(owner, TagID.ExternalDevices_Add);
            if(rel == null) {
                return null;
            }
            return TalsatorInsertNewNode(owner, rel.Object);
        }

        private Obj CreateServer(Obj root) {
            IObjectRelation rel = FunctDictionary.FirstRelationByTypeSubType(root, ObjectType.Tag, ObjectSubtype.Tag_ConfigServer);
            if(rel == null) {
                return null;
            }
            return TalsatorInsertNewNode(root, rel.Object);
        }

        /// <summary>
        /// An object tagged ProtocolContainerDayTag can only keep its own definition. For devices,
        /// agents and units, a static DevicesType property supplies the choices: every dictionary
        /// definition whose ID, written with the invariant culture, matches an enum value. Without
        /// that property, the choices are the parent rules of the same type that are not hidden,
        /// plus the current definition. Any other node gets an empty list.
        /// </summary>
        public IList<IObjectDefinition> GetChangeObjectTypes(IObject parent, IObject node) {
            List<IObjectDefinition> ls = new List<IObjectDefinition>();
            if(node.CheckTag(TagID.ProtocolContainerDayTag)) {
                ls.Add(node.Definition);
            } else if(node.Definition.IsDevice() || node.Definition.IsAgent() || node.EqualType(ObjectType.Unit)) {
                IPropertyDefinition propTypes = node.PropertyStaticByType(PropertyType.DevicesType);
                if(propTypes != null) {
                    ls = FAddressSpace.Dictionary.Objects.Where(o => propTypes.ValueEnum.Values.Any(e => e.Value == o.ID.ToString(CultureInfo.InvariantCulture))).ToList();
                } else {
                    // Agents and units are checked through their device, but still against the
                    // original parent's rules.
                    Obj dev = node.GetDevice();
                    if(dev != null) {
                        node = dev;
                    }
                    IObjectRelation rel = GetIncludeRule(parent.Definition, node.Definition);
                    if(rel != null) {
                        ls = parent.Definition.Relations.Where(o => o.Object.Type == node.Definition.Type && (o.Object.ID == node.Definition.ID || !o.Object.CheckTag(TagID.HideObject))).Select(o => o.Object).ToList();
                    }
                }
            }
            return ls;
        }

        /// <summary>
        /// Devices are replaced directly. Equipment sets and station configs replace their
        /// underlying device, and the result is the new agent that sits under the same parent, or
        /// any agent of the new device. Other objects are cloned and the original is removed only
        /// when the clone succeeds. asNewObject passes -1 instead of the current number.
        /// </summary>
        public Obj ChangeObjectType(Obj node, IObjectDefinition def, bool asNewObject = false) {
            Obj result = null;
            Obj parent = node.Parent;
            if(node.Definition.IsDevice()) {
                result = ReplaceDevice(node, def, asNewObject ? -1 : node.GetNumber());
            } else if(node.Definition.Type == ObjectType.EquipmentSet || node.Definition.Type == ObjectType.StationConfig) {
                Obj dev = null;
                if(node.Definition.Type == ObjectType.EquipmentSet) {
                    dev = node.GetDevice();
                } else {
                    dev = node.GetDeviceController();
                }
                if(dev != null) {
                    Obj newDev = ReplaceDevice(dev, def, asNewObject ? -1 : dev.GetNumber());
                    if(newDev != null) {
                        if(parent != null) {
                            foreach(Obj agent in newDev.Owners) {
                                if(parent.Children.Any(o => o == agent)) {
                                    result = agent;
                                    break;
                                }
                            }
                        }
                        if(result == null) {
                            result = newDev.AgentForDevice();
                        }
                    }
                }
            } else {
                result = CloneWithNewDefinitionObject(node, def, asNewObject ? -1 : node.GetNumber());
                if(result != null) {
                    FAddressSpace.RemoveObject(node);
                }
            }
            if(result == null) {
                OutError("Смена типа не удалась", node);
            }
            return result;
        }

        /// <summary>
        /// Empty hook. ReplaceDevice passes it the objects and properties of whichever side it
        /// discards: the sources on success and the copies on failure.
        /// </summary>
        protected virtual void ClearInfo(IEnumerable<Obj> objs, IEnumerable<Prop> props) {
        }

        /// <summary>
        /// Empty hook, called for every destination property that finds a source property of the
        /// same type.
        /// </summary>
        protected virtual void CopyInfoProperty(Prop dest, Prop src) {
        }

        /// <summary>
        /// Empty hook, called first for every copied destination object.
        /// </summary>
        protected virtual void CopyInfoObject(Obj dest, Obj src) {
        }

        /// <summary>
        /// Maps each copied property to its source. CopyInfoObjectAndProp fills it, and
        /// ReplaceDevice clears it on entry and reads it.
        /// </summary>
        private readonly Dictionary<Prop, Prop> _propReplaceOpc = new Dictionary<Prop, Prop>();
        /// <summary>
        /// Maps each copied object to its source, kept the same way as the property map.
        /// </summary>
        private readonly Dictionary<Obj, Obj> _objReplaceOpc = new Dictionary<Obj, Obj>();

        /// <summary>
        /// Returns null when the definition is unchanged, when the device has no agents, or when
        /// the first agent's parent is not a logical channel. Each old agent gets a new agent on
        /// the same channel, created without limits and given the old content and name. If any
        /// agent fails, everything new is removed and null is returned. Otherwise the old agents
        /// and the old device are removed.
        /// </summary>
        private Obj ReplaceDevice(Obj oldDevice, IObjectDefinition newDefinition, int newNumber) {
            _objReplaceOpc.Clear();
            _propReplaceOpc.Clear();
            if(oldDevice.Definition == newDefinition) {
                return null;
            }
            Obj[] oldAgents = oldDevice.Owners.Where(o => o.Definition.IsAgent()).ToArray();
            Obj oldAgent = oldAgents.FirstOrDefault();
            if(oldAgent == null || !oldAgent.Parent.IsLogicalChannel()) {
                return null;
            }
            Obj newDevice = CloneWithNewDefinitionObject(oldDevice, newDefinition, newNumber);
            if(newDevice == null) {
                return null;
            }
            bool changedOk = true;
            List<Obj> newAgents = new List<Obj>();
            foreach(Obj oldA in oldAgents) {
                if(oldA == null) continue;
                Obj newAgent = CreateAgent(oldA.Parent, newDevice, false);
                if(newAgent == null) {
                    changedOk = false;
                    break;
                }
                CopyContentFromObject(newAgent, oldA);
                newAgent.Name = oldA.Name;
                newAgent.Description = oldA.Description;
                newAgents.Add(newAgent);
            }
            if(changedOk) {
                ClearInfo(_objReplaceOpc.Values, _propReplaceOpc.Values);
                foreach(Obj oA in oldAgents) {
                    FAddressSpace.RemoveObject(oA);
                }
                FAddressSpace.RemoveObject(oldDevice);
            } else {
                ClearInfo(_objReplaceOpc.Keys, _propReplaceOpc.Keys);
                foreach(Obj ag in newAgents) {
                    FAddressSpace.RemoveObject(ag);
                }
                FAddressSpace.RemoveObject(newDevice);
                newDevice = null; //ошибка, так как не получилось создать один из представителей
            }
            return newDevice;

        }

        /// <summary>
        /// Passes the library copy helper the source's parent link rather than the source object,
        /// along with callbacks. ReactiveCreateAgent creates agents, the library's AddChild and
        /// AddIncomingLinks add children and links, and CopyInfoObjectAndProp copies values and
        /// records them.
        /// </summary>
        private void CopyContentFromObject(Grid.IObject dest, Grid.IObject src, int levelInstance = 1) {
            Grid.Helpers.CopyObjects.CopyContentFromObject(FAddressSpace,
                                                            dest,
                                                            src.GetParentLink(),
                                                            levelInstance,
                                                            10,
                                                            ReactiveCreateAgent,
                                                            Grid.Helpers.CopyObjects.AddChild,
                                                            Grid.Helpers.CopyObjects.AddIncomingLinks,
                                                            CopyInfoObjectAndProp);
        }

        //для создания представителей на логическом канале при замене устройства

        //создадим представителя для объекта при перевязке объекта
        private Obj ReactiveCreateAgent(IAddressSpaceCommon addressSpace, Grid.IObject logicChannel, Grid.ILink srcLink) {
            Grid.IObject srcChild = srcLink.To;
            Grid.IObject dev = srcChild.GetDevice();
            if(dev == null) {
                return null;
            }
            Grid.IObject agent = CreateAgent(logicChannel, dev, false);
            if(agent != null) {
                agent.Name = srcChild.Name;
                agent.Description = srcChild.Description;
                LinkedAgentAndDevice(agent, dev);
            }
            return agent;
        }

        /// <summary>
        /// The object pair is always recorded. Properties are skipped entirely when the destination
        /// object is tagged NotCopyParameters, and IsHandShaked properties are never copied.
        /// Properties are matched by type. A destination property tagged NotCopyParameters keeps
        /// its value, but is still passed to CopyInfoProperty and recorded. An assignment that
        /// throws is logged with both object names and rethrown.
        /// </summary>
        private void CopyInfoObjectAndProp(Obj dest, Obj src) {
            CopyInfoObject(dest, src);
            _objReplaceOpc[dest] = src;
            if(dest.CheckTag(TagID.NotCopyParameters)) {
                return;
            }
            foreach(Prop srcProp in src.Properties.Where(prop => prop.Definition.Type != PropertyType.IsHandShaked)) {
                Prop destProp = dest.PropertyByType(srcProp.Type());
                if(destProp != null) {
                    if(!destProp.CheckTag(TagID.NotCopyParameters)) {
                        try {
                            destProp.Value = srcProp.Value;
                        } catch(Exception ex) {
                            _log.Error(ex, string.Format("Сбой при копировании значения свойства {0} из объекта {1} в объект {2}, значение = '{3}'", srcProp.Definition.Name, srcProp.Owner.Name, destProp.Owner.Name, srcProp.Value));
                            throw;
                        }
                    }
                    CopyInfoProperty(destProp, srcProp);
                    _propReplaceOpc[destProp] = srcProp;
                }
            }
        }

        /// <summary>
        /// The new definition must have the same type as the source. The clone is inserted next to
        /// the source, under the same parent, with no limit check. The source is left in place, so
        /// callers decide whether to remove it.
        /// </summary>
        internal Obj CloneWithNewDefinitionObject(Grid.IObject srcNode, Grid.IObjectDefinition newDefinition, int newNumber) {
            if(srcNode == null || newDefinition == null || !srcNode.EqualType(newDefinition.Type)) {
                return null;
            }
            _log.Warn("Клонирование объекта " + srcNode + " с новым типом " + newDefinition);
            Grid.IObject newNode = TalsatorInsertNewNodeWithoutLimit(srcNode.Parent, newDefinition, newNumber);
            if(newNode == null) {
                OutError("Создание клона не выполнено", srcNode);
                return null;
            }
            CopyContentFromObject(newNode, srcNode);
            newNode.Name = srcNode.Name;
            newNode.Description = srcNode.Description;
            return newNode;
        }

        /// <summary>
        /// Replaced by the name passed to InitModule, and handed on to the casket singleton.
        /// </summary>
        private string _serverName = "Сервер";
        /// <summary>
        /// Within this class it is only cleared, in ClearCollections.
        /// </summary>
        protected readonly IDictionary<Obj, Obj> _externalBoxing = new Dictionary<Obj, Obj>();

        /// <summary>
        /// The before-delete handler drops the parent argument. The table maps each pair predicate
        /// to the reaction for that kind of link.
        /// </summary>
        public TalriVex() {
            _locker = new LockerClients();
            HandlerObjectDeleted = this.ObjectDeleted;
            HandlerBeforeObjectDelete = (parent, node)=> this.BeforeObjectDelete(node);
            HandlerClearCollections = this.ClearCollections;
            _log.Info("Создание хитрой логики");
            _dictionaryLinkObjects = new Dictionary<FnObjectSelect, FnObjectEvent> {
                {PairObjects.IsLinkedObjectWaitingAgentsAndDevice, LinkedObjectWaitingAgentsAndDevice},
                {PairObjects.IsLinkedObjectWaitingAgentsAndAgent,LinkedObjectWaitingAgentsAndAgent},
                {PairObjects.IsLinkedAgentAndDevice, LinkedAgentAndDevice},
                {PairObjects.IsLinkedServerAndChannel, LinkedServerAndChannel},
                {PairObjects.IsLinkedPointAndAgent, LinkedPointAndAgent}
            };
        }


        /// <summary>
        /// инициализация хитрой логики (загрузка правил для гридов)
        /// </summary>
        /// <param name="talsatorAddressSpace">адресное простраство объектов из конфигурации</param>
        public virtual void Init(IAddressSpaceCommon talsatorAddressSpace, ITLCommonPolicy policy = null) {
            _policy = policy ?? new DefaultCommonPolicy();

            //Создаем модуль
            InitModule("Сервер", talsatorAddressSpace, new ActionProperty());
        }

        /// <summary>
        /// The core properties get the address space and locker before the event subscriptions are
        /// made. FAddressSpace is assigned after the subscriptions. The cast throws if the address
        /// space does not implement IAddressSpaceEventsOld. The casket singleton receives the
        /// address space, this object as its error sink, and the server name.
        /// </summary>
        protected internal void InitModule(string serverName, IAddressSpaceCommon talsatorAddressSpace, ActionProperty coreProp) {

            _log.Info("Настройка хитрой логики");

            _serverName = serverName;

            _coreProp = coreProp;
            _coreProp.AddressSpace = talsatorAddressSpace;
            _coreProp.Locker = _locker;

            ((IAddressSpaceEventsOld)talsatorAddressSpace).BeforeObjectDelete += addressSpaceEvents_BeforeObjectDelete;
            ((IAddressSpaceEventsOld)talsatorAddressSpace).ObjectRemoved += addressSpaceEvents_ObjectDeleted;
            ((IAddressSpaceEventsOld)talsatorAddressSpace).LinkCreated += addressSpaceEvents_LinkCreated;
            ((IAddressSpaceEventsOld)talsatorAddressSpace).ChangesBegin += addressSpaceEvents_ChangeBegin;
            ((IAddressSpaceEventsOld)talsatorAddressSpace).ChangesCompleted += addressSpaceEvents_ChangeEnd;
            ((IAddressSpaceEventsOld)talsatorAddressSpace).LoadingBegin += addressSpaceEvents_LoadingBegin;
            ((IAddressSpaceEventsOld)talsatorAddressSpace).LoadingCompleted += addressSpaceEvents_LoadingCompleted;

            FAddressSpace = talsatorAddressSpace;

            // The constructed object is not kept.
            new RightLogic.VirtualProperties(FAddressSpace);

            Model.Casket casket = InstanceCasket.GetInstance();
            casket.addressSpace = FAddressSpace;
            casket.errors = this;
            casket.serverName = _serverName;

        }

        /// <summary>
        /// ClearCollections runs before the collections are set to null, because it dereferences
        /// them. Any exception is swallowed, including the one a second call raises once
        /// FAddressSpace is null.
        /// </summary>
        public virtual void Dispose() {
            _log.Info("Выгрузка хитрой логики");
            try {
                ((IAddressSpaceEventsOld)FAddressSpace).LinkCreated -= addressSpaceEvents_LinkCreated;
                ((IAddressSpaceEventsOld)FAddressSpace).BeforeObjectDelete -= addressSpaceEvents_BeforeObjectDelete;
                ((IAddressSpaceEventsOld)FAddressSpace).ObjectRemoved -= addressSpaceEvents_ObjectDeleted;
                ((IAddressSpaceEventsOld)FAddressSpace).ChangesBegin -= addressSpaceEvents_ChangeBegin;
                ((IAddressSpaceEventsOld)FAddressSpace).ChangesCompleted -= addressSpaceEvents_ChangeEnd;
                ((IAddressSpaceEventsOld)FAddressSpace).LoadingBegin -= addressSpaceEvents_LoadingBegin;
                ((IAddressSpaceEventsOld)FAddressSpace).LoadingCompleted -= addressSpaceEvents_LoadingCompleted;

                _coreProp.Dispose();
                _coreProp = null;


                ClearCollections();
                _actionsLinkObjects = null;
                _wizardParams = null;
                _externalDevices = null;

                FAddressSpace= null;
                GC.SuppressFinalize(this);
            } catch { }
        }



        /// <summary>
        /// Also installed as HandlerClearCollections. The external-devices cache is not reset here.
        /// </summary>
        protected void ClearCollections() {
            _actionsLinkObjects.Clear();
            _wizardParams.Clear();
            _externalBoxing.Clear();
            _objectsForDelete.Clear();
        }

        /// <summary>
        /// Returns -4 when the owner has no rule for the definition. Otherwise GetNumberObject runs
        /// with permanent and checkLimit both set, so the result is the number itself when it is
        /// free and -2 when it is taken. The error text is discarded.
        /// </summary>
        public int GetUnicalNode(Obj owner, Def def, int number) {
            string error;
            IObjectRelation rel = GetIncludeRule(owner.Definition, def);
            if((rel == null) || (rel.Object == null)) {
                return -4; //не получилось создать такой объект
            }
            Obj parent = owner;
            return GetNumberObject(parent, rel, number, true, true, out error);
        }

        public int InsertNewNode(Obj owner, ref IObjectDefinition def, int number, TLTypeInsert typeInsert, out string name, out string error, out Grid.Relation relType) {
            string formatNumber;
            return InsertNewNode(owner, ref def, number, typeInsert, out name, out error, out relType, out formatNumber);
        }

        /// <param name="typeInsert">Тип вставки \см. TInsertObject</param>
        /// <returns>номер объекта, -2 больше создавать нельзя, -3 нет правила для вставки такого объекта</returns>
        public int InsertNewNode(Obj owner, ref IObjectDefinition def, int number, TLTypeInsert typeInsert, out string name, out string error, out Grid.Relation relType, out string formatNumber) {
            error = "";
            relType = Relation.OwnedBy;
            int numberForName = number;
            while(owner != null) {
                bool checkLimit = true;
                // ForceWithoutLimit is turned into OnlyCreate with limit checking off.
                if(typeInsert == TLTypeInsert.ForceWithoutLimit) {
                    typeInsert = TLTypeInsert.OnlyCreate;
                    checkLimit = false;
                }
                // SpecialReinitInsertObject may create a physical device and may swap def for an
                // agent definition through ref. The policy can skip it, in which case realDevice
                // stays null.
                IObject realDevice = _policy.IgnoreAdding(owner, def, relType) ? null : SpecialReinitInsertObject(owner, ref def, number, typeInsert);
                // Under an external-devices owner, ChangeAgentType only renumbers the device it
                // just created and returns the number unchanged.
                if((typeInsert == TLTypeInsert.ChangeAgentType) && FunctController.IsExternalDevices(owner)) {
                    if(realDevice != null) {
                        realDevice.SetNumber(number);
                    } else {
                        break;
                    }
                    break;
                }
                IObjectRelation rel = GetIncludeRule(owner.Definition, def);
                if((rel == null) || (rel.Object == null)) {
                    number = -3;
                    break; //не получилось создать такой объект
                }
                // Relations within the dictionary-information range are reported to the caller as
                // OwnedBy.
                if((rel.Type >= Relation.DictionaryInformationBegin) && (rel.Type <= Relation.DictionaryInformationEnd)) {
                    relType = Relation.OwnedBy;
                } else {
                    relType = rel.Type;
                }
                //не проверять лимит для УСО модуля
                bool isModule = (typeInsert == TLTypeInsert.ChangeAgentType) && number > 0;
                // A positive number with ChangeAgentType counts as permanent, so GetNumberObject
                // accepts only that exact number.
                number = GetNumberObject(owner, rel, number, isModule, checkLimit, out error);
                // When a physical device was created and the number is above 1, the two numbers
                // are aligned. An equipment set pushes its number onto the device, and a station
                // config takes the device's number.
                if(realDevice != null && number > 1) {
                    if(def.Type == ObjectType.EquipmentSet) {
                        realDevice.SetNumber(number);
                    } else if(def.Type == ObjectType.StationConfig) {
                        number = realDevice.GetNumber();
                    }
                }
                // The -3 that GetNumberObject returns for a skipped relation is reported here as
                // -2. -1, which means no number, passes through.
                if(number < -1) {
                    number = -2; //больше создавать нельзя
                }
                numberForName = rel.NoNumberInName ? -1 : number;
                break;
            }
            name = _policy.NameObject(def, numberForName);
            formatNumber = _policy.FormatNumber(def, numberForName);
            return number;
        }

        /// <summary>
        /// Специальная обработка при перевязке объекта
        /// </summary>
        /// <param name="owner">Владелец </param>
        /// <param name="def">Ссылка на создаваемое определение</param>
        /// <param name="number">Номер который будет присвоен создаваемому объекту</param>
        /// <param name="typeInsert">Тип вставки</param>
        private Obj SpecialReinitInsertObject(Obj owner, ref IObjectDefinition def, int number, TLTypeInsert typeInsert) {
            Obj result = null;
            if(PairObjects.IsObjectWaitingAgents(owner)) {
                //Для ТУ, ТС, сводных форматок, нужен родитель на физическом местоположении устройства
                if(typeInsert == TLTypeInsert.OnlyCreate && def.IsDevice()) {
                    result = CreatePhisicalDevice(owner, def, number, TLTypeInsert.Force);
                    IObjectDefinition defAgent = FunctDictionary.DefinitionAgentForDevice(def, owner.Definition);
                    if(defAgent != null) {
                        def = defAgent;
                    }
                } else if(!((typeInsert == TLTypeInsert.ChangeAgentType) && def.IsDevice())) {
                    if((typeInsert == TLTypeInsert.ChangeAgentType) && def.IsAgent()) {
                        IObjectDefinition defDevice = FunctDictionary.DefinitionDeviceForAgent(def, owner.Definition);
                        if(defDevice != null) {
                            result = CreatePhisicalDevice(owner, defDevice, number, TLTypeInsert.ChangeAgentType);
                        }
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// The owner gets a Temporary link to the new device. AddToExternalDevices later removes
        /// the owner's temporary links through DeleteTemporaryLinks.
        /// </summary>
        private Obj CreatePhisicalDevice(Obj owner, Def defDevice, int number, TLTypeInsert typeInsert) {
            Obj ownerPhisicalDevice = GetPhisicalLocate(owner, defDevice);
            Obj realDevice = FAddressSpace.AddObject(ownerPhisicalDevice, defDevice, number, true, typeInsert);
            if(realDevice != null) {
                SimpleLinkObjects(owner, realDevice, Relation.Temporary);
            }
            return realDevice;
        }

        /// <summary>
        /// Разрешенное количество объектов для создания
        /// </summary>
        /// <param name="parent">Родительский узел</param>
        /// <returns>Номер объекта или: -1 без номера, -2 уже создано, -3 объекты нельзя создавать</returns>
        protected int GetNumberObject(Obj parent, IObjectRelation rel, int beginNumber, bool permanent, bool checkLimit, out string error) {
            error = "";
            Def def = rel.Object;
            // A fixed OPC number or a permanent request always has its limit checked.
            if(permanent || (def.OPCNumber != null)) {
                checkLimit = true;
            }
            if(IsSkipRelation(rel)) {
                error = OutInfo(PrefixGetNumber(parent, def, beginNumber, permanent) + "[объекты нельзя создавать]");
                return -3;
            }
            // A rule with group -1 gives objects without a number.
            if(rel.GroupID == -1) {
                return -1;
            }
            int minNumber = rel.MinNumber;
            int maxNumber = rel.MaxNumber;
            if(!permanent) {
                // A start outside min..max is moved to the minimum. A start of zero or below also
                // switches limit checking on.
                if(beginNumber < minNumber || beginNumber > maxNumber) {
                    if(beginNumber <= 0) {
                        checkLimit = true;
                    }
                    beginNumber = minNumber; //если указатель на границе диапазона или указатель на ноль, то возьмем минимальный
                }
            }
            //номер начала поиска свободного номера
            int number = beginNumber;
            if(checkLimit && !def.CheckTag(TagID.UnlimitedObject)) {
                HashSet<int> used = UsedNumbers(parent, rel, beginNumber, permanent, out error);
                if(def.OPCNumber != null) {
                    if(used.Contains(def.OPCNumber.Value)) {
                        error = OutInfo(PrefixGetNumber(parent, def, beginNumber, permanent) + "[превышено максимальное количество объектов этого типа]");
                        return -2;
                    }
                    return def.OPCNumber.Value;
                }
                // A permanent request with a negative number fails only when the used count has
                // reached the maximum. Otherwise the negative number itself is returned.
                if(permanent && beginNumber < 0) {
                    if(used.Count >= maxNumber) {
                        error = OutInfo(PrefixGetNumber(parent, def, beginNumber, permanent) + "[превышено максимальное количество объектов этого типа]");
                        return -2;
                    }
                } else {
                    while(used.Contains(number)) {
                        if(permanent) {
                            return -2;
                        }
                        number++;
                    }
                    if(number > maxNumber) {
                        // A search that started at or below the minimum has already covered the
                        // whole range, so there is nothing to wrap to.
                        if(beginNumber <= minNumber) {
                            error = OutInfo(PrefixGetNumber(parent, def, beginNumber, permanent) + "[превышено максимальное количество объектов этого типа]");
                            return -2;
                        }
                        number = minNumber;
                        for(; used.Contains(number); number++) {
                        }
                        // Past the start, every number below the start is also used, so the range
                        // is full.
                        if(number > beginNumber) {
                            error = OutInfo(PrefixGetNumber(parent, def, beginNumber, permanent) + "[превышено максимальное количество объектов этого типа]");
                            return -2;
                        }
                    }
                }
            }
            return number; //повезло, можно создавать объект с этим номером
        }

        /// <summary>
        /// можно ли создавать объект
        /// </summary>
        /// <param name="rel">правило</param>
        /// <returns>да / нет</returns>
        protected static bool IsSkipRelation(IObjectRelation rel) {
            return (rel.LimitCount <= 0) || rel.Type == Relation.OwnedByReserved;
        }

        /// <summary>
        /// Номера уже созданных объектов
        /// </summary>
        /// <param name="parent">Родительские узел</param>
        private HashSet<int> UsedNumbers(Obj parent, IObjectRelation relObject, int beginNumber, bool permanent, out string error) {
            HashSet<int> result = new HashSet<int>();
            result = UsedNumbersAndDevices(parent, beginNumber, permanent, out error, relObject);
            if(relObject.MinSkipNumber != -1 && relObject.MaxSkipNumber != -1) {
                for(int i = relObject.MinSkipNumber; i <= relObject.MaxSkipNumber; i++) {
                    result.Add(i);
                }
            }
            return result;
        }

        /// <summary>
        /// Номера уже созданных объектов
        /// </summary>
        /// <param name="parent">Родительские узел</param>
        /// <param name="relObject">Правило для поиска номеров объекта</param>
        /// <param name="devices">Устройства с номерами</param>
        private HashSet<int> UsedNumbersAndDevices(Obj parent, int beginNumber, bool permanent, out string error, IObjectRelation relObject, Dictionary<Obj, int> devices = null) {
            HashSet<int> result = new HashSet<int>();
            int groupID = relObject.GroupID;
            Def defObject = relObject.Object;
            error = "";
            foreach(Obj child in parent.Children) {
                if(child == null) {
                    error = OutError(PrefixGetNumber(parent, defObject, beginNumber, permanent) + "[попался потеряный потомок]");
                    continue;
                }
                if(groupID == 0 || groupID == 20000) {
                    if(child.Definition != defObject) {
                        continue;
                    }
                } else {
                    IObjectRelation relChild = GetIncludeRule(parent.Definition, child.Definition);
                    if(relChild == null) {
                        error = OutError(PrefixGetNumber(parent, child.Definition, beginNumber, permanent) + "[не найден такой тип связи к родителю]");
                        continue;
                    }
                    if(relChild.GroupID != groupID) {
                        continue;
                    }
                }
                int number = child.GetNumber();
                // Group 30000 also reserves a paired number: 5 blocks 305, and 312 blocks 12.
                if(groupID == 30000) {
                    result.Add(number >= 300 ? number % 100 : number + 300);
                }
                result.Add(number);
                if(devices != null) {
                    devices.Add(child, number);
                }
            }
            return result;
        }

        /// <summary>
        /// Простое связывание объектов (объект связывания из другого объекта).
        /// </summary>
        /// <param name="parent">Объект источника связей.</param>
        /// <param name="child">Объект назначения связи.</param>
        /// <param name="relation">Relation.OwnedBy - устройство с привязкой(папка имяУстройства.KP), и связывание дополнительно в канале, Relation.Temporary удалить временную</param>
        private void SimpleLinkObjects(Obj parent, Obj child, Grid.Relation relation) {
            ILink existingLink = child.GetIncomingLinkFrom(parent);
            if(existingLink != null) {
                if(existingLink.Relation != relation) {
                    existingLink.Relation = relation;
                }
            } else {
                FAddressSpace.AddLink(parent, child, relation);
            }
        }

        /// <summary>
        /// Добавление подтипа
        /// </summary>
        /// <param name="def">Объект конфигурации для которого требуется получить подтип.</param>
        private string PrefixSubType(Def def) {
            return " (" + def.SubType.ID + ") ";
        }

        /// <summary>
        /// Префикс сообщения логгера для объекта
        /// </summary>
        private string PrefixGetNumber(Obj parent, Def def, int beginNumber, bool permanent) {
            return "{GetNumber}   " + Internal.OutToString.Object(parent) + "[" + def.ID + "] " + def.Name + PrefixSubType(def) + " =" + beginNumber + (permanent ? " " : ".. ");
        }
    }

}
