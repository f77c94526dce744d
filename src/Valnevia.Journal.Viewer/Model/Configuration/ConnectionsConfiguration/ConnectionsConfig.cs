/*
 * Keeps the journal viewer's connection list in static state, loaded lazily from an XML file and
 * written back only by SaveConnectionsConfig. CurrentConnection takes the first entry with
 * IsCurrent. Connect, Disconnect and SetCurrentConnection close the single CurrentReader, possibly
 * open a new one, and raise CurrentConnectionChanged. AddConnection and DeleteCurrentConnection
 * change the list and raise their own events.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using Valnevia.Journal.Client;

namespace Valnevia.Journal.Viewer.Model.Configuration.ConnectionsConfiguration
{
    /// <summary>
    /// Подключение к службе журналирования.
    /// </summary>
    public class ConnectionParams
    {
        public string Name { get; set; }
        public string Host { get; set; }
        public int Port { get; set; }
        /// <summary>Подключаться к службе (сохраняется, так что подключение восстанавливается при запуске).</summary>
        public bool NeedConnect { get; set; }
        /// <summary>
        /// Saved with the list, so the chosen connection stays chosen after a restart.
        /// </summary>
        public bool IsCurrent { get; set; }

        public override string ToString() => Name;
    }

    /// <summary>
    /// Список подключений окна журнала, текущее подключение и его читатель. Хранится в
    /// ConfigPath; событиям передается подключение в sender.
    /// </summary>
    public static class ConnectionsConfig
    {
        /// <summary>
        /// Null until first use; ConnectionsParams and SaveConnectionsConfig load it on demand.
        /// </summary>
        private static List<ConnectionParams> _connections;

        public static event EventHandler CurrentConnectionChanged;
        public static event EventHandler ConnectionAdded;
        public static event EventHandler ConnectionDeleted;

        public static string ConfigPath { get; set; } = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "VALNEVIA", "ValneviaJournalViewer", "Connections.xml");

        /// <summary>
        /// Loads only while _connections is null; later calls return the same list, so changes stay
        /// in memory until saved.
        /// </summary>
        public static ICollection<ConnectionParams> ConnectionsParams => _connections ?? LoadConnectionsConfig();
        /// <summary>
        /// First throws InvalidOperationException when no entry is current, for example when a
        /// saved file has IsCurrent false on every entry.
        /// </summary>
        public static ConnectionParams CurrentConnection => ConnectionsParams.First(c => c.IsCurrent);
        public static JournalRecordsReader CurrentReader { get; private set; }

        /// <summary>
        /// Загружает список; без файла в нем одно подключение к этой машине.
        /// </summary>
        public static ICollection<ConnectionParams> LoadConnectionsConfig()
        {
            // With no file, the list holds one local default entry; a file holding an empty list
            // loads as empty, and CurrentConnection then throws.
            if (File.Exists(ConfigPath))
                using (var stream = File.OpenRead(ConfigPath))
                    _connections = (List<ConnectionParams>)new XmlSerializer(typeof(List<ConnectionParams>)).Deserialize(stream);
            else
                _connections = new List<ConnectionParams>
                    { new ConnectionParams { Name = "localhost", Host = "127.0.0.1", Port = JournalMessage.DefaultPort, IsCurrent = true } };
            // Calling this again replaces the list with the file's contents and drops unsaved
            // additions.
            return _connections;
        }

        public static void SaveConnectionsConfig()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(ConfigPath));
            using (var stream = File.Create(ConfigPath))
                new XmlSerializer(typeof(List<ConnectionParams>)).Serialize(stream, _connections ?? LoadConnectionsConfig());
        }

        public static void Connect()
        {
            // Closing first keeps at most one reader alive.
            CloseReader();
            // Set before the reader exists, so a save from now on asks for a reconnect at startup.
            CurrentConnection.NeedConnect = true;
            // The constructor returns before the socket connects; the outcome comes through the
            // reader's own events.
            CurrentReader = new JournalRecordsReader(CurrentConnection.Host, CurrentConnection.Port);
            CurrentConnectionChanged?.Invoke(CurrentConnection, EventArgs.Empty);
        }

        public static void Disconnect()
        {
            CloseReader();
            CurrentConnection.NeedConnect = false;
            CurrentConnectionChanged?.Invoke(CurrentConnection, EventArgs.Empty);
        }

        public static void SetCurrentConnection(ConnectionParams connection)
        {
            CloseReader();
            // The old flag is cleared first, so when connection is already the current one it ends
            // up still current.
            CurrentConnection.IsCurrent = false;
            connection.IsCurrent = true;
            // The reader was closed above, so a connection marked NeedConnect is reconnected;
            // otherwise listeners only hear of the switch.
            if (connection.NeedConnect)
                Connect();
            else
                CurrentConnectionChanged?.Invoke(connection, EventArgs.Empty);
        }

        /// <summary>
        /// Добавляет подключение; хост и порт, которые уже есть в списке, не добавляются.
        /// </summary>
        public static void AddConnection(string name, string host, int port)
        {
            // Only host and port count as duplicates: the same host on another port is added. This
            // access also loads the list, so _connections below is not null.
            if (ConnectionsParams.Any(c => c.Host == host && c.Port == port))
                return;
            var connection = new ConnectionParams { Name = name, Host = host, Port = port };
            _connections.Add(connection);
            ConnectionAdded?.Invoke(connection, EventArgs.Empty);
        }

        /// <summary>
        /// With a single entry, First throws before anything changes, so the last connection cannot
        /// be deleted.
        /// </summary>
        public static void DeleteCurrentConnection()
        {
            var deleted = CurrentConnection;
            SetCurrentConnection(_connections.First(c => c != deleted));
            _connections.Remove(deleted);
            ConnectionDeleted?.Invoke(deleted, EventArgs.Empty);
        }

        private static void CloseReader()
        {
            CurrentReader?.Dispose();
            CurrentReader = null;
        }
    }
}
