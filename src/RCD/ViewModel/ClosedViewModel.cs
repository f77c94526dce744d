using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.CommandWpf;
using System.Windows;
using System.Windows.Input;

namespace RCD.ViewModel
{
    /// <summary>
    /// Base class for all controls supported close command
    /// </summary>
    public class ClosedViewModel : ViewModelBase
    {
        /// <summary>
        /// Holds whatever InitCommand received. CloseView acts only if this is a Window.
        /// </summary>
        protected object Window;
        private ICommand _closeCommand;
        private ICommand _initCommand;

        /// <summary>
        /// Close command
        /// </summary>
        public ICommand CloseCommand => _closeCommand ??
                                        (_closeCommand = new RelayCommand(OnClose));
        /// <summary>
        /// Does not close the view itself. Derived classes decide in OnRequestClose.
        /// </summary>
        private void OnClose()
        {
            OnRequestClose(null);
        }
        public ICommand InitCommand => _initCommand ??
                                       (_initCommand = new RelayCommand<object>(OnInit));

        /// <summary>
        /// A null argument keeps the window stored earlier.
        /// </summary>
        private void OnInit(object window)
        {
            if(window!=null) Window = window;
        }


        /// <summary>
        /// Can be overloaded to release resources, before close
        /// </summary>
        /// <param name="arg"></param>
        protected virtual void OnRequestClose(object arg)
        {

        }

        /// <summary>
        /// Can be overloaded if needed
        /// </summary>
        /// <param name="arg"></param>
        /// <returns></returns>
        protected virtual bool CanClose(object arg)
        {
            return true;
        }

        /// <summary>
        /// Does nothing if no Window was passed to InitCommand.
        /// </summary>
        protected void CloseView()
        {
            var window = Window as Window;
            window?.Close();
        }
    }
}
