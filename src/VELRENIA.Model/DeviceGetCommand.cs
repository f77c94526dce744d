/*
 * Builds a GET request for a set of properties. The serializer writes the command id, the
 * properties and the GET type into a packet, which is deflated and stored as the request. The
 * second constructor also passes a file name to the serializer.
 */
using System.Collections.Generic;
using CompressionUtils;
using VELRENIA.Model.DLMS;
using VELRENIA.Utils;
using Sandbox;
using Grid;

namespace VELRENIA.Model
{
    public class DeviceGetCommand : DeviceCommandForProperties
    {
        //конструктор команды прочитать архивные параметры или другие стандартного чтения 
        public DeviceGetCommand(SandboxConnectionEx sandboxConnection, IObjectBase agent, IObjectBase commandRootObject, IEnumerable<IPropertyBase> properties)
            : base(sandboxConnection, agent, commandRootObject, properties)
        {
            // Id is already assigned by the base constructor, so the packet carries the same id
            // that the reply handler later checks.
            var writePacket = CommandSerializer.Write(Id, properties, CommandType);
            Init(writePacket.Deflate());
        }
        ///конструктор команды записать конфиг из импортируемого файла
        public DeviceGetCommand(SandboxConnectionEx sandboxConnection, IObjectBase agent, IObjectBase commandRootObject, IEnumerable<IPropertyBase> properties, string importFileName)
            : base(sandboxConnection, agent, commandRootObject, properties)
        {
            var writePacket = CommandSerializer.Write(Id, properties, CommandType, importFileName);
            Init(writePacket.Deflate());
        }
        public override CommandSerializer.CommandType CommandType { get { return CommandSerializer.CommandType.GET; } }
    }
}
