// Stand-in for the journal service, which is not in the repository and whose store (EF6 on SQL
// Server, part 012's Soul) cannot run here. It keeps the journal in memory, speaks the writers' and
// readers' protocol (Valnevia.Journal.Client.JournalMessage) and checks and encodes records as Soul does.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Valnevia.Journal.Client;

namespace Valnevia.Journal.StandIn
{
    public class JournalService : IDisposable
    {
        private readonly TcpListener _listener;
        private readonly List<string> _products = new List<string>();
        private readonly List<string> _modules = new List<string>();
        private readonly List<JournalReadRecord> _records = new List<JournalReadRecord>();
        private readonly List<Stream> _readers = new List<Stream>();

        /// <summary>Listens on the loopback address; port 0 takes a free port.</summary>
        public JournalService(int port)
        {
            _listener = new TcpListener(IPAddress.Loopback, port);
            _listener.Start();
            new System.Threading.Thread(Accept) { IsBackground = true }.Start();
        }

        public int Port => ((IPEndPoint)_listener.LocalEndpoint).Port;

        public void Dispose()
        {
            _listener.Stop();
            lock (_records)
                _readers.ForEach(r => r.Close());
        }

        private void Accept()
        {
            try
            {
                while (true)
                {
                    var client = _listener.AcceptTcpClient();
                    new System.Threading.Thread(() => Serve(client)) { IsBackground = true }.Start();
                }
            }
            catch (Exception)
            {
                // Stopped.
            }
        }

        private void Serve(TcpClient client)
        {
            var stream = client.GetStream();
            try
            {
                JournalMessage m;
                while ((m = JournalMessage.Read(stream)) != null)
                {
                    lock (_records)
                    {
                        var reply = Handle(m, stream);
                        reply?.Write(stream);
                    }
                }
            }
            catch (Exception)
            {
            }
            lock (_records)
                _readers.Remove(stream);
            client.Close();
        }

        private JournalMessage Handle(JournalMessage m, Stream stream)
        {
            switch (m.Kind)
            {
                case MessageKind.RegisterProducts:
                    return new JournalMessage { Kind = m.Kind, Ids = m.Names.Select(n => Register(_products, n)).ToArray() };
                case MessageKind.RegisterModules:
                    return new JournalMessage { Kind = m.Kind, Ids = m.Names.Select(n => Register(_modules, n)).ToArray() };
                case MessageKind.Subscribe:
                    _readers.Add(stream);
                    return null;
                case MessageKind.Count:
                    return new JournalMessage { Kind = m.Kind, Count = _records.Count };
                case MessageKind.Get:
                    DateTimeOffset from = new DateTimeOffset(m.From), to = new DateTimeOffset(m.To);
                    return new JournalMessage { Kind = m.Kind, ReadRecords = _records.Where(r => r.Timestamp >= from && r.Timestamp < to).ToArray() };
                case MessageKind.Put:
                    var added = new List<JournalReadRecord>();
                    foreach (var record in m.Records.Select(ToReadRecord).Where(r => r != null))
                    {
                        _records.Add(record);
                        added.Add(record);
                    }
                    var push = new JournalMessage { Kind = MessageKind.Added, ReadRecords = added.ToArray() };
                    foreach (var reader in _readers.ToArray())
                    {
                        try { push.Write(reader); }
                        catch (Exception) { _readers.Remove(reader); }
                    }
                    return null;
            }
            return null;
        }

        // Ids start at 1 like database identities; a known name keeps its Id.
        private static int Register(List<string> names, string name)
        {
            if (!names.Contains(name))
                names.Add(name);
            return names.IndexOf(name) + 1;
        }

        // Refuses what Soul.CreateRecord refuses, and encodes the value as Entity.Record does.
        private JournalReadRecord ToReadRecord(Record r)
        {
            if (r.ProductId < 1 || r.ProductId > _products.Count || r.ModuleId < 1 || r.ModuleId > _modules.Count ||
                string.IsNullOrEmpty(r.Host) || string.IsNullOrEmpty(r.SourceHost))
                return null;
            string value;
            try { value = r.EncodeValue(out _); }
            catch (InvalidOperationException) { return null; }
            return new JournalReadRecord(_records.Count + 1, _products[r.ProductId - 1], _modules[r.ModuleId - 1],
                r.Host.ToLower(), r.SourceHost.ToLower(), r.Code, r.ExtendedData, r.Timestamp,
                string.IsNullOrEmpty(r.User) ? null : r.User, string.IsNullOrEmpty(r.Parameter) ? null : r.Parameter, value);
        }
    }
}
