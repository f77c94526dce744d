/*
 * Builds write commands in a dictionary keyed by agent, then wraps each entry in one
 * DeviceCommandSequence. Entries are filled in a fixed order: prepared property sets first, then
 * properties resolved from DLMS codes, and CustomCommands last. Writing prepared properties also
 * flags the agent and its logical channel as needing reconnection before the set command is
 * queued.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Grid;
using VELRENIA.Utils;
using Sandbox;

namespace VELRENIA.Model.Commands
{
    /// <summary> Создает команды записи для заданных объектов на основе параметров. </summary>
    public class WritePropertiesModel : ICommandsPreparatorModel
    {
        #region Properties
        /// <summary>
        /// Set only by the prepared-properties constructor. The keys are agents, and each value is
        /// written to the agent's device in one set command.
        /// </summary>
        private readonly Dictionary<IObjectBase, IEnumerable<IPropertyBase>> _properties;
        /// <summary>
        /// Представляет собой список команд, которые следует добавить помимо команд записи
        /// </summary>
        public Dictionary<IObjectBase, List<DeviceCommand>> CustomCommands
        {
            get;
            set;
        }
        private readonly IEnumerable<IObjectBase> _agents;
        private readonly IEnumerable<String> _dlmsCodes;
        private readonly bool _skipGoodProps;
        #endregion

        #region Constructors
        /// <summary> Создает команды для свойств основного канала объекта по кодам </summary>
        public WritePropertiesModel(IEnumerable<IObjectBase> agents, IEnumerable<String> dlmsCodes, bool skipGoodProps = false)
        {
            _agents = agents;
            _dlmsCodes = dlmsCodes;
            _skipGoodProps = skipGoodProps;
        }

        /// <summary> Создает команды на основе заранее заготовленного списка свойств </summary>
        public WritePropertiesModel(Dictionary<IObjectBase, IEnumerable<IPropertyBase>> properties)
        {
            _properties = properties;
        }
        #endregion

        #region Methods
        /// <summary> Создает необходимые команды для основного канала объекта opc-агента по переданным кодам </summary>
        public virtual IEnumerable<DeviceCommand> GetCommands(SandboxConnectionEx sandboxConnection)
        {
            var commands = new Dictionary<IObjectBase, List<DeviceCommand>>();

            FillByProperties(sandboxConnection, commands);

            FillByDlmsCodes(sandboxConnection, commands);

            FillByCustomCommands(commands);
            
            // Materialized, so enumerating the result twice yields the same sequence objects.
            return commands.Select(pair => new DeviceCommandSequence(sandboxConnection, pair.Key, pair.Value)).ToList();
        }

        private void FillByCustomCommands(Dictionary<IObjectBase, List<DeviceCommand>> commandsDic)
        {
            if (CustomCommands == null)
                return;

            foreach (var commandsPair in CustomCommands)
            {
                if (commandsDic.ContainsKey(commandsPair.Key))
                    commandsDic[commandsPair.Key].AddRange(commandsPair.Value);
                else
                    commandsDic[commandsPair.Key] = commandsPair.Value;
            }
        }

        private void FillByProperties(SandboxConnectionEx sandboxConnection, Dictionary<IObjectBase, List<DeviceCommand>> commands)
        {
            if (_properties == null)
                return;

            foreach (var pair in _properties)
            {
                var agent = pair.Key;
                // Both flags are set with LocalOverride quality at preparation time, before any
                // command runs, so they stay set whatever the write's outcome.
                agent.Set(PropertyTypes.ReconnectRequired, true, null, Quality.LocalOverride);
                var chan = agent.GetLogicalChannel();
                chan.Set(PropertyTypes.ReconnectRequired, true, null, Quality.LocalOverride);
                // Sends the whole property set to the agent's device as one command, without the
                // user and CID checks that the code-based path applies.
                var command = new DeviceSetCommand(sandboxConnection, agent, agent.DeviceForAgent(), pair.Value);
                if (commands.ContainsKey(agent))
                    commands[agent].Add(command);
                else
                    commands.Add(agent, new List<DeviceCommand> {command});
            }
        }

        private void FillByDlmsCodes(SandboxConnectionEx sandboxConnection, Dictionary<IObjectBase, List<DeviceCommand>> commands)
        {
            if (_agents == null || _dlmsCodes == null)
                return;

            foreach (var agent in _agents)
            {
                var device = agent.DeviceForAgent();
                var devCmdByObj =
                    _dlmsCodes.Select(code => device.PropertyWithDLMSCode(code))
                              .Where(p => p != null)
                              .GroupBy(p => p.Owner);
                var devCmd = new List<DeviceCommand>();
                foreach (IGrouping<IObjectBase, IPropertyBase> gr in devCmdByObj)
                {
                    // Removes properties without a CID or failing CheckCurrentUser, and with
                    // skipGoodProps also those passing IsAlmostGood. A group emptied by these
                    // filters still gets a set command with an empty list.
                    var props = gr.Where(p => p.CheckCurrentUser(agent) && p.DLMSSpecAttribute("CID", 0) != 0);
                    if (_skipGoodProps)
                        props = props.Where(p => !p.IsAlmostGood());
                    var command = new DeviceSetCommand(sandboxConnection, agent, gr.Key, props.ToList());
                    devCmd.Add(command);
                }
                // Merges with any commands already added for this agent by FillByProperties.
                if (commands.ContainsKey(agent))
                    commands[agent].AddRange(devCmd);
                else
                    commands.Add(agent, devCmd);
            }
        }

        public string Title
        {
            get { return "Запись конфигурации"; }
        }
        #endregion
    }

}
