/*
 * Sends an ACTION request built by CommandSerializer.Reconnect for the given disconnect control
 * objects. ProcessResult decodes Result against the root object's DLMS properties, or returns
 * nothing if canceled.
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
    /// <summary>
    /// Not sealed, so SmartDeviceReconnectCommand can derive from it and gate sending on a
    /// predicate.
    /// </summary>
    public class DeviceReconnectCommand : DeviceCommand
    {
        protected override IEnumerable<string> ProcessResult()
        {
            return IsCanceled ? new string[0] : CommandSerializer.Read(Result, CommandType, RootObject.DLMSProperties(true));
        }

        public DeviceReconnectCommand(SandboxConnectionEx sandboxConnection, IObjectBase agent, IEnumerable<IObjectBase> disconnectControls)
            : base(GenerateId(), sandboxConnection, agent, agent)
        {
            byte[] packet = CompressionUtils.Gzip.Deflate(CommandSerializer.Reconnect(Id, CommandType, disconnectControls));
            Init(packet);
        }

        /// <summary>
        /// Sealed so that derived commands keep the ACTION type that the constructor has already
        /// passed to the serializer.
        /// </summary>
        public sealed override CommandSerializer.CommandType CommandType
        {
            get { return CommandSerializer.CommandType.ACTION; }
        }
    }
}
