/*
 * A small control window for an OverlayLayoutManager: its buttons forward to the manager to add,
 * save, edit, remove parts and stop, and its visibility toggles flip manager flags, then raise
 * this window again. A JsonPlacementPersister is attached in the constructor to keep the window
 * placement. Topmost is set on mouse-down and activation and cleared on deactivation, so the
 * window stays above others only while in use. Closing stops the manager and restores the main
 * window, except after CloseSilent.
 */
using GongSolutions.Wpf.DragDrop;
using SimHub.Plugins.OutputPlugins.Dash.WPFUI;
using SimHub.Plugins.OutputPlugins.GraphicalDash.Overlays;
using System;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using SimHub.Plugins.UI;
using TaltaZa.WPF.WindowHelper;
using TaltaZa.WPF.WindowPlacementStore;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash
{
    /// <summary>
    /// Logique d'interaction pour OverlayLayoutControlWindow.xaml
    /// </summary>
    public partial class OverlayLayoutControlWindow : SHMetroWindow
    {
        /// <summary>
        /// Set only by CloseSilent and read by the Closing handler to skip restoring the main
        /// window.
        /// </summary>
        bool closeSilent = false;

        /// <summary>
        /// Backed by a dependency property so the XAML can bind to the manager; the private setter
        /// is used once, in the constructor, after InitializeComponent.
        /// </summary>
        public OverlayLayoutManager OverlayLayoutManager
        {
            get { return (OverlayLayoutManager)GetValue(OverlayLayoutManagerProperty); }
            private set { SetValue(OverlayLayoutManagerProperty, value); }
        }

        /// <summary>
        /// Pass-through to the manager's flag; this window keeps no copy of its own.
        /// </summary>
        public bool ForceHide
        {
            get
            {
                return OverlayLayoutManager.ForceHide;
            }
            set
            {
                OverlayLayoutManager.ForceHide = value;
            }
        }

        // Using a DependencyProperty as the backing store for OverlayLayoutManager.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty OverlayLayoutManagerProperty =
            DependencyProperty.Register("OverlayLayoutManager", typeof(OverlayLayoutManager), typeof(OverlayLayoutControlWindow), new PropertyMetadata(null));

        /// <summary>
        /// Builds a manager over a fresh OverlayLayout.Create() result when no manager is supplied.
        /// </summary>
        public OverlayLayoutControlWindow() : this(new OverlayLayoutManager(OverlayLayout.Create(), false))
        {
        }

        /// <summary>
        /// Needs Application.Current.MainWindow to exist, since its Icon is read here. The title is
        /// copied once from the layout, so later changes to the layout title do not reach the
        /// window.
        /// </summary>
        public OverlayLayoutControlWindow(OverlayLayoutManager manager)
        {
            var placementPersister = new JsonPlacementPersister();
            placementPersister.Attach(this);
            // ensure that this window is on top
            PreviewMouseDown += (s, e) =>
            {
                Topmost = true;
                BringTofront();
            };
            Activated += (s, e) =>
            {
                Topmost = true;
                BringTofront();
            };
            // reset topmost property to false after losing focus to another window
            Deactivated += (s, e) =>
            {
                Topmost = false;
            };

            Icon = Application.Current.MainWindow.Icon;
            InitializeComponent();
            OverlayLayoutManager = manager;
            Closing += OverlayEditor_Closing;
            StateChanged += OverlayEditor_StateChanged;
            Title = manager.OverlayLayout.Title;
        }

        /// <summary>
        /// Passing IntPtr.Zero as the insert-after handle puts the window at the top of the
        /// z-order. The NOMOVE, NOSIZE and NOACTIVATE flags keep its position and size and do not
        /// take focus.
        /// </summary>
        public void BringTofront()
        {
            IntPtr hWnd = new System.Windows.Interop.WindowInteropHelper(this).Handle;
            Taskbar.SetWindowPos(hWnd, IntPtr.Zero, 0, 0, 0, 0, Taskbar.SetWindowPosFlags.NOMOVE | Taskbar.SetWindowPosFlags.NOSIZE | Taskbar.SetWindowPosFlags.NOACTIVATE | Taskbar.SetWindowPosFlags.SHOWWINDOW);
        }

        /// <summary>
        /// A maximize is undone at once by switching back to Normal.
        /// </summary>
        private void OverlayEditor_StateChanged(object sender, EventArgs e)
        {
            // prevents maximizing of window
            if (WindowState == WindowState.Maximized)
                WindowState = WindowState.Normal;
        }

        private void OverlayEditor_Closing(object sender, CancelEventArgs e)
        {
            // The manager is stopped before the main window is restored, on every close path.
            OverlayLayoutManager.Stop();
            if (!closeSilent)
            {
                var mainWindow = Application.Current.MainWindow as IMainWindow;
                mainWindow.Restore();
            }
        }

        private async void AddOverlay_Click(object sender, RoutedEventArgs e)
        {
            await OverlayLayoutManager.AddOverlay(this);
        }

        private void Rectangle_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // The clicked element's DataContext is the part to remove.
            OverlayLayoutManager.RemovePart((sender as FrameworkElement).DataContext as OverlayLayoutPart);
        }

        private async void ButtonSave_Click(object sender, RoutedEventArgs e)
        {
            await OverlayLayoutManager.SaveOverlay(this);
        }

        internal void RestartOverlays()
        {
            OverlayLayoutManager.RestartLayout();
        }

        private async void btnEdit_Click(object sender, RoutedEventArgs e)
        {
            await StartEdit();
        }

        internal void CloseSilent()
        {
            // The flag must be set before Close, because the Closing handler reads it during that
            // call.
            this.closeSilent = true;
            this.Close();
        }

        internal async Task StartEdit()
        {
            // The window is hidden while the manager's edit task runs and shown again once it
            // completes.
            Visibility = Visibility.Hidden;
            await OverlayLayoutManager.EditLayout(this);
            Visibility = Visibility.Visible;
        }

        private void btnStop_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private async void ForceVisibilityToggle_Click(object sender, RoutedEventArgs e)
        {
            OverlayLayoutManager.ForceShow = !OverlayLayoutManager.ForceShow;
            // Waits 30 ms after the flag change, then raises this window through the dispatcher
            // without activating it; the other two toggles follow the same pattern.
            await Task.Delay(30);
            await Dispatcher.InvokeAsync(() => BringTofront());
        }


        private async void ForceHideToggle_Click(object sender, RoutedEventArgs e)
        {
            OverlayLayoutManager.ForceHide = !OverlayLayoutManager.ForceHide;
            await Task.Delay(30);
            await Dispatcher.InvokeAsync(() => BringTofront());
        }

        /// <summary>
        /// Forward for callers outside this window; the manager decides what toggling means.
        /// </summary>
        internal async Task ToggleEdit()
        {
            await OverlayLayoutManager.ToggleEdit();
        }

        private async void AutoVisibilityToggle_Click(object sender, RoutedEventArgs e)
        {
            OverlayLayoutManager.Auto = !OverlayLayoutManager.Auto;
            await Task.Delay(30);
            await Dispatcher.InvokeAsync(() => BringTofront());
        }

        /// <summary>
        /// Forward for outside callers, like ToggleEdit.
        /// </summary>
        internal void ToggleVisibility()
        {
            OverlayLayoutManager.ToggleVisibility();
        }
    }
}
