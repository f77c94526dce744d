/*
 * Code-behind for the remote customer display control, which only loads its XAML.
 */
using System.Windows.Controls;

namespace VELRENIA.RCD.View
{
    /// <summary>
    /// Interaction logic for RemoteCustomerDisplayView.xaml
    /// </summary>
    public partial class RemoteCustomerDisplayView : UserControl
    {
        public RemoteCustomerDisplayView()
        {
            InitializeComponent();
        }
    }
}
