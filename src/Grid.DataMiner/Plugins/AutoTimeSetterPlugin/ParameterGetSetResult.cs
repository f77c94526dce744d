/*
 * Holds the outcome of reading or writing one item: either a value with its address and timestamp,
 * or an error code and message for that address. The fields are readonly and are set only by the
 * two constructors.
 */
using System;

namespace Grid.DataMiner.Plugins.AutoTimeSetterPlugin {
    internal class ParameterGetSetResult {
        public readonly string Value;
        public readonly string Address;

        public readonly int ErrorCode;
        public readonly string ErrorMessage;

        public readonly DateTime Timestamp;

        /// <summary>
        /// Успешно получили параметр
        /// </summary>
        /// <param name="value">Значение параметра</param>
        /// <param name="address">Адрес</param>
        /// <param name="timestamp">Дата и время</param>
        public ParameterGetSetResult(string value, string address, DateTime timestamp) {
            Value = value;

            Address = address ?? throw new ArgumentNullException("address");
            ErrorCode = 0;
            ErrorMessage = string.Empty;
            // Keeps the ticks unchanged and only marks the kind as UTC, so a local time passed in
            // is relabelled rather than converted. A MinValue timestamp passed in stays MinValue,
            // which the serializer's Read uses to skip the item.
            Timestamp = new DateTime(timestamp.Ticks, DateTimeKind.Utc);
        }
        /// <summary>
        /// Error
        /// </summary>
        public ParameterGetSetResult(string address, int errorCode, string errorMessage) {
            Value = string.Empty;

            Address = address ?? throw new ArgumentNullException("address");
            ErrorCode = errorCode;
            ErrorMessage = errorMessage;
            // Error results are stamped with the current UTC time, so they never equal
            // DateTime.MinValue and are not skipped by the serializer's Read.
            Timestamp = DateTime.UtcNow;
        }
    }
}
