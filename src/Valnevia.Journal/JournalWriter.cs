/*
 * Queues journal records from any thread and delivers them over TCP to the journal service from
 * one background thread. Put stamps each record with machine, user and time, then adds it to a
 * queue of at most 10000 entries without waiting. The send thread takes records in order and
 * retries the head record every 5 seconds until it is delivered or found unsendable. Product and
 * module ids are registered per connection and cached under the _moduleIds lock, which Init
 * shares.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Configuration;
using System.Net.Sockets;
using System.Runtime.Serialization;
using System.Text;
using System.Threading;
using NLog;
using Valnevia.Journal.Client;

namespace Valnevia.Journal
{
    /// <summary>
    /// Sends journal records to the journal service in the background. A caller is never failed:
    /// while the service is away records wait in a bounded queue, and beyond it they are dropped.
    /// </summary>
    public static class JournalWriter
    {
        private const int QueueLimit = 10000;
        private static readonly Logger _logger = LogManager.GetCurrentClassLogger();
        private static readonly BlockingCollection<Tuple<string, Record>> _queue =
            new BlockingCollection<Tuple<string, Record>>(QueueLimit);
        /// <summary>
        /// Maps a module name to the id the service gave on the current connection. It is also the
        /// lock that guards _product and _productId.
        /// </summary>
        private static readonly Dictionary<string, int> _moduleIds = new Dictionary<string, int>();
        private static string _product = string.Empty;
        /// <summary>
        /// -1 means the product has not been registered on the current connection yet.
        /// </summary>
        private static int _productId = -1;
        /// <summary>
        /// Only the send thread touches this, so it takes no lock; null means not connected.
        /// </summary>
        private static TcpClient _client;

        static JournalWriter()
        {
            // Runs on first use of the class; as a background thread it does not keep the process
            // alive.
            new System.Threading.Thread(SendLoop) { IsBackground = true, Name = "JournalWriter" }.Start();
        }

        /// <summary>Journal service host (app setting JournalHost).</summary>
        public static string Host { get; set; } = ConfigurationManager.AppSettings["JournalHost"] ?? "127.0.0.1";

        /// <summary>Journal service port (app setting JournalPort).</summary>
        public static int Port { get; set; } = int.TryParse(ConfigurationManager.AppSettings["JournalPort"], out int port) ? port : JournalMessage.DefaultPort;

        public static void Init(string productName)
        {
            lock (_moduleIds)
            {
                _product = productName ?? string.Empty;
                // Makes the next send register the new name, so records still queued take the
                // product that is current when they are sent.
                _productId = -1;
            }
        }

        public static void Put(string module, Code code, string parameter, object value, object extendedData = null)
        {
            try
            {
                // ExtendedData keeps a byte[] as it is and leaves null as null; any other object
                // is stored as the UTF-8 bytes of its ToString().
                var record = new Record
                {
                    Host = Environment.MachineName,
                    SourceHost = Environment.MachineName,
                    User = Environment.UserName,
                    Parameter = parameter,
                    Code = code,
                    Value = value,
                    Timestamp = DateTimeOffset.Now,
                    ExtendedData = extendedData as byte[] ??
                                   (extendedData == null ? null : Encoding.UTF8.GetBytes(extendedData.ToString()))
                };
                // TryAdd with no timeout returns false at once when 10000 records are waiting, so
                // the caller never blocks.
                if (!_queue.TryAdd(Tuple.Create(module, record)))
                    _logger.Warn("Очередь журнала переполнена, запись отброшена: {0} {1}", module, code);
            }
            catch (Exception e)
            {
                _logger.Error(e, "Сбой при записи в журнал");
            }
        }

        private static void SendLoop()
        {
            foreach (var item in _queue.GetConsumingEnumerable())
            {
                // The same record is retried, so later records wait behind it and keep their
                // order.
                while (!TrySend(item.Item1, item.Item2))
                    System.Threading.Thread.Sleep(5000);
            }
        }

        private static bool TrySend(string module, Record record)
        {
            try
            {
                if (_client == null)
                {
                    // A new connection may get different ids from the service, so the cached ones
                    // are dropped and registered again.
                    _client = new TcpClient(Host, Port);
                    lock (_moduleIds)
                    {
                        _productId = -1;
                        _moduleIds.Clear();
                    }
                }
                var stream = _client.GetStream();
                lock (_moduleIds)
                {
                    if (_productId < 0)
                        _productId = Register(stream, MessageKind.RegisterProducts, _product);
                    // A null module is registered and cached as the empty string.
                    if (!_moduleIds.TryGetValue(module ?? string.Empty, out int moduleId))
                        _moduleIds[module ?? string.Empty] = moduleId = Register(stream, MessageKind.RegisterModules, module ?? string.Empty);
                    record.ProductId = _productId;
                    record.ModuleId = moduleId;
                }
                new JournalMessage { Kind = MessageKind.Put, Records = new[] { record } }.Write(stream);
                return true;
            }
            catch (Exception e) when (e is SerializationException || e is InvalidDataContractException)
            {
                // A value of a type the protocol cannot carry would block the queue for good.
                _logger.Error(e, "Запись журнала не может быть передана и отброшена: {0} {1}", module, record.Code);
                // Returning true drops this record so the queue moves on.
                return true;
            }
            catch (Exception e)
            {
                // Any other failure drops the connection; false makes SendLoop wait 5 s, reconnect
                // and resend.
                _logger.Warn("Служба журналирования {0}:{1} недоступна: {2}", Host, Port, e.Message);
                _client?.Close();
                _client = null;
                return false;
            }
        }

        private static int Register(System.IO.Stream stream, MessageKind kind, string name)
        {
            new JournalMessage { Kind = kind, Names = new[] { name } }.Write(stream);
            var reply = JournalMessage.Read(stream);
            // A null reply becomes a socket error, so TrySend's general catch drops the connection
            // and retries.
            if (reply == null)
                throw new SocketException((int)SocketError.ConnectionReset);
            // Only one name was sent, so the first id is the id for that name.
            return reply.Ids[0];
        }
    }
}
