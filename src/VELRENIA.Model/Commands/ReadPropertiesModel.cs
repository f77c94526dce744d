/*
 * Builds read commands for agents and groups them into one DeviceCommandSequence per agent. The
 * properties come from a source chosen by the constructor: a prepared per-object dictionary, DLMS
 * codes resolved on each agent's device, or a read-all mode whose base part picks the property set
 * and whose flags filter it. Every source passes through BuildReadCommands, which drops properties
 * without a CID or failing CheckCurrentUser. It also sends event logs marked NotForGet to a
 * selective get and, in read-all mode, appends a dynamic get for the association object.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Grid;
using VELRENIA.Model.DLMS;
using VELRENIA.Utils;
using Sandbox;

namespace VELRENIA.Model.Commands
{

    /// <summary> Создает команды чтения для заданных объектов на основе параметров. </summary>
    public class ReadPropertiesModel :ICommandsPreparatorModel
    {
        #region Properties

        /// <summary> Объекты из которых заранее создается список свойств. Если объекты не указаны - список свойств формируется согласно параметрам </summary>
        public Dictionary<IObjectBase, IEnumerable<IPropertyBase>> CustomProperties;
        private readonly IEnumerable<IObjectBase> _agents;
        /// <summary>
        /// Null unless a mode is passed in. A non-null value makes BuildReadCommands append the
        /// association dynamic get for every agent it handles, including agents from
        /// CustomProperties.
        /// </summary>
        private readonly ReadAllPropertiesMode? _readAllMode;
        private readonly IEnumerable<String> _dlmsCodes;
        private readonly bool _skipGoodProps;
        #endregion

        #region Constructors
        /// <summary> Создает команды для свойств основного канала объекта по кодам </summary>
        public ReadPropertiesModel(IEnumerable<IObjectBase> agents, IEnumerable<String> dlmsCodes, bool skipGoodProps = false)
        {
            _agents = agents;
            _dlmsCodes = dlmsCodes;
            _skipGoodProps = skipGoodProps;
        }

        /// <summary> Создает команды на основе заранее заготовленного списка свойств </summary>
        public ReadPropertiesModel(Dictionary<IObjectBase, IEnumerable<IPropertyBase>> properties, ReadAllPropertiesMode? readAllMode = null)
        {
            CustomProperties = properties;
            _readAllMode = readAllMode;
        }

        /// <summary> Создает команды на основе режима чтения всех свойств </summary>
        public ReadPropertiesModel(IEnumerable<IObjectBase> agents, ReadAllPropertiesMode readAllMode)
        {
            _agents = agents;
            _readAllMode = readAllMode;
        }
        #endregion

        /// <summary> Создает необходимые команды для основного канала объекта opc-агента по переданным кодам </summary>
        public IEnumerable<DeviceCommand> GetCommands(SandboxConnectionEx sandboxConnection)
        {
            var commands = new List<DeviceCommand>();

            // Custom properties go first, then code-based or mode-based ones, and both append to
            // one flat list before grouping.
            FillByCustomProperties(sandboxConnection, commands);

            FillByDlmsCodes(sandboxConnection, commands);

            // GroupBy keeps agents in first-seen order, so an agent fed by both sources gets a
            // single sequence with its commands in append order. The result is a deferred query,
            // so each enumeration creates new sequence objects.
            return commands.GroupBy(c => c.Agent)
                           .Select(gr => new DeviceCommandSequence(sandboxConnection, gr.Key, gr));
        }

        private void FillByCustomProperties(SandboxConnectionEx sandboxConnection, List<DeviceCommand> commands)
        {
            if (CustomProperties == null)
                return;
            foreach (var item in CustomProperties)
                commands.AddRange(BuildReadCommands(item.Key, item.Value, sandboxConnection));
        }

        private void FillByDlmsCodes(SandboxConnectionEx sandboxConnection, List<DeviceCommand> commands)
        {
            // ReadAll handles the read-all mode itself and returns true, which keeps the
            // code-based loop from running.
            if (_agents == null || ReadAll(sandboxConnection, commands)) 
                return;

            foreach (var agent in _agents)
            {
                var device = agent.DeviceForAgent();
                // Codes with no matching property on the device are dropped without error.
                var properties = _dlmsCodes.Select(code => device.PropertyWithDLMSCode(code)).Where(p => p != null);
                if (_skipGoodProps)
                    properties = properties.Where(p => p.Quality != Quality.Good);
                commands.AddRange(BuildReadCommands(agent, properties, sandboxConnection));
            }
        }

        private bool ReadAll(SandboxConnectionEx sandboxConnection, List<DeviceCommand> commands)
        {
            // Read-all applies only when no codes were given and a mode was. Otherwise the
            // code-based path runs.
            if (_dlmsCodes != null || _readAllMode == null)
                return false;

            foreach (var agent in _agents)
            {
                var device = agent.DeviceForAgent();
                if (device == null)
                    continue;

                var properties = GetReadAllProperties(device, agent);
                if (properties != null)
                    commands.AddRange(BuildReadCommands(agent, properties, sandboxConnection));
            }
            return true;
        }

        protected virtual IEnumerable<IPropertyBase> GetReadAllProperties(IObjectBase device, IObjectBase agent)
        {
            // ReadAll calls this only after checking that _readAllMode is set, so Value does not
            // throw here.
            ReadAllPropertiesMode mode = _readAllMode.Value;
            IEnumerable<IPropertyBase> properties = null;
            // The mask keeps the base part of the mode, and the remaining bits are filter flags
            // applied below. For example, Config combined with SkipGood selects the Config case
            // and then drops Good properties. A base value that matches no case leaves properties
            // null, so the agent gets no commands at all.
            switch (mode & ReadAllPropertiesMode.BaseDescription)
            {
                case ReadAllPropertiesMode.AllDeviceProperties:
                    properties = device.Properties.Concat(SubobjectsProperties(device));
                    break;
                case ReadAllPropertiesMode.Config:
                    var config = device.FindChildByTag(TagsEx.Config, 1);
                    if (config == null)
                        return null;
                    properties = config.Properties.Concat(SubobjectsProperties(config));
                    break;
                case ReadAllPropertiesMode.Template:
                    properties = agent.TemplateProperties(agent);
                    break;
            }
            if (properties == null)
                return null;
            // The filters stack lazily, so several flags can combine and each one narrows the
            // previous result.
            if (mode.HasFlag(ReadAllPropertiesMode.SkipGood))
                properties = properties.Where(p => p.Quality != Quality.Good);
            if (mode.HasFlag(ReadAllPropertiesMode.SkipLastKnown))
                properties = properties.Where(p => p.Quality != Quality.LastKnown);
            // This removes NotForGet properties before BuildReadCommands could route event logs to
            // a selective get.
            if (mode.HasFlag(ReadAllPropertiesMode.SkipNotForGet))
                properties = properties.Where(p => !p.ProtocolSpecification("DLMS_META").Contains("NotForGet"));
            if (mode.HasFlag(ReadAllPropertiesMode.OnlyUncertain))
                properties = properties.Where(p => p.Quality.IsUncertain());
            return properties;
        }

        private IEnumerable<IPropertyBase> SubobjectsProperties(IObjectBase device)
        {
            // Recurses lazily and depth-first: each child's properties come before those of its
            // own children.
            return device.Children().SelectMany(ch => ch.Properties.Concat(SubobjectsProperties(ch)));
        }

        private IEnumerable<DeviceCommand> BuildReadCommands(IObjectBase agent, IEnumerable<IPropertyBase> properties, SandboxConnectionEx sandboxConnection)
        {
            var commands =  new List<DeviceCommand>();
            var dynamicGetProperties = new List<IPropertyBase>();
            var selectiveGetProperties = new List<IPropertyBase>();
            foreach (var p in properties.Where(p=>p.CheckCurrentUser(agent)))
            {
                // DLMSSpecAttribute defaults to 0, so a property with a missing or zero CID is
                // never read.
                if (p.DLMSSpecAttribute("CID", 0) == 0) continue;
                // Only event-log properties marked NotForGet go to the selective get. All others,
                // including other NotForGet properties, go to the ordinary get.
                if (p.ProtocolSpecification("DLMS_META").Contains("NotForGet") &&
                    p.Definition.Type == PropertyTypes.DLMS_PROPERTY_EVENTS_LOG)
                    selectiveGetProperties.Add(p);
                else
                    dynamicGetProperties.Add(p);
            }
            // Empty lists produce no command, so an agent with nothing readable contributes only
            // the dynamic get, if there is one.
            if (selectiveGetProperties.Count != 0)
                commands.Add(new DeviceSelectiveGetCommand(sandboxConnection, agent, agent.GetDevice(), selectiveGetProperties));
            if (dynamicGetProperties.Count != 0)
                commands.Add(new DeviceGetCommand(sandboxConnection, agent, agent.GetDevice(), dynamicGetProperties));
            
            if (_readAllMode != null)
                commands.Add(new DynamicGetCommand(sandboxConnection, agent, agent, (id, props) => AddInterfacesProps(id, props, agent), Enumerable.Empty<IPropertyBase>()));

            return commands;
        }

        private byte[] AddInterfacesProps(int id, ICollection<IPropertyBase> properties, IObjectBase agent)
        {
            //Добавляет команды из интерфейсов агента
            var association = agent.DeviceForAgent().FindChildByTagPath(new[] { TagsEx.Config, TagsEx.Association }, 1);
            IEnumerable<IPropertyBase> newProps = association == null ? Enumerable.Empty<IPropertyBase>() : association.DLMSProperties();
            if (_skipGoodProps)
                newProps = newProps.Where(p => !p.IsGood());
            // Clears the command's collection and refills it with the association properties. The
            // same collection is then serialized with the given id into the GET request bytes.
            properties.Clear();
            foreach (var p in newProps) properties.Add(p);
            return CommandSerializer.Write(id, properties, CommandSerializer.CommandType.GET);
        }

        public string Title
        {
            get { return "Чтение конфигурации"; }
        }
    }

    /// <summary>
    /// Read-all model fixed to Config mode, with the property choice replaced by either the object
    /// at a tag path under each device or an explicit subobject per device. Because the override
    /// replaces the base method, the quality and metadata filter step never runs.
    /// </summary>
    public class ReadSubobjectPropertiesModelImpl: ReadPropertiesModel
    {
        private readonly Dictionary<IObjectBase, IObjectBase> _devicesSubobjects;
        private readonly TagID[] _tagPath;

        public ReadSubobjectPropertiesModelImpl(IEnumerable<IObjectBase> agents, TagID[] tagPath) 
            : base(agents, ReadAllPropertiesMode.Config) 
        {
            _tagPath = tagPath;
        }
        public ReadSubobjectPropertiesModelImpl(Dictionary<IObjectBase, IObjectBase> devicesSubobjects)
            : base(devicesSubobjects.Keys.Select(d => d.AgentForDevice()), ReadAllPropertiesMode.Config)
        {
            _devicesSubobjects = devicesSubobjects;
        }

        protected override IEnumerable<IPropertyBase> GetReadAllProperties(IObjectBase device, IObjectBase agent)
        {
            if (_tagPath != null)
            {
                var subobj =
                    device.FindChildByTagPath(_tagPath, 2);
                return subobj == null ? null : subobj.DLMSProperties();
            }
            if (_devicesSubobjects != null)
            {
                IObjectBase subobj;
                if (_devicesSubobjects.TryGetValue(device, out subobj))
                    return subobj.DLMSProperties();
                throw new Exception("Неизвестное устройство для чтения");
            }
            // Reached when neither a tag path nor a map was given. Returning null makes ReadAll
            // skip the agent.
            return null;
        }
    }
}
