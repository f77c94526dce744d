/*
 * Sends a SET request from CommandSerializer.ResetEnergyIndication to the agent. The constructor
 * serializes, deflates and passes the packet to Init, and ProcessResult decodes Result against the
 * root object's DLMS properties, or returns nothing if canceled.
 */
#region using

using System.Collections.Generic;
using Grid;
using VELRENIA.Model.DLMS;
using VELRENIA.Utils;
using Sandbox;
using CommandSerializer = VELRENIA.Model.DLMS.CommandSerializer;

#endregion

namespace VELRENIA.Model
{
    public sealed class ResetEnergyIndicationCommand : DeviceCommand
    {
        protected override IEnumerable<string> ProcessResult()
        {
            return IsCanceled ? new string[0] : CommandSerializer.Read(Result, CommandType, RootObject.DLMSProperties(true));
        }

        public ResetEnergyIndicationCommand(SandboxConnectionEx sandboxConnection, IObjectBase agent)
            : base(GenerateId(), sandboxConnection, agent, agent)
        {
            // Only Id goes to the serializer, unlike the other commands, which also pass
            // CommandType.
            byte[] packet = CompressionUtils.Gzip.Deflate(CommandSerializer.ResetEnergyIndication(Id));
            Init(packet);
        }

        public override CommandSerializer.CommandType CommandType
        {
            get { return CommandSerializer.CommandType.SET; }
        }
    }
}
