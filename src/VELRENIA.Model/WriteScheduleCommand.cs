/*
 * Writes schedule table entries to the device as an ACTION request. The serializer packs the id,
 * type, entries and yearly flag, and the reply is read with no property list.
 */
using System.Collections.Generic;
using CompressionUtils;
using VELRENIA.Model.DLMS;
using VELRENIA.Utils;
using Sandbox;

namespace VELRENIA.Model
{
    public sealed class WriteScheduleCommand : DeviceCommand
    {
        protected override IEnumerable<string> ProcessResult()
        {
            // A canceled command reports no errors without parsing the reply.
            return IsCanceled ? new string[] { } : CommandSerializer.Read(Result, CommandType, null);
        }

        public WriteScheduleCommand(SandboxConnectionEx sandboxConnection, Grid.IObjectBase agent, IEnumerable<ScheduleTableEntry> scheduleTableEntries, bool yearlyMode = false)
            : base(GenerateId(), sandboxConnection, agent, agent)
        {
            var writeSchedulePacket = CommandSerializer.WriteSchedule(Id, CommandType, scheduleTableEntries, yearlyMode);
            Init(writeSchedulePacket.Deflate());
        }

        public override CommandSerializer.CommandType CommandType
        {
            get 
            { 
                return CommandSerializer.CommandType.ACTION; 
            }
        }
    }
}
