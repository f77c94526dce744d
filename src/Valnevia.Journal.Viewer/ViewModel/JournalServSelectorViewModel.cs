/*
 * Keeps a bindable list of connection settings and the selected connection in step with the static
 * ConnectionsConfig. The constructor copies the configured list and the current connection, then
 * subscribes to the configuration's added, deleted and current-changed events, each of which
 * passes the affected ConnectionParams as its sender. A selection made in the view goes back out
 * through ConnectionsConfig.SetCurrentConnection.
 */
using System;
using System.Collections.ObjectModel;
using Valnevia.Journal.Viewer.Model.Configuration.ConnectionsConfiguration;

namespace Valnevia.Journal.Viewer.ViewModel
{
    class JournalServSelectorViewModel : GalaSoft.MvvmLight.ViewModelBase
    {
        private ConnectionParams _selectedConnection;

        public JournalServSelectorViewModel()
        {
            ConnectionsParams = new ObservableCollection<ConnectionParams>(ConnectionsConfig.ConnectionsParams);
            _selectedConnection = ConnectionsConfig.CurrentConnection;

            ConnectionsConfig.ConnectionAdded += Configuration_ConnectionAdded;
            ConnectionsConfig.ConnectionDeleted += Configuration_ConnectionDeleted;
            ConnectionsConfig.CurrentConnectionChanged += Configuration_CurrentConnectionChanged;
        }
        private void Configuration_CurrentConnectionChanged(object sender, EventArgs e)
        {
            // The field is written directly, not through SelectedConnection, so a change coming
            // from the configuration is shown without being sent back to SetCurrentConnection.
            _selectedConnection = sender as ConnectionParams;
            RaisePropertyChanged("SelectedConnection");
        }
        private void Configuration_ConnectionDeleted(object sender, EventArgs e)
        {
            ConnectionsParams.Remove((ConnectionParams)sender);
        }

        private void Configuration_ConnectionAdded(object sender, EventArgs e)
        {
            ConnectionsParams.Add((ConnectionParams)sender);
        }

        public ObservableCollection<ConnectionParams> ConnectionsParams { get; }
        public ConnectionParams SelectedConnection
        {
            get => _selectedConnection;
            set
            {
                // Only a real change is forwarded, so assigning the connection already selected
                // does not call SetCurrentConnection.
                if (_selectedConnection != value)
                {
                    _selectedConnection = value;
                    ConnectionsConfig.SetCurrentConnection(value);
                    RaisePropertyChanged("SelectedConnection");
                }
            }
        }
    }
}
