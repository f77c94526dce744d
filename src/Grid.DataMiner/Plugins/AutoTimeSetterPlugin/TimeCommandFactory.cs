/*
 * Builds device commands for reading and setting a clock and for querying current data. The time
 * commands are created through ObjectCommandFactory as QoS_Time and then given an XML payload from
 * TimeCommandSerializer that carries the new command's Id. That payload is gzip-compressed and
 * stored as RawCommandData. The current-data query gets no payload.
 */
using Grid;
using Grid.Commands;
using System;

namespace Grid.DataMiner.Plugins.AutoTimeSetterPlugin {
    internal class TimeCommandFactory {
        public static IObjectCommand CreateSetTimeCommand(IAddressSpace _space, IObjectBase deviceAgent, DateTime dateTime, short offset, byte clockStatus) {
            IObjectCommand command = ObjectCommandFactory.Create(_space, deviceAgent, CommandType.QoS_Time);

            // The command must exist before serialization, because its Id is written into the XML
            // root element.
            byte[] commandData = TimeCommandSerializer.SetTime(command.Id, dateTime, offset, clockStatus);
            SetCommandData(commandData, command);
            return command;
        }

        public static IObjectCommand CreateGetTimeCommand(IAddressSpace _space, IObjectBase deviceAgent) {
            IObjectCommand command = ObjectCommandFactory.Create(_space, deviceAgent, CommandType.QoS_Time);

            byte[] commandData = TimeCommandSerializer.GetTime(command.Id);
            SetCommandData(commandData, command);
            return command;
        }

        /// <summary>
        /// Текущие данные для ПК
        /// </summary>
        public static IObjectCommand CreateQueryCurrentDataCommand(IAddressSpace _space, IObjectBase deviceAgent) {
            return ObjectCommandFactory.Create(_space, deviceAgent, CommandType.QoS10Command);
        }

        private static void SetCommandData(byte[] commandData, IObjectCommand Command) {
            // The stored payload is gzip data; ReadCommandResult uses Inflate to read a reply
            // after dropping that reply's first four bytes.
            commandData = CompressionUtilsGzip.Deflate(commandData);
            Command.CommandData.Set(PropertyType.RawCommandData, commandData);
        }
    }
}
