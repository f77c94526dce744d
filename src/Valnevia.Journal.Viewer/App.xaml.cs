using System.Windows;
using GalaSoft.MvvmLight.Messaging;
using Valnevia.Journal.Viewer.Messages;
using Valnevia.Journal.Viewer.ViewModel;

namespace Valnevia.Journal.Viewer
{
    /// <summary>
    /// The journal viewer's start: StartupViewModel keeps one copy running and opens the main window.
    /// </summary>
    public partial class App : Application
    {
        StartupViewModel _startup;

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            // MainViewModel's CloseCommand asks for the end through ExitMessage.
            Messenger.Default.Register<ExitMessage>(this, m => Shutdown());
            _startup = new StartupViewModel();
            if (!_startup.InstanceCheck())
                Shutdown();
        }

        protected override void OnExit(ExitEventArgs e)
        {
            _startup?.Dispose();
            base.OnExit(e);
        }
    }
}
