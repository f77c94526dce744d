/*
 * Sends a device restart request built by the serializer and parses the reply as a SET against the
 * root object's DLMS properties. Once canceled, it reports no errors.
 */
using System.Collections.Generic;
using CompressionUtils;
using VELRENIA.Model.DLMS;
using VELRENIA.Utils;
using Sandbox;

namespace VELRENIA.Model
{
    public sealed class RestartDeviceCommand : DeviceCommand
    {
        protected override IEnumerable<string> ProcessResult()
        {
            return IsCanceled ? new string[] { } : CommandSerializer.Read(Result, CommandType, RootObject.DLMSProperties(true));
        }

        public RestartDeviceCommand(SandboxConnectionEx sandboxConnection, Grid.IObjectBase agent) 
            : base(GenerateId(), sandboxConnection, agent, agent)
        {
            // Id is already set by the base constructor, so the packet carries the id that replies
            // are matched against.
            var restartDevice = CommandSerializer.RestartDevice(Id);
            Init(restartDevice.Deflate());
        }

        public override CommandSerializer.CommandType CommandType
        {
            get { return CommandSerializer.CommandType.SET; }
        }
    }
}
