/*
 * Control showing the old and new display addresses, with a button that closes the window hosting
 * it.
 */
using VELRENIA.RCD.ViewModel;
using System.Windows;
using System.Windows.Controls;

namespace VELRENIA.RCD.View
{
    /// <summary>
    /// Interaction logic for ChangeDeviceView.xaml
    /// </summary>
    public partial class ChangeDeviceView : UserControl
    {
        public ChangeDeviceView()
        {
            InitializeComponent();
        }

        public DisplayAddressViewModel OldAddress { get; set; }
        public DisplayAddressViewModel NewAddress { get; set; }

        private void OnClickClose(object sender, RoutedEventArgs e)
        {
            // Closes anything only when this control is the direct content of a Window.
            var window = Parent as Window;
            window?.Close();
        }
    }
}
