/*
 * Builds a selective read request for the given properties and stores the device's table reply on
 * the root object. The constructor serializes the request with this command's own id and the
 * optional begin and end values, then deflates it. When the base class matches a reply by id,
 * ProcessResult parses it as tables and writes the raw Result to the Data property only if at
 * least one table came back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CompressionUtils;
using VELRENIA.Model.DLMS;
using VELRENIA.Utils;
using Sandbox;
using Grid;

namespace VELRENIA.Model
{
    /// <summary>
    /// Выборки из профилей и буферов устройства
    /// </summary>
    public class DeviceSelectiveGetCommand : DeviceCommand
    {
        protected override IEnumerable<string> ProcessResult()
        {
            if (RootObject == null)
            {
                return new[] { "RootObject is null." };
            }
            var dataProperty = RootObject[PropertyType.Data];
            if (dataProperty == null)
            {
                return new[] { "dataProperty is null." };
            }
            IEnumerable<string> errors;
            var tables = CommandSerializer.ReadTables(Result, out errors, CommandSerializer.CommandType.SELECTIVE_GET);
            // Parse errors are returned even when tables exist, and an empty parse leaves Data
            // unchanged.
            if (tables.Any())
            {
                dataProperty.Value = Result;
            }
            return errors;
        }

        public override CommandSerializer.CommandType CommandType { get { return CommandSerializer.CommandType.SELECTIVE_GET; }}

        public DeviceSelectiveGetCommand(SandboxConnectionEx sandboxConnection, IObjectBase agent, IObjectBase commandRootObject, IEnumerable<IPropertyBase> properties, DateTime? begin = null, DateTime? end = null)
            : base(GenerateId(), sandboxConnection, agent, commandRootObject)
        {
            var writePacket = CommandSerializer.Write(Id, properties, CommandSerializer.CommandType.SELECTIVE_GET, begin, end);
            Init(writePacket.Deflate());
        }
    }
}
