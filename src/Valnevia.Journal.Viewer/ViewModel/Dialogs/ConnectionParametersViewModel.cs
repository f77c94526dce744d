using Valnevia.Journal.Client;

namespace Valnevia.Journal.Viewer.ViewModel.Dialogs
{
    /// <summary>
    /// Параметры нового подключения к службе журналирования.
    /// </summary>
    class ConnectionParametersViewModel : GalaSoft.MvvmLight.ViewModelBase
    {
        public string Name { get; set; }
        public string Host { get; set; } = "127.0.0.1";
        public int Port { get; set; } = JournalMessage.DefaultPort;
    }
}
