/*
 * Carries one journal record to readers with names already resolved, plus the event arguments that
 * hand batches of records to subscribers. The properties have private setters and are filled once
 * in the constructor; on the receiving side DataContractSerializer fills them without calling the
 * constructor.
 */
using System;
using System.IO;
using System.Runtime.Serialization;

namespace Valnevia.Journal
{
    /// <summary>
    /// Запись, прочитанная из журнала: имена вместо Id, значение в виде текста.
    /// </summary>
    [DataContract]
    public class JournalReadRecord
    {
        /// <summary>
        /// The value arrives as text and goes into the object-typed Value; extendedData bytes
        /// become text through StreamReader (UTF-8 unless a byte order mark says otherwise), and
        /// null stays null.
        /// </summary>
        public JournalReadRecord(int id, string product, string module, string host, string sourceHost, Code code,
            byte[] extendedData, DateTimeOffset timestamp, string user, string parameter, string value)
        {
            RecordId = id;
            Product = product;
            Module = module;
            Host = host;
            SourceHost = sourceHost;
            Code = code;
            // Extended data is read as text the same way RecordExtentions.GetText reads it.
            ExtendedData = extendedData == null ? null : new StreamReader(new MemoryStream(extendedData)).ReadToEnd();
            Timestamp = timestamp;
            User = user;
            Parameter = parameter;
            Value = value;
        }

        [DataMember] public int RecordId { get; private set; }
        [DataMember] public string Product { get; private set; }
        [DataMember] public string Module { get; private set; }
        [DataMember] public string Host { get; private set; }
        [DataMember] public string SourceHost { get; private set; }
        [DataMember] public string User { get; private set; }
        [DataMember] public string Parameter { get; private set; }
        /// <summary>
        /// Declared as object although the constructor passes a string; it is serialized with its
        /// runtime type.
        /// </summary>
        [DataMember] public object Value { get; private set; }
        [DataMember] public Code Code { get; private set; }
        [DataMember] public DateTimeOffset Timestamp { get; private set; }
        [DataMember] public string ExtendedData { get; private set; }
    }

    public class RecordsAddedEventArgs : EventArgs
    {
        /// <summary>
        /// The array is kept as given, so every handler shares the sender's array.
        /// </summary>
        public RecordsAddedEventArgs(JournalReadRecord[] lastRecords)
        {
            LastRecords = lastRecords;
        }

        public JournalReadRecord[] LastRecords { get; }
    }
}
