/*
 * Code-behind for the lap history view. A left mouse press on a session element makes that
 * element's SessionWrapper the HistoryModel's SessionDetails, and the delete action passes the
 * clicked element's session to HistoryModel.DeleteSession. Both handlers read the session from the
 * sender's DataContext and the view model from this control's DataContext.
 */
using GameReaderCommon;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;


namespace SimHub.Plugins.DataPlugins.PersistantTracker
{
    /// <summary>
    /// Interaction logic for LapHistory.xaml
    /// </summary>
    public partial class Laphistory : UserControl
    {

        public Laphistory()
        {
            InitializeComponent();
        }
        private void container_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // Only the left button changes the selection. Other buttons leave SessionDetails as it
            // was.
            if (e.ChangedButton == MouseButton.Left)
            {
                var session = (sender as FrameworkElement).DataContext as SessionWrapper;
                (this.DataContext as HistoryModel).SessionDetails = session;
            }
        }

        private void MenuItem_Click(object sender, RoutedEventArgs e)
        {

           
        }

        private void deleteSession_Click(object sender, RoutedEventArgs e)
        {
            var session = (sender as FrameworkElement).DataContext as SessionWrapper;
            var vm = (this.DataContext as HistoryModel);
            vm.DeleteSession(session);
        }
    }
}
