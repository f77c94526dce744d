/*
 * A set command whose request packet comes from a caller-supplied function each time Command is
 * read. The function receives the id, the properties and this command's type, and its output is
 * deflated.
 */
using System;
using System.Collections.Generic;
using CompressionUtils;
using VELRENIA.Model.DLMS;
using VELRENIA.Utils;
using Sandbox;
using Grid;

namespace VELRENIA.Model
{
    public sealed class DynamicSetCommand : DeviceSetCommand
    {
        private readonly Func<int, IEnumerable<IPropertyBase>, CommandSerializer.CommandType, byte[]> _commandData;

        public DynamicSetCommand(SandboxConnectionEx sandboxConnection, IObjectBase agent, IObjectBase commandRootObject,
                               Func<int, IEnumerable<IPropertyBase>, CommandSerializer.CommandType, byte[]> commandData,
                               IEnumerable<IPropertyBase> properties)
            : base(sandboxConnection, agent, commandRootObject, properties)
        {
            _commandData = commandData;
        }

        public override byte[] Command
        {
            get
            {
                // Without a function Command is null, and the base Run then throws
                // DeviceCommandException.
                if (_commandData == null)
                {
                    return null;
                }
                var writePacket = _commandData(Id, Properties, CommandType);
                return writePacket.Deflate();
            }
        }
    }
}
