/*
 * Draws the attached displays as scaled rectangles laid out like the desktop and lets the user
 * pick at most one of them, exposed through the two-way SelectedMonitor property. LoadScreens
 * rebuilds the ScreenModel items from MonitorHelper.AttachedMonitors on creation, on resize and on
 * display layout changes. The static UpdateSelection then highlights the item that matches
 * SelectedMonitor. A click selects that item and writes its monitor to SelectedMonitor, whose
 * change callback runs UpdateSelection again. A double click also raises ScreenDoubleClick.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using TaltaZa.MonitorExtendedInfos;

namespace SolnoLio
{
    public partial class ScreenPicker : UserControl
    {
        /// <summary>
        /// View item for one display. The setters drop values equal to the current one, and Left
        /// and Top also announce Margin because Margin is derived from them.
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
                    OnPropertyChanged(nameof(Margin));
                    OnPropertyChanged(nameof(Left));
                }
            }

            public Thickness Margin
            {
                get
                {
                    // Gives the top-left placement of the rectangle inside the control and is
                    // recomputed on every read.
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

        public static readonly DependencyProperty ScreenBorderBrushProperty = DependencyProperty.Register(
            nameof(ScreenBorderBrush),
            typeof(Brush),
            typeof(ScreenPicker),
            new PropertyMetadata(new SolidColorBrush(Colors.Red)));

        public static readonly DependencyProperty ScreenBorderThickessProperty = DependencyProperty.Register(
            nameof(ScreenBorderThickess),
            typeof(Thickness),
            typeof(ScreenPicker),
            new PropertyMetadata(new Thickness(1)));

        /// <summary>
        /// The property binds two-way by default, so a plain binding receives the monitor picked by
        /// a click. The callback re-highlights whenever the value changes, whether from a binding
        /// or from a click.
        /// </summary>
        public static readonly DependencyProperty SelectedMonitorProperty = DependencyProperty.Register(
            nameof(SelectedMonitor),
            typeof(TaltaZa.MonitorExtendedInfos.Monitor),
            typeof(ScreenPicker),
            new FrameworkPropertyMetadata(
                null,
                FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                (d, e) => (d as ScreenPicker).SelectedMonitorChanged()));

        public static readonly DependencyProperty ShowLabelsProperty = DependencyProperty.Register(
            nameof(ShowLabels),
            typeof(bool),
            typeof(ScreenPicker),
            new PropertyMetadata(true));

        public ScreenPicker()
        {
            InitializeComponent();

            // ActualWidth and ActualHeight are still zero here, so the model comes out empty.
            // OnRenderSizeChanged supplies the first real layout.
            LoadScreens();

            // The rebuild is queued through Dispatcher so it runs on this control's thread. The
            // weak handler does not keep the control reachable from MonitorHelper.Instance.
            WeakEventManager<MonitorHelper, EventArgs>.AddHandler(
                 MonitorHelper.Instance,
                           nameof(MonitorHelper.LayoutChanged),
                 (s, e) => Dispatcher.InvokeAsync(() => LoadScreens()));
        }

        /// <summary>
        /// Carries the monitor of the rectangle that was double-clicked.
        /// </summary>
        public event EventHandler<TaltaZa.MonitorExtendedInfos.Monitor> ScreenDoubleClick;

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

        public TaltaZa.MonitorExtendedInfos.Monitor SelectedMonitor
        {
            get { return (TaltaZa.MonitorExtendedInfos.Monitor)GetValue(SelectedMonitorProperty); }
            set { SetValue(SelectedMonitorProperty, value); }
        }

        public bool ShowLabels
        {
            get { return (bool)GetValue(ShowLabelsProperty); }
            set { SetValue(ShowLabelsProperty, value); }
        }

        protected List<ScreenModel> Model { get; private set; }

        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            base.OnRenderSizeChanged(sizeInfo);

            // Rectangle positions depend on the control size, so every resize rebuilds them.
            LoadScreens();
        }

        /// <summary>
        /// Works only from its arguments. It prefers an exact IsSameMonitor match and falls back to
        /// IsSameMonitorApproximate, so at most one item ends up selected and all others are
        /// cleared. When nothing matches, no item stays selected.
        /// </summary>
        private static void UpdateSelection(TaltaZa.MonitorExtendedInfos.Monitor oldScreen, List<ScreenModel> model)
        {
            if (model != null)
            {
                // The approximate test runs only when no item matches exactly, so an exact match
                // later in the list wins over an earlier approximate one.
                var selectedScreen = model.FirstOrDefault(i => i.screen.IsSameMonitor(oldScreen)) ??
                    model.FirstOrDefault(i => i.screen.IsSameMonitorApproximate(oldScreen));

                if (selectedScreen != null)
                    selectedScreen.IsSelected = true;

                foreach (var s in model.Where(i => i != selectedScreen))
                    s.IsSelected = false;
            }
        }

        private void Grid_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            var scr = (sender as FrameworkElement).DataContext as ScreenModel;
            // Selects the clicked item and clears all the others. Assigning SelectedMonitor fires
            // SelectedMonitorChanged when the value differs, which applies the same selection
            // again through UpdateSelection.
            foreach (var s in Model)
            {
                s.IsSelected = scr == s;
                if (s.IsSelected)
                    SelectedMonitor = s.screen;
            }

            // The first click of a double click has already selected this item, so the event
            // reports the display that is highlighted.
            if (e.ClickCount == 2)
            {
                ScreenDoubleClick?.Invoke(this, scr.screen);
            }
        }

        /// <summary>
        /// Rebuilds one rectangle per attached display: the desktop layout scaled to fit the
        /// control and centred in it, labelled with the display number. Empty until the control
        /// has a size.
        /// </summary>
        private void LoadScreens()
        {
            var monitors = MonitorHelper.AttachedMonitors.ToList();
            var model = new List<ScreenModel>();
            if (monitors.Count > 0 && ActualWidth > 0 && ActualHeight > 0)
            {
                double left = monitors.Min(i => i.Bounds.Left);
                double top = monitors.Min(i => i.Bounds.Top);
                double width = monitors.Max(i => i.Bounds.Right) - left;
                double height = monitors.Max(i => i.Bounds.Bottom) - top;
                // Example: a 1920x1080 display at y 0 with a second one directly above it at y
                // -1080 gives a 1920x2160 box. In a 300x300 control, scale is min(0.156, 0.139) =
                // 0.139 and offsetX is (300 - 266.7) / 2 = 16.7. The upper display gets Top 0 and
                // the lower one gets Top 150.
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
            ic.ItemsSource = Model;
            // The new items start unselected, so the highlight is restored from SelectedMonitor
            // using the same exact-then-approximate matching.
            UpdateSelection(SelectedMonitor, Model);
        }

        private void SelectedMonitorChanged()
        {
            // Runs for changes from bindings as well as from clicks. Model may still be null or
            // empty at this point, and UpdateSelection handles both.
            UpdateSelection(SelectedMonitor, Model);
        }
    }
}
