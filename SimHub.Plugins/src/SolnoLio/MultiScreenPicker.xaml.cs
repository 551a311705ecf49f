/*
 * Draws the attached displays as scaled rectangles laid out like the desktop, lets the user toggle
 * several of them, and keeps the highlight in step with a bound collection of MonitorChoice
 * entries. LoadScreens rebuilds the list of ScreenModel items from MonitorHelper.AttachedMonitors
 * when the control is created, when it is resized and when the display layout changes.
 * UpdateSelection then marks every item whose monitor matches an entry in Monitors. A click
 * toggles an item directly, and GetSelection reads back the highlighted monitors. SelectionChanged
 * is raised after each click and after every selection pass.
 */
using SimHub.Plugins.OutputPlugins.GraphicalDash;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Collections.ObjectModel;
using TaltaZa.MonitorExtendedInfos;

namespace SolnoLio
{
    public partial class MultiScreenPicker : UserControl
    {
        /// <summary>
        /// View item for one display. Each setter ignores a value equal to the current one, so
        /// bindings are notified only on a real change.
        /// </summary>
        public class ScreenModel : INotifyPropertyChanged
        {
            private double height;
            private int index;
            private bool isSelected;
            private double left;
            private TaltaZa.MonitorExtendedInfos.Monitor monitor;
            private double top;
            private double width;

            public double Height
            {
                get { return height; }
                set
                {
                    if (height == value)
                        return;

                    height = value;
                    OnPropertyChanged(nameof(Height));
                }
            }

            public int Index
            {
                get { return index; }
                set
                {
                    if (index == value)
                        return;

                    index = value;
                    OnPropertyChanged(nameof(Index));
                }
            }

            public bool IsSelected
            {
                get { return isSelected; }
                internal set
                {
                    if (isSelected == value)
                        return;

                    isSelected = value;
                    OnPropertyChanged(nameof(IsSelected));
                }
            }

            public double Left
            {
                get { return left; }
                set
                {
                    if (left == value)
                        return;

                    left = value;
                    // Margin is computed from Left and Top, so changing either of them also
                    // announces Margin to anything bound to it.
                    OnPropertyChanged(nameof(Margin));
                    OnPropertyChanged(nameof(Left));
                }
            }

            /// <summary>
            /// Places the rectangle by offsetting its top-left corner. It has no backing field and
            /// is refreshed only through the Left and Top setters.
            /// </summary>
            public Thickness Margin
            {
                get
                {
                    return new Thickness(Left,Top,0,0);
                }
            }

            public TaltaZa.MonitorExtendedInfos.Monitor screen
            {
                get { return monitor; }
                internal set
                {
                    if (object.Equals(monitor, value))
                        return;

                    monitor = value;
                    OnPropertyChanged(nameof(screen));
                }
            }

            public double Top
            {
                get { return top; }
                set
                {
                    if (top == value)
                        return;

                    top = value;
                    OnPropertyChanged(nameof(Margin));
                    OnPropertyChanged(nameof(Top));
                }
            }

            public double Width
            {
                get { return width; }
                set
                {
                    if (width == value)
                        return;

                    width = value;
                    OnPropertyChanged(nameof(Width));
                }
            }

            public event PropertyChangedEventHandler PropertyChanged;

            protected void OnPropertyChanged(string propertyName)
            {
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// When the bound collection is replaced, the CollectionChanged subscription moves from the
        /// old collection to the new one and the highlight is re-evaluated at once.
        /// </summary>
        public static readonly DependencyProperty MonitorsProperty = DependencyProperty.Register(
             nameof(Monitors),
             typeof(ObservableCollection<MonitorChoice>),
             typeof(MultiScreenPicker),
             new PropertyMetadata(null, (s, e) => (s as MultiScreenPicker).MonitorCollectionChanged(e)));

        public static readonly DependencyProperty ScreenBorderBrushProperty = DependencyProperty.Register(
           nameof(ScreenBorderBrush),
           typeof(Brush),
           typeof(MultiScreenPicker),
           new PropertyMetadata(new SolidColorBrush(Colors.Red)));

        public static readonly DependencyProperty ScreenBorderThickessProperty = DependencyProperty.Register(
           nameof(ScreenBorderThickess),
           typeof(Thickness),
           typeof(MultiScreenPicker),
           new PropertyMetadata(new Thickness(1)));

        public static readonly DependencyProperty ShowLabelsProperty = DependencyProperty.Register(
            nameof(ShowLabels),
            typeof(bool),
            typeof(MultiScreenPicker),
            new PropertyMetadata(true));

        public MultiScreenPicker()
        {
            InitializeComponent();

            // The control has no size yet at this point, so this produces an empty model. The real
            // layout arrives with the first OnRenderSizeChanged.
            LoadScreens();

            // The rebuild is queued through this control's Dispatcher so it runs on the control's
            // thread, whichever thread raises LayoutChanged. The weak subscription lets the
            // control be collected while MonitorHelper.Instance lives on.
            WeakEventManager<MonitorHelper, EventArgs>.AddHandler(
                 MonitorHelper.Instance,
                           nameof(MonitorHelper.LayoutChanged),
                 (s, e) => Dispatcher.InvokeAsync(() => LoadScreens()));
        }

        public ObservableCollection<MonitorChoice> Monitors
        {
            get { return (ObservableCollection<MonitorChoice>)GetValue(MonitorsProperty); }
            set { SetValue(MonitorsProperty, value); }
        }

        public Brush ScreenBorderBrush
        {
            get { return (Brush)GetValue(ScreenBorderBrushProperty); }
            set { SetValue(ScreenBorderBrushProperty, value); }
        }

        public Thickness ScreenBorderThickess
        {
            get { return (Thickness)GetValue(ScreenBorderThickessProperty); }
            set { SetValue(ScreenBorderThickessProperty, value); }
        }

        public bool ShowLabels
        {
            get { return (bool)GetValue(ShowLabelsProperty); }
            set { SetValue(ShowLabelsProperty, value); }
        }

        /// <summary>
        /// LoadScreens rebuilds this from scratch each time, and every new item starts unselected
        /// until UpdateSelection runs.
        /// </summary>
        protected List<ScreenModel> Model { get; private set; }

        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            base.OnRenderSizeChanged(sizeInfo);

            // The rectangles are positioned in control pixels, so any size change needs a full
            // rebuild.
            LoadScreens();
        }

