/*
 * Builds a modal window around a view model, with OK and, unless only OK is asked for, Cancel, and
 * turns its dialog result into OK or Cancel. MessageBox passes straight through to the standard
 * message box.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace Dialogs
{
    /// <summary>
    /// Shows dialogs for view models: the view model is the content and data context of a modal
    /// window owned by the window whose DataContext is the owner view model.
    /// </summary>
    public static class Service
    {
        public static MessageBoxResult ShowModal(object ownerVm, object vm, string title, MessageBoxButton buttons)
        {
            var ok = new Button { Content = "OK", IsDefault = true, MinWidth = 75, Margin = new Thickness(4) };
            // Any value but MessageBoxButton.OK gives the OK/Cancel pair, so YesNo and YesNoCancel
            // also show OK and Cancel, and Yes or No is never returned.
            var cancel = new Button { Content = buttons == MessageBoxButton.OK ? null : "Cancel", IsCancel = true, MinWidth = 75, Margin = new Thickness(4) };
            var panel = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right };
            panel.Children.Add(ok);
            if (cancel.Content != null)
                panel.Children.Add(cancel);
            var dock = new DockPanel { Margin = new Thickness(8) };
            // The buttons dock to the bottom; the view model's content, added last, fills the rest
            // of the panel.
            DockPanel.SetDock(panel, Dock.Bottom);
            dock.Children.Add(panel);
            dock.Children.Add(new ContentControl { Content = vm });
            // Owner is the first open window whose DataContext is the same object as ownerVm; with
            // no such window, or no current application, it stays null.
            var window = new Window
            {
                Title = title,
                Content = dock,
                DataContext = vm,
                SizeToContent = SizeToContent.WidthAndHeight,
                WindowStartupLocation = WindowStartupLocation.CenterOwner,
                Owner = Application.Current?.Windows.OfType<Window>().FirstOrDefault(w => w.DataContext == ownerVm)
            };
            // Setting DialogResult closes the window. Cancel, Escape or the close box leave it
            // false or null, and the line below maps both of those to Cancel.
            ok.Click += (s, e) => window.DialogResult = true;
            return window.ShowDialog() == true ? MessageBoxResult.OK : MessageBoxResult.Cancel;
        }

        public static MessageBoxResult MessageBox(string text, string caption, MessageBoxButton buttons,
            MessageBoxImage image, MessageBoxResult defaultResult)
        {
            return System.Windows.MessageBox.Show(text, caption, buttons, image, defaultResult);
        }
    }
}
