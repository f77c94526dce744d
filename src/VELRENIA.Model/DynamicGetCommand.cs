/*
 * A GET command whose request packet is rebuilt by a caller-supplied function on every read of
 * Command, replacing the packet made at construction.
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
    public sealed class DynamicGetCommand : DeviceGetCommand
    {
        readonly Func<int, ICollection<IPropertyBase>, byte[]> _commandData;

        public DynamicGetCommand(SandboxConnectionEx sandboxConnection, IObjectBase agent, IObjectBase commandRootObject,
                               Func<int, ICollection<IPropertyBase>, byte[]> commandData,
                               IEnumerable<IPropertyBase> properties)
            : base(sandboxConnection, agent, commandRootObject, properties)
        {
            _commandData = commandData;
        }

        public override byte[] Command
        {
            get
            {
                if (_commandData != null)
                {                   
                    // Properties is backed by a List, so the cast yields the live property list,
                    // passed along with the current id. A null function makes Command null, and
                    // the base Run then throws.
                    var writePacket = _commandData(Id, Properties as IList<IPropertyBase>);
                    return writePacket.Deflate();
                }
                else return null;
            }
        }
    }
}
