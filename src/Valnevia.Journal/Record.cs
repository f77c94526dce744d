/*
 * A plain data carrier for one journal entry: JournalWriter.Put fills every field but ProductId
 * and ModuleId, and TrySend sets those at send time from the ids registered on its connection.
 */
using System;

namespace Valnevia.Journal
{
    /// <summary>
    /// Запись, передаваемая в службу журналирования.
    /// </summary>
    public class Record
    {
        public int ProductId { get; set; }
        public int ModuleId { get; set; }
        public string Host { get; set; }
        public string SourceHost { get; set; }
        public string User { get; set; }
        public string Parameter { get; set; }
        public Code Code { get; set; }
        public object Value { get; set; }
        public DateTimeOffset Timestamp { get; set; }
        public byte[] ExtendedData { get; set; }
    }
}
