/*
 * Builds a write request for the given properties, serialized with this command's id and deflated
 * once at construction; the inherited Run writes that stored packet to the agent.
 */
using System.Collections.Generic;
using CompressionUtils;
using VELRENIA.Model.DLMS;
using VELRENIA.Utils;
using Sandbox;
using Grid;

namespace VELRENIA.Model
{
    /// <summary>
    /// Write request sending the given property values.
    /// </summary>
    public class DeviceSetCommand : DeviceCommandForProperties
    {
        public DeviceSetCommand(SandboxConnectionEx sandboxConnection, IObjectBase agent, IObjectBase commandRootObject, IEnumerable<IPropertyBase> properties)
            : base(sandboxConnection, agent, commandRootObject, properties)
        {
            // The packet is tagged SET through the CommandType override below.
            var writePacket = CommandSerializer.Write(Id, properties, CommandType);
            Init(writePacket.Deflate());
        }

        public override CommandSerializer.CommandType CommandType { get { return CommandSerializer.CommandType.SET; } }
    }
}
