/*
 * Connects to the journal service on a background thread, subscribes to new records, and then
 * writes queued requests to the socket while a second thread reads replies. Count and Get requests
 * go into a blocking queue that Run empties in order. Receive sets TotalCountRecords and raises
 * RecordsLoaded or RecordsAdded. A failure or a close by the service ends in Lost, which completes
 * the queue and raises ConnectionStateChanged(false) once. Dispose completes the queue first, so
 * Lost then reports nothing.
 */
using System;
using System.Collections.Concurrent;
using System.Net.Sockets;
using System.Threading;
using NLog;
using Valnevia.Journal.Client;

namespace Valnevia.Journal.Viewer.Model
{
    public class ConnectionStateChangedEventArgs : EventArgs
    {
        public ConnectionStateChangedEventArgs(bool newState)
        {
            NewState = newState;
        }

        public bool NewState { get; }
    }

    /// <summary>
    /// Reads the journal from the journal service at host:port. Requests return at once; answers
    /// and records put later arrive through the events, on the reader's own thread.
    /// </summary>
    public class JournalRecordsReader : IDisposable
    {
        private static readonly Logger _logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Requests queued before the connection is up wait here and are sent after Subscribe.
        /// </summary>
        private readonly BlockingCollection<JournalMessage> _requests = new BlockingCollection<JournalMessage>();
        private readonly string _host;
        private readonly int _port;
        private TcpClient _client;

        public JournalRecordsReader(string host, int port)
        {
            _host = host;
            _port = port;
            // Background thread: the constructor returns at once, and this thread does not keep
            // the process running.
            new System.Threading.Thread(Run) { IsBackground = true, Name = "JournalRecordsReader" }.Start();
        }

        public event EventHandler<RecordsAddedEventArgs> RecordsLoaded;
        public event EventHandler<RecordsAddedEventArgs> RecordsAdded;
        public event EventHandler<ConnectionStateChangedEventArgs> ConnectionStateChanged;

        /// <summary>
        /// Written only on the receive thread: the last Count answer plus the records added since
        /// then.
        /// </summary>
        public int TotalCountRecords { get; private set; }

        /// <summary>
        /// The answer only updates TotalCountRecords; no event reports that it arrived.
        /// </summary>
        public void GetRecordsConuntAsync()
        {
            Request(new JournalMessage { Kind = MessageKind.Count });
        }

        public void LoadRecordsAsync(DateTime from, DateTime to)
        {
            Request(new JournalMessage { Kind = MessageKind.Get, From = from, To = to });
        }

        private void Request(JournalMessage request)
        {
            try
            {
                // Add throws InvalidOperationException once CompleteAdding has run, after Dispose
                // or a lost connection.
                _requests.Add(request);
            }
            catch (InvalidOperationException)
            {
                // The connection is gone; ConnectionStateChanged has told the owner.
            }
        }

        public void Dispose()
        {
            // Completing first makes Lost ignore the errors that closing the socket below causes
            // on both threads.
            _requests.CompleteAdding();
            // Closing the socket ends the blocking read in Receive, so that thread stops.
            _client?.Close();
        }

        private void Run()
        {
            try
            {
                _client = new TcpClient(_host, _port);
                var stream = _client.GetStream();
                // Subscribe always goes out before any queued request and before the receive
                // thread starts.
                new JournalMessage { Kind = MessageKind.Subscribe }.Write(stream);
                new System.Threading.Thread(() => Receive(stream)) { IsBackground = true }.Start();
                ConnectionStateChanged?.Invoke(this, new ConnectionStateChangedEventArgs(true));
                // Blocks until a request arrives; the loop ends when CompleteAdding runs, and the
                // thread exits.
                foreach (var request in _requests.GetConsumingEnumerable())
                    request.Write(stream);
            }
            catch (Exception e)
            {
                Lost(e);
            }
        }

        private void Receive(NetworkStream stream)
        {
            try
            {
                JournalMessage message;
                while ((message = JournalMessage.Read(stream)) != null)
                {
                    // Kinds not listed here are ignored.
                    switch (message.Kind)
                    {
                        case MessageKind.Count:
                            // A Count answer replaces the total; for example, 120 followed by an
                            // Added batch of 3 gives 123.
                            TotalCountRecords = message.Count;
                            break;
                        case MessageKind.Get:
                            RecordsLoaded?.Invoke(this, new RecordsAddedEventArgs(message.ReadRecords));
                            break;
                        case MessageKind.Added:
                            TotalCountRecords += message.ReadRecords.Length;
                            RecordsAdded?.Invoke(this, new RecordsAddedEventArgs(message.ReadRecords));
                            break;
                    }
                }
                // A clean close by the service is reported as a lost connection too.
                Lost(null);
            }
            catch (Exception e)
            {
                Lost(e);
            }
        }

        private void Lost(Exception e)
        {
            // Both threads can fail on the same breakdown, so only the first call logs and raises
            // the event.
            if (_requests.IsAddingCompleted)
                return;
            _logger.Warn("Нет связи со службой журналирования {0}:{1}: {2}", _host, _port, e?.Message);
            _requests.CompleteAdding();
            ConnectionStateChanged?.Invoke(this, new ConnectionStateChangedEventArgs(false));
        }
    }
}
