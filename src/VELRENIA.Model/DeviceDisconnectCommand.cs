/*
 * Sends an ACTION request built by CommandSerializer.Disconnect for the given disconnect control
 * objects. The constructor serializes, deflates and passes the packet to Init, and ProcessResult
 * decodes Result against the root object's DLMS properties, or returns nothing if canceled.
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
    public sealed class DeviceDisconnectCommand : DeviceCommand
    {
        protected override IEnumerable<string> ProcessResult()
        {
            return IsCanceled ? new string[0] : CommandSerializer.Read(Result, CommandType, RootObject.DLMSProperties(true));
        }

        public DeviceDisconnectCommand(SandboxConnectionEx sandboxConnection, IObjectBase agent, IEnumerable<IObjectBase> disconnectControls)
            : base(GenerateId(), sandboxConnection, agent, agent)
        {
            // agent fills both object positions of the base constructor, so no separate root
            // object is given.
            byte[] packet = CompressionUtils.Gzip.Deflate(CommandSerializer.Disconnect(Id, CommandType, disconnectControls));
            Init(packet);
        }

        public override CommandSerializer.CommandType CommandType
        {
            get { return CommandSerializer.CommandType.ACTION; }
        }
    }
}
