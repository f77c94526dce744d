/*
 * Keeps a single copy of the application running through a named system-wide event whose name is
 * the GUID of the StartupViewModel type. The first copy creates the event and starts a background
 * task that shows the main window each time the event is signalled. A later copy finds the event
 * already there, signals it from InstanceCheck and returns false without building a window.
 */
using System;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using GalaSoft.MvvmLight;

namespace Valnevia.Journal.Viewer.ViewModel
{
    class StartupViewModel : ViewModelBase, IDisposable
    {
        static EventWaitHandle _instanceCheckOneApp;
        bool _isNew;
        public StartupViewModel()
        {
            // isNew is true only in the process that created the named event.
            _instanceCheckOneApp = new EventWaitHandle(false,
                EventResetMode.AutoReset,
                GetAppGUID(),
                out bool isNew);
            _isNew = isNew;

            //создаем поток для контрольного прослушивания событий для показа окна. В отдельном потоке, чтобы не нагружать интерфейс пользователя.
            if (_isNew)
            Task.Run(() =>
            {
                // With AutoReset, each Set from a later copy releases one wait. Invoke runs Show
                // on the UI thread, because the window cannot be touched from this task's thread.
                while (_instanceCheckOneApp.WaitOne())
                {
                    Application.Current.Dispatcher.Invoke(() => Application.Current.MainWindow.Show());
                }
            });
        }
        public void Dispose()
        {
            _instanceCheckOneApp.Dispose();
        }

        /// <summary>
        /// Returns true only in the first copy, after its main window has been created and shown.
        /// </summary>
        public bool InstanceCheck()
        {
            //если копия есть - отсылаем событие о попытке его показать на передний план
            //и закрываем программу
            if (!_isNew)
            {
                _instanceCheckOneApp.Set();
                return false;
            }

            CreateAndShowMainWindow();
            return _isNew;
        }

        private void CreateAndShowMainWindow()
        {
            MainVm = new MainViewModel();
            Application.Current.MainWindow = new View.MainWindow();
            Application.Current.MainWindow.DataContext = MainVm;
            Application.Current.MainWindow.Show();
        }
        private string GetAppGUID()
        {
            return typeof(StartupViewModel).GUID.ToString();
        }
        public MainViewModel MainVm { get; private set; }
    }
}