        public event RoutedEventHandler SelectionChanged;

        private void Grid_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            var scr = (sender as FrameworkElement).DataContext as ScreenModel;
            // This toggles only the item's highlight and leaves Monitors untouched. The next
            // reload or collection change re-derives IsSelected from Monitors, so a toggle
            // survives only if the host also changes Monitors in response to SelectionChanged.
            scr.IsSelected = !scr.IsSelected;

            SelectionChanged?.Invoke(this, e);
        }

        private void MonitorCollectionChanged(DependencyPropertyChangedEventArgs e)
        {
            if (e.OldValue != null)
            {
                // The weak subscription keeps the bound collection from holding this control
                // alive. A null old or new value is simply skipped.
                WeakEventManager<ObservableCollection<MonitorChoice>, System.Collections.Specialized.NotifyCollectionChangedEventArgs>.RemoveHandler(
                   e.OldValue as ObservableCollection<MonitorChoice>,
                             nameof(ObservableCollection<MonitorChoice>.CollectionChanged),
                   Monitors_CollectionChanged);
            }
            if (e.NewValue != null)
            {
                WeakEventManager<ObservableCollection<MonitorChoice>, System.Collections.Specialized.NotifyCollectionChangedEventArgs>.AddHandler(
                   e.NewValue as ObservableCollection<MonitorChoice>,
                             nameof(ObservableCollection<MonitorChoice>.CollectionChanged),
                   Monitors_CollectionChanged);
            }
            UpdateSelection();
        }

        private void Monitors_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            UpdateSelection();
        }

        /// <summary>
        /// Maps the bounding box of all displays into the control with one uniform scale and
        /// centres the result, which keeps both relative positions and aspect ratio.
        /// </summary>
        private void LoadScreens()
        {
            var monitors = MonitorHelper.AttachedMonitors.ToList();
            var model = new List<ScreenModel>();
            if (monitors.Count > 0 && ActualWidth > 0 && ActualHeight > 0)
            {
                // Displays to the left of or above the primary can have negative desktop
                // coordinates. Subtracting these minima moves the origin of the bounding box to
                // zero.
                double left = monitors.Min(i => i.Bounds.Left);
                double top = monitors.Min(i => i.Bounds.Top);
                double width = monitors.Max(i => i.Bounds.Right) - left;
                double height = monitors.Max(i => i.Bounds.Bottom) - top;
                // Example: two 1920x1080 displays side by side at x 0 and x 1920 give a 3840x1080
                // box. In a 400x200 control, scale is min(0.104, 0.185) = 0.104 and offsetX is 0.
                // offsetY is (200 - 112.5) / 2 = 43.75. The second display lands at Left 200 with
                // size 200x112.5.
                double scale = Math.Min(ActualWidth / width, ActualHeight / height);
                double offsetX = (ActualWidth - width * scale) / 2;
                double offsetY = (ActualHeight - height * scale) / 2;
                model.AddRange(monitors.Select(m => new ScreenModel
                {
                    screen = m,
                    Index = m.Number,
                    Left = offsetX + (m.Bounds.Left - left) * scale,
                    Top = offsetY + (m.Bounds.Top - top) * scale,
                    Width = m.Bounds.Width * scale,
                    Height = m.Bounds.Height * scale
                }));
            }
            Model = model;
            // A plain List raises no change notifications, so the new model is handed over by
            // reassigning ItemsSource instead of by editing the old list.
            ic.ItemsSource = Model;
            // The new items all start unselected, so the highlight has to be restored from
            // Monitors.
            UpdateSelection();
        }

        private void UpdateSelection()
        {
            if (Model != null)
            {
                foreach (var m in Model)
                {
                    // An item is selected when any MonitorChoice's Monitor matches it, either
                    // exactly or approximately. When Monitors is null, the comparison is null ==
                    // true, which is false, so every item is cleared.
                    m.IsSelected = Monitors?.Any(i => m.screen.IsSameMonitor(i.Monitor) || m.screen.IsSameMonitorApproximate(i.Monitor)) == true;
                }
            }
            // This is raised on every pass, including each resize and layout rebuild, even when no
            // IsSelected value changed.
            SelectionChanged?.Invoke(this, new RoutedEventArgs());
        }

        internal List<TaltaZa.MonitorExtendedInfos.Monitor> GetSelection()
        {
            // Never returns null. When there is no model yet, an empty list is returned.
            return Model?.Where(i => i.IsSelected)?.Select(i => i.screen)?.ToList() ?? new List<TaltaZa.MonitorExtendedInfos.Monitor>();
        }
    }
}
