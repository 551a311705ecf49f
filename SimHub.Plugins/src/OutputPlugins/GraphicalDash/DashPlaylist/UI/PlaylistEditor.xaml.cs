/*
 * Edits a dashboard playlist as two lists, one of dashboards still available and one of dashboards
 * in the playlist, and buttons move items between them. The constructor fills both lists from the
 * given playlist and the candidate dashboards. After each move a handler recomputes whether OK may
 * be pressed, which it may only while the playlist list holds at least one item. Edits land in a
 * new PlaylistItems collection, so a caller copies it back to its playlist only when the dialog
 * returns OK.
 */
using SimHub.Plugins.Styles;
using SimHub.Plugins.UI;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using TaltaZa.Extensions;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.DashPlaylist.UI
{
    /// <summary>
    /// Logique d'interaction pour PlaylistEditor.xaml
    /// </summary>
    public partial class PlaylistEditor : SHDialogContentBase
    {
        public PlaylistEditor()
        {
            InitializeComponent();
        }

        /// <summary>
        /// With no dashboards passed in, the candidates come from the plugin settings' shown
        /// dashboards. Each one is wrapped in a fresh PlaylistItem.
        /// </summary>
        public PlaylistEditor(DashPlaylist playlist, IEnumerable<GraphicalDashItem> availableDashboards = null)
        {
            InitializeComponent();            

            var all = (availableDashboards ?? GraphicalDashPlugin.GetSettings().ShownItemsNoGroup).Select(i => new PlaylistItem() { DashboardEx = i }).ToList();

            // Drops candidates whose DashboardEx already appears in the playlist, so no dashboard
            // shows up in both lists.
            all.RemoveAll(i => playlist.Items.Any(j => j.DashboardEx == i.DashboardEx));
            
            AvailableItems = new ObservableCollection<PlaylistItem>(all);

            // Copies the playlist's items into a new collection, so playlist.Items stays as it was
            // until a caller assigns the result.
            PlaylistItems = new ObservableCollection<PlaylistItem>(playlist.Items);
            PlaylistItems.CollectionChanged += PlaylistItems_CollectionChanged;
            ShowOk = true;
            ShowCancel = true;
            UpdateOkEnabled();
        }

        private void PlaylistItems_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            UpdateOkEnabled();
        }

        private void UpdateOkEnabled()
        {                        
            IsOkEnabled = PlaylistItems.Any();
        }

        public ObservableCollection<PlaylistItem> AvailableItems
        {
            get { return (ObservableCollection<PlaylistItem>)GetValue(AvailableItemsProperty); }
            set { SetValue(AvailableItemsProperty, value); }
        }
        public static readonly DependencyProperty AvailableItemsProperty =
            DependencyProperty.Register("AvailableItems", typeof(ObservableCollection<PlaylistItem>), typeof(PlaylistEditor), new PropertyMetadata(null));

        public ObservableCollection<PlaylistItem> PlaylistItems
        {
            get { return (ObservableCollection<PlaylistItem>)GetValue(PlaylistItemsProperty); }
            set { SetValue(PlaylistItemsProperty, value); }
        }
        public static readonly DependencyProperty PlaylistItemsProperty =
            DependencyProperty.Register("PlaylistItems", typeof(ObservableCollection<PlaylistItem>), typeof(PlaylistEditor), new PropertyMetadata(null));

        private void ClearPlaylist_Click(object sender, RoutedEventArgs e)
        {
            // Example: available {B} and playlist {C, A} give available {A, B, C}, sorted by name,
            // and an empty playlist, which disables OK.
            var all = AvailableItems.Concat(PlaylistItems).OrderBy(i => i.DashboardEx.Name).ToList();
            PlaylistItems.Clear();
            AvailableItems.Clear();
            AvailableItems.AddAll(all);
            UpdateOkEnabled();
        }

        private void AddAllToPlaylist_Click(object sender, RoutedEventArgs e)
        {
            // Keeps the current playlist order and appends the remaining dashboards sorted by
            // name. Example: playlist {C} with available {B, A} becomes {C, A, B}.
            var all = PlaylistItems.Concat(AvailableItems.OrderBy(i => i.DashboardEx.Name)).ToList();
            PlaylistItems.Clear();
            AvailableItems.Clear();
            PlaylistItems.AddAll(all);
            UpdateOkEnabled();
        }

        private void AddToPlaylist_Click(object sender, RoutedEventArgs e)
        {
            // The clicked button sits in a list row whose DataContext is the item to move.
            // Selecting it and scrolling to it keeps the moved dashboard visible in its new list.
            var item = (sender as FrameworkElement).DataContext as PlaylistItem;
            AvailableItems.Remove(item);
            PlaylistItems.Add(item);
            lstPlaylist.ScrollIntoView(item);
            lstPlaylist.SelectedItem = item;
            UpdateOkEnabled();
        }

        private void RemoveFromPlaylist_Click(object sender, RoutedEventArgs e)
        {
            var item = (sender as FrameworkElement).DataContext as PlaylistItem;
            PlaylistItems.Remove(item);
            AvailableItems.Add(item);
            lstAvailable.ScrollIntoView(item);
            lstAvailable.SelectedItem = item;
            lstAvailable.Focus();
            UpdateOkEnabled();
        }
    }
}
