/*
 * Sends an ACTION request built by CommandSerializer.ClearProfile for the given properties. The
 * constructor serializes, deflates and passes the packet to Init, and ProcessResult decodes Result
 * against the root object's DLMS properties, or returns nothing if canceled.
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
    public sealed class DeviceClearProfileCommand : DeviceCommand
    {
        protected override IEnumerable<string> ProcessResult()
        {
            return IsCanceled ? new string[0] : CommandSerializer.Read(Result, CommandType, RootObject.DLMSProperties(true));
        }

        /// <summary>
        /// Unlike most commands here, a separate commandRootObject goes to the base constructor
        /// instead of reusing agent.
        /// </summary>
        public DeviceClearProfileCommand(SandboxConnectionEx sandboxConnection, IObjectBase agent, IObjectBase commandRootObject, IEnumerable<IPropertyBase> properties)
            : base(GenerateId(), sandboxConnection, agent, commandRootObject)
        {
            byte[] packet = CompressionUtils.Gzip.Deflate(CommandSerializer.ClearProfile(Id, CommandType, properties));
            Init(packet);
        }

        public override CommandSerializer.CommandType CommandType
        {
            get { return CommandSerializer.CommandType.ACTION; }
        }
    }
}
