using System.ComponentModel;
using System.Windows;
using Valnevia.Journal.Viewer.ViewModel;

namespace Valnevia.Journal.Viewer.View
{
    /// <summary>
    /// The viewer's main window; StartupViewModel sets a MainViewModel as its DataContext.
    /// </summary>
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();
            DataContextChanged += (s, e) =>
            {
                if (e.NewValue is INotifyPropertyChanged vm)
                    vm.PropertyChanged += ViewModel_PropertyChanged;
            };
        }

        // The view model asks for a scroll through ElemToScroll (the last record, with autoscroll) and
        // PositionToScroll (the scroll commands); records may arrive on the reader's thread.
        private void ViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            var vm = (MainViewModel)sender;
            if (e.PropertyName == nameof(MainViewModel.ElemToScroll))
                Dispatcher.BeginInvoke((System.Action)(() => RecordsGrid.ScrollIntoView(vm.ElemToScroll)));
            else if (e.PropertyName == nameof(MainViewModel.PositionToScroll))
            {
                var position = vm.PositionToScroll;
                Dispatcher.BeginInvoke((System.Action)(() =>
                {
                    if (position >= 0 && position < RecordsGrid.Items.Count)
                        RecordsGrid.ScrollIntoView(RecordsGrid.Items[position]);
                }));
            }
        }
    }
}
