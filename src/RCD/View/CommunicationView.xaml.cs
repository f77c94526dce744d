/*
 * Code-behind that sizes the element named This to its content's height, capped at 760, plus 100
 * for buttons.
 */
using System;
using System.Windows;

namespace RCD.View
{
    /// <summary>
    /// Interaction logic for CommunicationView.xaml
    /// </summary>
    public partial class CommunicationView
    {

        public CommunicationView()
        {
            this.InitializeComponent();
        }

        private void GridSizeChanged(object sender, DependencyPropertyChangedEventArgs dependencyPropertyChangedEventArgs)
        {
            // Content 900 high gives 860 in total, while content 500 high gives 600.
            var h = Math.Min(760, ((FrameworkElement)This.Content).ActualHeight);
            This.Height = h + 100;   // 100 is space for buttons
        }
    }
}
