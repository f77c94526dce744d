/*
 * Sends a CORRECT_TIME request from CommandSerializer.CorrectTime to the agent. The constructor
 * serializes, deflates and passes the packet to Init, and ProcessResult decodes Result, or returns
 * nothing if canceled.
 */
#region using

using System.Collections.Generic;
using Grid;
using VELRENIA.Model.DLMS;
using Sandbox;
using CommandSerializer = VELRENIA.Model.DLMS.CommandSerializer;

#endregion

namespace VELRENIA.Model
{
    public sealed class DeviceCorrectTimeCommand : DeviceCommand
    {
        protected override IEnumerable<string> ProcessResult()
        {
            // No property list is passed to Read for this command type.
            return IsCanceled ? new string[0] : CommandSerializer.Read(Result, CommandType, null);
        }

        /// <summary>
        /// correctionValue is passed to the serializer unchanged and defaults to 0.
        /// </summary>
        public DeviceCorrectTimeCommand(SandboxConnectionEx sandboxConnection, IObjectBase agent, int correctionValue = 0)
            : base(GenerateId(), sandboxConnection, agent, agent)
        {
            byte[] packet = CompressionUtils.Gzip.Deflate(CommandSerializer.CorrectTime(Id, CommandType, correctionValue));
            Init(packet);
        }

        public override CommandSerializer.CommandType CommandType
        {
            get { return CommandSerializer.CommandType.CORRECT_TIME; }
        }
    }
}
