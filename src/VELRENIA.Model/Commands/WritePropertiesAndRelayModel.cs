/*
 * Adds a relay step to write preparation. After the base builds one sequence per agent, each
 * sequence gets an extra command chosen by the device's relay configuration mode. In the RRE mode
 * the relay schedule property is reset to an empty table and written. In the PP mode a reconnect
 * command is added that checks whether the tariff zones took the new relay mode, and other modes
 * add nothing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Grid;
using VELRENIA.Model.DLMS;
using VELRENIA.Model.RelayConfig;
using VELRENIA.Utils;
using Sandbox;

namespace VELRENIA.Model.Commands
{
    /// <summary> Создает команды записи для заданных объектов на основе параметров; Дополнительно записывает реле автомат </summary>
    public class WritePropertiesAndRelayModel : WritePropertiesModel
    {
        /// <summary>
        /// Serialized once per instance from a default ScheduleTable and reused for every RRE
        /// write.
        /// </summary>
        private readonly byte[] _emptySchedule = new ScheduleTable().SerializeWithType();

        #region Constructors
        /// <summary> Создает команды для свойств основного канала объекта по кодам </summary>
        public WritePropertiesAndRelayModel(IEnumerable<IObjectBase> agents, IEnumerable<String> dlmsCodes, bool skipGoodProps = false)
            :base(agents, dlmsCodes, skipGoodProps) 
        {}

        /// <summary> Создает команды на основе заранее заготовленного списка свойств </summary>
        public WritePropertiesAndRelayModel(Dictionary<IObjectBase, IEnumerable<IPropertyBase>> properties)
            : base(properties)
        { }
        #endregion

        #region Methods
        /// <summary> Создает необходимые команды для основного канала объекта opc-агента по переданным кодам </summary>
        public override IEnumerable<DeviceCommand> GetCommands(SandboxConnectionEx sandboxConnection)
        {
            // The base returns a materialized list, so the sequences changed in this loop are the
            // same objects returned at the end.
            var readSequences = base.GetCommands(sandboxConnection).OfType<DeviceCommandSequence>();
            foreach (DeviceCommandSequence sequence in readSequences)
            {
                var agent = sequence.Agent;

                var commands = sequence.Commands as ICollection<DeviceCommand>;
                // Sequences whose commands are not exposed as a mutable collection get no relay
                // command.
                if (commands == null)
                    continue;

                var device = agent.DeviceForAgent();
                var relayMode = GetRelayMode(device);
                if (relayMode == RelayConfigTypes.ForRRE)
                {
                    var writeRRE = PrepareWriteRRE(agent);
                    commands.Add(new DeviceSetCommand(sandboxConnection, agent, writeRRE.Owner, new [] { writeRRE }));
                }
                else if (relayMode == RelayConfigTypes.ForPP)
                {
                        var policies = device.FindChildByTagPath(new[] { TagsEx.Config, TagsEx.TarificationPolicy, TagsEx.PolicyDL }, 1);
                        // The relay mode the device is set to, read from the PolicyDL object with
                        // 0 as the default. The reconnect check compares each tariff zone against
                        // this value.
                        int newMode = policies.Get(PropertyTypes.DLMS_OUT_RELAY_MODE, 0);
                        commands.Add(new SmartDeviceReconnectCommand(sandboxConnection, agent, new[] {policies}, () => CheckPPWrited(device, newMode)));
                }
            }
            return readSequences;
        }

        private RelayConfigTypes GetRelayMode(IObjectBase device)
        {
            var modeProp = device.PropertyWithDLMSCode("CID=0;LN=0.0.96.3.10.255;Att=5");
            if (modeProp == null) //Могут быть старые реализации без режима
                return RelayConfigTypes.Custom; 
            return (RelayConfigTypes)modeProp.Value;
        }

        private IPropertyBase PrepareWriteRRE(IObjectBase agent)
        {
            var schedule = agent.DeviceForAgent().PropertyWithDLMSCode("CID=10;LN=0.0.13.0.128.255;Att=2");
            // Overwrites the property value before the set command is created, so the write sends
            // the empty schedule.
            schedule.Value = _emptySchedule;
            return schedule;
        }

        private static bool CheckPPWrited(IObjectBase device, int mode)
        {
            var policies = device.FindChildByTagPath(new[] { TagsEx.Config, TagsEx.TarificationPolicy }, 0);
            // True only when the TarificationPolicy object exists and every tariff zone child
            // reports the target mode. With no zones, All returns true.
            return policies != null &&
                   policies.ChildrenWithTag(TagsEx.PolicyTariffZone).All(relay => relay.Get(PropertyTypes.DLMS_OUT_RELAY_MODE, 0) == mode);
        }

        #endregion
    }
}
