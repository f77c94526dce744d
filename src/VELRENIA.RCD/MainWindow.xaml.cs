using System;
using System.Windows;
using System.Windows.Media.Imaging;

namespace VELRENIA.RCD
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow
    {
        public MainWindow()
        {
            InitializeComponent();
        }

        private void MainWindow_OnLoaded(object sender, RoutedEventArgs e)
        {
            // Acts only when this window has a Window as its logical parent.
            var window = Parent as Window;
            if (window == null)
                return;

            window.ShowInTaskbar = true;
            // The pack URI requires the icon to be a Resource of the VELRENIA.RCD assembly.
            window.Icon = new BitmapImage(new Uri("pack://application:,,,/VELRENIA.RCD;component/Images/internet_connections_2.ico"));
        }
    }
}
