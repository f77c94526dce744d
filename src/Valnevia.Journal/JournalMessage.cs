/*
 * Defines the frame passed between journal clients and the service. Kind says what a message asks
 * for or answers, and only the fields that kind uses are filled. Write sends a 4-byte length and
 * then the DataContract XML body; Read takes back one such frame from the stream.
 */
using System;
using System.IO;
using System.Runtime.Serialization;

namespace Valnevia.Journal.Client
{
    internal enum MessageKind { RegisterProducts, RegisterModules, Put, Subscribe, Count, Get, Added }

    /// <summary>
    /// One message between writer, reader and the journal service: a 4-byte length, then the
    /// message as DataContract XML.
    /// </summary>
    [DataContract]
    internal class JournalMessage
    {
        public const int DefaultPort = 9077;
        /// <summary>
        /// DateTimeOffset is listed as a known type because records carry their values typed as
        /// object.
        /// </summary>
        private static readonly DataContractSerializer _serializer =
            new DataContractSerializer(typeof(JournalMessage), new[] { typeof(DateTimeOffset) });

        [DataMember] public MessageKind Kind;
        [DataMember] public string[] Names;
        [DataMember] public int[] Ids;
        [DataMember] public Record[] Records;
        [DataMember] public JournalReadRecord[] ReadRecords;
        [DataMember] public DateTime From;
        [DataMember] public DateTime To;
        [DataMember] public int Count;

        public void Write(Stream stream)
        {
            var buffer = new MemoryStream();
            _serializer.WriteObject(buffer, this);
            var writer = new BinaryWriter(stream);
            // The prefix is the serialized byte count; GetBuffer can be longer than that, so the
            // count is passed explicitly below.
            writer.Write((int)buffer.Length);
            writer.Write(buffer.GetBuffer(), 0, (int)buffer.Length);
            writer.Flush();
        }

        /// <summary>
        /// Returns null when the other side has closed the connection.
        /// </summary>
        public static JournalMessage Read(Stream stream)
        {
            var reader = new BinaryReader(stream);
            byte[] length = reader.ReadBytes(4);
            // Fewer than 4 bytes means the stream ended, that is, the other side closed the
            // connection.
            if (length.Length < 4)
                return null;
            // If the stream ends partway through the body, ReadBytes returns the shorter array and
            // deserializing it fails.
            byte[] body = reader.ReadBytes(BitConverter.ToInt32(length, 0));
            return (JournalMessage)_serializer.ReadObject(new MemoryStream(body));
        }
    }
}
