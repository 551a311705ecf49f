/*
 * Shows a dashboard picker whose list is rebuilt when ItemsSource, the settings source, the device
 * context, the source collection or the plugin manager's dashboard list changes.
 * RefreshDisplayItemsSource keeps only items available for the current device, drops overlays and
 * orders them. On the first refresh it wraps them in a new ListCollectionView; on later refreshes
 * it refills that view's list in place. Favourites get their own group only while at least one
 * visible item is marked. The ready flag gates selection handling: Loaded sets it after its
 * refresh, Unloaded clears it, and a refill suspends it; Loaded also binds ItemsSource once and
 * subscribes to change events.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Threading;
using SimHub.Plugins;
using SimHub.Plugins.SettingsBuilderModule;
using SimHub.Plugins.UI;
using static SimHub.Plugins.OutputPlugins.GraphicalDash.GraphicalDashPluginListModelExtensions;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.UI
{
    #region Dashboard selector

    public partial class DashboardCombobox : UserControl
    {
        /// <summary>
        /// Places each item under one of two labels, looked up through WelraLix.SLoc, depending on
        /// its Favourite flag; the cast throws for any item that is not a GraphicalDashItem.
        /// </summary>
        private sealed class FavoriteGroupDescription : PropertyGroupDescription
        {
            public override object GroupNameFromItem(object item, int level, System.Globalization.CultureInfo culture)
            {
                return ((GraphicalDashItem)item).Parameters.Favourite
                    ? WelraLix.SLoc.GetValue("GraphicalDashPluginList_Category_Favorites", "Favorites")
                    : WelraLix.SLoc.GetValue("GraphicalDashPluginList_Category_Others", "Others");
            }
        }

        /// <summary>
        /// Defaults to 48, which matches the SelectedPictureHeight rule of picture height plus 8
        /// applied to that property's default of 40.
        /// </summary>
        public static readonly DependencyProperty ComboMinHeightProperty =
            DependencyProperty.Register("ComboMinHeight", typeof(double), typeof(DashboardCombobox),
            new PropertyMetadata(48.0));

        /// <summary>
        /// A change moves the collection-change subscription to the new source and rebuilds the
        /// displayed list.
        /// </summary>
        public static readonly DependencyProperty ItemsSourceProperty =
            DependencyProperty.Register("ItemsSource", typeof(IEnumerable<GraphicalDashItem>), typeof(DashboardCombobox),
                new PropertyMetadata((object)null, ItemsSourceChanged));

        /// <summary>
        /// Holds the view the picker shows; only RefreshDisplayItemsSource sets it.
        /// </summary>
        private static readonly DependencyProperty DisplayItemsSourceProperty =
            DependencyProperty.Register("DisplayItemsSource", typeof(System.Collections.IEnumerable), typeof(DashboardCombobox),
                new PropertyMetadata((PropertyChangedCallback)null));

        public static readonly DependencyProperty SelectedDashboardProperty =
            DependencyProperty.Register("SelectedDashboard", typeof(DashboardSelection), typeof(DashboardCombobox),
            new FrameworkPropertyMetadata((PropertyChangedCallback)null)
            );

        /// <summary>
        /// A change recomputes ComboMinHeight; for example, 60 gives 68.
        /// </summary>
        public static readonly DependencyProperty SelectedPictureHeightProperty =
            DependencyProperty.Register("SelectedPictureHeight", typeof(int), typeof(DashboardCombobox),
            new PropertyMetadata(40, changed));

        public static readonly DependencyProperty DashboardSettingsSourceProperty =
            DependencyProperty.Register("DashboardSettingsSource", typeof(IDashboardSettingsSource), typeof(DashboardCombobox),
                new PropertyMetadata(null, DashboardSettingsSourceChanged));

        /// <summary>
        /// Uses the same callback as the settings source, since either one can supply the device
        /// definition id used for filtering.
        /// </summary>
        public static readonly DependencyProperty DashboardDeviceContextProperty =
            DependencyProperty.Register("DashboardDeviceContext", typeof(IDashboardDeviceContext), typeof(DashboardCombobox),
                new PropertyMetadata(null, DashboardSettingsSourceChanged));


        /// <summary>
        /// False before Loaded finishes, after Unloaded and during a list refill, so that selection
        /// changes caused by rebinding neither write to SelectedDashboard nor raise
        /// SelectedDashboardChanged.
        /// </summary>
        private bool ready = false;
        /// <summary>
        /// Makes the ItemsSource binding get created only on the first Loaded, even when the
        /// control is loaded again.
        /// </summary>
        private bool itemsSourceBindingInitialized;
        /// <summary>
        /// The collection currently subscribed to, kept so its handler can be detached when the
        /// source changes or the control unloads.
        /// </summary>
        private INotifyCollectionChanged observedItemsSource;
        /// <summary>
        /// Prevents repeated Loaded events from adding the plugin manager handler more than once.
        /// </summary>
        private bool dashboardListUpdatedSubscribed;

        public DashboardCombobox()
        {
            this.InitializeComponent();
            this.Loaded += DashboardCombobox_Loaded;
            this.Unloaded += DashboardCombobox_Unloaded;
        }

        public IDashboardSettingsSource DashboardSettingsSource
        {
            get { return (IDashboardSettingsSource)GetValue(DashboardSettingsSourceProperty); }
            set { SetValue(DashboardSettingsSourceProperty, value); }
        }

        public IDashboardDeviceContext DashboardDeviceContext
        {
            get { return (IDashboardDeviceContext)GetValue(DashboardDeviceContextProperty); }
            set { SetValue(DashboardDeviceContextProperty, value); }
        }

        public event SelectionChangedEventHandler SelectedDashboardChanged;

        public double ComboMinHeight
        {
            get { return (double)GetValue(ComboMinHeightProperty); }
            set { SetValue(ComboMinHeightProperty, value); }
        }

        public IEnumerable<GraphicalDashItem> ItemsSource
        {
            get { return (IEnumerable<GraphicalDashItem>)GetValue(ItemsSourceProperty); }
            // Normally set through the binding made in Loaded.
            protected set { SetValue(ItemsSourceProperty, value); }
        }

        public System.Collections.IEnumerable DisplayItemsSource
        {
            get { return (System.Collections.IEnumerable)GetValue(DisplayItemsSourceProperty); }
            private set { SetValue(DisplayItemsSourceProperty, value); }
        }

        public DashboardSelection SelectedDashboard
        {
            get { return (DashboardSelection)GetValue(SelectedDashboardProperty); }
            set { SetValue(SelectedDashboardProperty, value); }
        }

        public int SelectedPictureHeight
        {
            get { return (int)GetValue(SelectedPictureHeightProperty); }
            set { SetValue(SelectedPictureHeightProperty, value); }
        }

        private static void changed(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as DashboardCombobox).ComboMinHeight = (d as DashboardCombobox).SelectedPictureHeight + 8;
        }

        private static void ItemsSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var callback = d as DashboardCombobox;
            callback.UpdateItemsSourceSubscription();
            callback.RefreshDisplayItemsSource();
        }

        private static void DashboardSettingsSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as DashboardCombobox).RefreshDisplayItemsSource();
        }

        private IEnumerable<GraphicalDashItem> GetVisibleItems()
        {
            // Prefers the explicit device context and falls back to the settings source when that
            // source also implements IDashboardDeviceContext; with neither, a null id is passed to
            // IsAvailableForDevice.
            var deviceDefinitionId = (DashboardDeviceContext ?? DashboardSettingsSource as IDashboardDeviceContext)?.DashboardDeviceDefinitionId;
            
            // A null ItemsSource yields an empty list rather than throwing.
            return (ItemsSource ?? Enumerable.Empty<GraphicalDashItem>())
                .Where(i => i.IsAvailableForDevice(deviceDefinitionId));
        }

        private void RefreshDisplayItemsSource()
        {
            var items = GetVisibleItems()
                .Where(i => !i.Metadata.IsOverlay)
                .OrderForDashboardSelection()
                .ToList();

            // Reuses the existing view when it wraps a List, so the picker keeps the same items
            // object and its selection binding; only the first refresh builds a view.
            if (DisplayItemsSource is ListCollectionView currentView && currentView.SourceCollection is List<GraphicalDashItem>)
            {
                ReplaceDisplayItems(currentView, items);
                return;
            }

            // The new list becomes the view's source, which ReplaceDisplayItems later clears and
            // refills.
            var view = new ListCollectionView(items);
            UpdateFavoriteGrouping(view, items.Any(i => i.Parameters.Favourite));
            DisplayItemsSource = view;
        }

        private void UpdateItemsSourceSubscription()
        {
            // Subscribes only while loaded: before Loaded or after Unloaded newSource is null, so
            // any existing handler is removed.
            var newSource = IsLoaded ? ItemsSource as INotifyCollectionChanged : null;
            // The same collection as before needs no change, which avoids subscribing twice.
            if (ReferenceEquals(observedItemsSource, newSource))
                return;

            if (observedItemsSource != null)
                observedItemsSource.CollectionChanged -= ItemsSource_CollectionChanged;

            observedItemsSource = newSource;

            if (observedItemsSource != null)
                observedItemsSource.CollectionChanged += ItemsSource_CollectionChanged;
        }

        private void ItemsSource_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            RefreshDisplayItemsSourceOnDispatcher();
        }

        private void DashboardListUpdated(object sender, EventArgs e)
        {
            RefreshDisplayItemsSourceOnDispatcher();
        }

        private void RefreshDisplayItemsSourceOnDispatcher()
        {
            // Handlers may be called off the UI thread; the view is touched only on the dispatcher
            // thread, so such calls are queued at DataBind priority.
            if (Dispatcher.CheckAccess())
            {
                RefreshDisplayItemsSource();
                return;
            }

            Dispatcher.BeginInvoke(
                DispatcherPriority.DataBind,
                new Action(RefreshDisplayItemsSource));
        }

        private void ReplaceDisplayItems(ListCollectionView view, List<GraphicalDashItem> items)
        {
            if (!(view.SourceCollection is List<GraphicalDashItem> source))
            {
                return;
            }

            // Saves and clears ready so the SelectionChanged events raised by emptying and
            // refilling the list are ignored; the finally restores the saved value even if the
            // refill throws, so a refill before Loaded leaves it false.
            var ready = this.ready;
            this.ready = false;

            try
            {
                // Deferring makes the view sort and group once, after the clear, the add and the
                // grouping change, rather than after each step.
                using (view.DeferRefresh())
                {
                    source.Clear();
                    source.AddRange(items);
                    SetFavoriteGrouping(view, items.Any(i => i.Parameters.Favourite));
                }

                // Pushes the bound selected value back onto the picker, since emptying the list
                // can drop the selection.
                DashboardPicker.GetBindingExpression(Selector.SelectedValueProperty)?.UpdateTarget();
            }
            finally
            {
                this.ready = ready;
            }
        }

        private static void UpdateFavoriteGrouping(ListCollectionView view, bool hasFavorites)
        {
            // Used for a freshly built view, so its grouping is applied in one deferred refresh.
            using (view.DeferRefresh())
            {
                SetFavoriteGrouping(view, hasFavorites);
            }
        }

        private static void SetFavoriteGrouping(ListCollectionView view, bool hasFavorites)
        {
            // Clearing first means the favourites group is never added twice; with no favourites
            // the list is shown flat.
            view.GroupDescriptions.Clear();

            if (hasFavorites)
            {
                view.GroupDescriptions.Add(new FavoriteGroupDescription());
            }
        }

        /// <summary>
        /// Filters and orders the same way as RefreshDisplayItemsSource, but always refills the
        /// given view and never replaces it.
        /// </summary>
        private void RefreshFavoriteOrder(ListCollectionView view)
        {
            var items = GetVisibleItems()
                .Where(i => !i.Metadata.IsOverlay)
                .OrderForDashboardSelection()
                .ToList();
            ReplaceDisplayItems(view, items);
        }

        private void ComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Skips selection changes raised during load, unload or list refills.
            if (ready)
            {
                if (SelectedDashboard != null)
                {
                    // SelectedValue is read as a string; a value of any other type stores null.
                    SelectedDashboard.Dashboard = DashboardPicker.SelectedValue as string;
                }

                SelectedDashboardChanged?.Invoke(this, e);
            }
        }

        private void FavoriteToggle_Click(object sender, RoutedEventArgs e)
        {
            if (sender is FrameworkElement element
                && element.DataContext is GraphicalDashItem item)
            {
                item.Parameters.Favourite = !item.Parameters.Favourite;
            }

            // Preserve the popup/group expansion state when just marking a favorite.
            e.Handled = true;
            // Queued at DataBind priority, so the reorder runs after this click handler returns;
            // it refills the current view instead of creating a new one.
            Dispatcher.BeginInvoke(DispatcherPriority.DataBind, new Action(() =>
            {
                if (DisplayItemsSource is ListCollectionView view)
                {
                    RefreshFavoriteOrder(view);
                }
            }));
        }

        private void DashboardCombobox_Loaded(object sender, RoutedEventArgs e)
        {
            if (!itemsSourceBindingInitialized)
            {
                itemsSourceBindingInitialized = true;
                // Binds to the Items list of the shared list model once; later loads reuse this
                // binding.
                SetBinding(ItemsSourceProperty, new System.Windows.Data.Binding("Items") { Source = GraphicalDashPluginListModel.Instance });
            }
            UpdateItemsSourceSubscription();
            if (!dashboardListUpdatedSubscribed)
            {
                PluginManager.Instance.DashboardListUpdated += DashboardListUpdated;
                dashboardListUpdatedSubscribed = true;
            }
            RefreshDisplayItemsSource();
            // Set only after the refresh, so selection changes caused by filling the list are
            // ignored.
            ready = true;
        }

        private void DashboardCombobox_Unloaded(object sender, RoutedEventArgs e)
        {
            // Cleared first so no selection handling runs while detached.
            ready = false;

            if (observedItemsSource != null)
            {
                observedItemsSource.CollectionChanged -= ItemsSource_CollectionChanged;
                observedItemsSource = null;
            }
            if (dashboardListUpdatedSubscribed)
            {
                PluginManager.Instance.DashboardListUpdated -= DashboardListUpdated;
                dashboardListUpdatedSubscribed = false;
            }
        }

        /// <summary>
        /// Case-insensitive substring test that treats null as empty, so an empty input matches
        /// every name.
        /// </summary>
        private bool FilterDash(string input, string name)
        {
            var Name = name ?? "";
            var Input = input ?? "";

            return Name.ToLower().Contains(Input.ToLower());
        }

        private void SHFilterComboBox_OnFilter(object sender, SHFilterComboBox.FilterEventArgs e)
        {
            if (e.Value is GraphicalDashItem item)
            {
                // Shows the item when the input matches its name or its author; for values that
                // are not GraphicalDashItem, e.Show is left unchanged.
                e.Show = FilterDash(e.Input, item.Name) ||
                         FilterDash(e.Input, item.Author);
            }
        }

        private async void EditDashboardSettings_Click(object sender, RoutedEventArgs e)
        {
            var dash = SelectedDashboard?.DashboardEx;
            // Does nothing without a settings source or a selected dashboard, or when the source
            // returns no store for the dashboard's path.
            if (DashboardSettingsSource == null || dash == null)
                return;

            var store = DashboardSettingsSource.GetDashSettingsStore(dash.Path);
            if (store == null)
                return;

            // The store is initialised before it is passed to the dashboard's settings editor.
            store.Init();
            await dash.EditSettings(this, store);
        }
    }

    #endregion
}
