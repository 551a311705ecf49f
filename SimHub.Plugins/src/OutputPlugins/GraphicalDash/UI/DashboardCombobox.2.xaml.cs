/*
 * Provides a filterable combo box of dashboards. On Loaded, its items are bound to
 * ShownItemsNoGroup of the shared GraphicalDashPluginListModel instance. Typed text matches a
 * dashboard's name or author, ignoring case. Selection changes are forwarded through
 * SelectedDashboardChanged only once the control has loaded. The combo's minimum height follows
 * the picture height plus 8.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Xceed.Wpf.Toolkit.PropertyGrid.Editors;
using static ICSharpCode.AvalonEdit.Document.TextDocument;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.UI
{
    /// <summary>
    /// Logique d'interaction pour DashboardCombobox.xaml
    /// </summary>
    public partial class DashboardCombobox : UserControl
    {
        /// <summary>
        /// The default of 48 equals the default picture height of 40 plus 8, the same rule the
        /// changed callback applies.
        /// </summary>
        public static readonly DependencyProperty ComboMinHeightProperty = DependencyProperty.Register(
            "ComboMinHeight", typeof(double), typeof(DashboardCombobox), new PropertyMetadata(48.0));

        public double ComboMinHeight
        {
            get { return (double)GetValue(ComboMinHeightProperty); }
            set { SetValue(ComboMinHeightProperty, value); }
        }

        public static readonly DependencyProperty ItemsSourceProperty = DependencyProperty.Register(
            "ItemsSource", typeof(System.Collections.Generic.IEnumerable<GraphicalDashItem>), typeof(DashboardCombobox));

        /// <summary>
        /// The setter is protected; in this class the value arrives through the binding set on
        /// Loaded.
        /// </summary>
        public System.Collections.Generic.IEnumerable<GraphicalDashItem> ItemsSource
        {
            get { return (System.Collections.Generic.IEnumerable<GraphicalDashItem>)GetValue(ItemsSourceProperty); }
            protected set { SetValue(ItemsSourceProperty, value); }
        }

        public static readonly DependencyProperty SelectedDashboardProperty = DependencyProperty.Register(
            "SelectedDashboard", typeof(DashboardSelection), typeof(DashboardCombobox), new FrameworkPropertyMetadata((PropertyChangedCallback)null));
        
        /// <summary>
        /// The changed callback keeps ComboMinHeight 8 above the picture height; for example,
        /// setting 60 gives 68. It runs only on changes, so the default pairing of 40 and 48 is set
        /// separately.
        /// </summary>
        public static readonly DependencyProperty SelectedPictureHeightProperty = DependencyProperty.Register(
            "SelectedPictureHeight", typeof(int), typeof(DashboardCombobox), 
            new PropertyMetadata(40, changed)
            );

        private static void changed(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as DashboardCombobox).ComboMinHeight = (d as DashboardCombobox).SelectedPictureHeight + 8;
        }
        
        public DashboardSelection SelectedDashboard
        {
            get { return (DashboardSelection)GetValue(SelectedDashboardProperty); }
            set { 
                SetValue(SelectedDashboardProperty, value); 
            }
        }
        public int SelectedPictureHeight
        {
            get { return (int)GetValue(SelectedPictureHeightProperty); }
            set { SetValue(SelectedPictureHeightProperty, value); }
        }
        public DashboardCombobox()
        {
            InitializeComponent();
            Loaded += DashboardCombobox_Loaded;
        }

        public event SelectionChangedEventHandler SelectedDashboardChanged;

        /// <summary>
        /// Stays false until Loaded, so selection changes raised while the control is still
        /// initializing are not forwarded.
        /// </summary>
        bool ready;
        void ComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (ready)
                SelectedDashboardChanged?.Invoke(this, e);
        }

        void DashboardCombobox_Loaded(object sender, RoutedEventArgs e)
        {
            // Each Loaded sets the binding again, replacing the earlier binding on ItemsSource.
            var binding = new Binding("ShownItemsNoGroup") { Source = GraphicalDashPluginListModel.Instance };
            // Set binding
            SetBinding(DashboardCombobox.ItemsSourceProperty, binding);
            ready = true;
        }

        /// <summary>
        /// Case-insensitive substring test done by lowercasing both sides. Null values count as
        /// empty, so null or empty input matches every name; for example, "gt" matches "GT3 Dash".
        /// </summary>
        bool FilterDash(string input, string name)
        {
            return (name??"").ToLower().Contains((input??"").ToLower());
        }

        /// <summary>
        /// Values that are not GraphicalDashItem leave e.Show as it was.
        /// </summary>
        private void SHFilterComboBox_OnFilter(object sender, SHFilterComboBox.FilterEventArgs e)
        {
            var item = e.Value as GraphicalDashItem;
            if (item != null)
            {
                e.Show = FilterDash(e.Input, item.Name) || FilterDash(e.Input, item.Author);
            }
        }
    }
}
