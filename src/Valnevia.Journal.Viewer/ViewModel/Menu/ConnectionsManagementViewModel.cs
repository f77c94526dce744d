/*
 * Menu commands for managing connections. Every command acts on the static ConnectionsConfig; the
 * MainViewModel is kept only as the owner of the modal dialog. Connect is enabled only while the
 * current connection's NeedConnect is false, and Disconnect only while it is true. Delete is
 * enabled only while more than one connection exists, so this command can never empty the list.
 */
using Dialogs;
using GalaSoft.MvvmLight.CommandWpf;
using Valnevia.Journal.Viewer.Model.Configuration.ConnectionsConfiguration;
using Valnevia.Journal.Viewer.Properties;
using Valnevia.Journal.Viewer.ViewModel.Dialogs;
using System.Linq;
using System.Windows;
using System.Windows.Input;

namespace Valnevia.Journal.Viewer.ViewModel.Menu
{
    class ConnectionsManagementViewModel
    {
        ICommand _connectCommand;
        ICommand _disconnectCommand;
        ICommand _createConnectionCommand;
        ICommand _deleteConnectionCommand;
        readonly MainViewModel _mainVm;

        public ConnectionsManagementViewModel(MainViewModel mainVM)
        {
            _mainVm = mainVM;
        }

        public ICommand ConnectCommand => _connectCommand ?? (_connectCommand = new RelayCommand(Connect, CanConnect));

        public ICommand DisconnectCommand => _disconnectCommand ?? (_disconnectCommand = new RelayCommand(Disconnect, CanDisconnect));
        public ICommand CreateConnectionCommand => _createConnectionCommand ?? (_createConnectionCommand = new RelayCommand(CreateConnection));
        public ICommand DeleteConnectionCommand => _deleteConnectionCommand ?? (_deleteConnectionCommand = new RelayCommand(DeleteConnection, CanDeleteConnection));

        private bool CanConnect() => !ConnectionsConfig.CurrentConnection.NeedConnect;
        private void Connect() => ConnectionsConfig.Connect();

        private bool CanDisconnect() => ConnectionsConfig.CurrentConnection.NeedConnect;
        private void Disconnect() => ConnectionsConfig.Disconnect();

        /// <summary>
        /// Only a Cancel result stops here; any other dialog result goes on to the duplicate check
        /// and then to AddConnection.
        /// </summary>
        private void CreateConnection() 
        {
            ConnectionParametersViewModel connectionParamsVM = new ConnectionParametersViewModel();
            var result = Service.ShowModal(_mainVm, connectionParamsVM, Resources.ConnectionParametersWindowTitle, MessageBoxButton.OKCancel);
            if (result == MessageBoxResult.Cancel)
                return;

            // A duplicate means the same host and port, compared case-sensitively; the name is
            // ignored. A connection to the same host on a different port is accepted.
            if(ConnectionsConfig.ConnectionsParams.Any(c => string.Compare(c.Host, connectionParamsVM.Host) == 0 && c.Port == connectionParamsVM.Port))
            {
                Service.MessageBox(Resources.ConnectionWithSameParametersAlreadyExists, Resources.Information,
                    MessageBoxButton.OK, MessageBoxImage.Asterisk, MessageBoxResult.OK);
                return;
            }
                
            ConnectionsConfig.AddConnection(connectionParamsVM.Name, connectionParamsVM.Host, connectionParamsVM.Port);
        }

        private bool CanDeleteConnection() => ConnectionsConfig.ConnectionsParams.Count > 1;
        private void DeleteConnection() => ConnectionsConfig.DeleteCurrentConnection();
    }
}
