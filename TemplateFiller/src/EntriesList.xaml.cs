/*
 * Code-behind for the entries list: a double-click on a text block copies its text to the
 * clipboard, and edit clicks are passed on to the hosting MainWindow.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace TemplateFiller
{
    /// <summary>
    /// Interaction logic for EntriesList.xaml
    /// </summary>
    public partial class EntriesList : UserControl
    {
        public EntriesList()
        {
            InitializeComponent();
        }

        private void TextBlock_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // ClickCount is 2 or more on double and triple clicks, so a single press copies
            // nothing.
            if (e.ClickCount >= 2)
            {
                Clipboard.SetText((sender as TextBlock).Text);
            }
        }

        private void editClick(object sender, RoutedEventArgs e)
        {
            // Requires the control to sit inside a MainWindow; in any other window the cast gives
            // null.
            var window = Window.GetWindow(this) as MainWindow;
            window.editClick(sender, e);
        }
    }
}
