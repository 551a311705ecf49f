/*
 * Draws the title bar and on-screen controls of a dash window and fades them in and out depending
 * on where the cursor is. A 5 ms timer polls the cursor and compares it with the owner window's
 * placement rectangle. Inside that rectangle the bar fades in, and click-through is switched off
 * while a button, the title or the dash controls are hovered. Outside it, a 1 s timer fades the
 * bar out. Any touch on the owner window hides the bar at once and makes the next poll skip its
 * hover check. Button clicks are raised as events for the owner to handle, and the content is
 * scaled from the bar's width and BaseScale.
 */
using GameReaderCommon;
using NCalc;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using TaltaZa.Extensions;
using TaltaZa.WPF;
using SimHub.Plugins.OutputPlugins.GraphicalDash.Windows.Controls;
using SimHub.Plugins.OutputPlugins.GraphicalDash.Models;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.Windows
{
    public partial class DashWindowTitleBar : UserControl
    {
        public static readonly DependencyProperty AllowTitleBarMovingProperty = DependencyProperty.Register("AllowTitleBarMoving", typeof(bool), typeof(DashWindowTitleBar), new PropertyMetadata(true));
        /// <summary>
        /// BaseScale is a percentage, so 100 means no extra scaling; every change rescales the
        /// container right away.
        /// </summary>
        public static readonly DependencyProperty BaseScaleProperty = DependencyProperty.Register("BaseScale", typeof(double), typeof(DashWindowTitleBar), new PropertyMetadata(100.0, delegate(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as DashWindowTitleBar).ScaleControls();
        }));
        public static readonly DependencyProperty ClickThroughProperty = DependencyProperty.Register("ClickThrough", typeof(bool), typeof(DashWindowTitleBar), new PropertyMetadata(false));
        public static readonly DependencyProperty OverlayModeProperty = DependencyProperty.Register("OverlayMode", typeof(bool), typeof(DashWindowTitleBar), new PropertyMetadata(false));
        /// <summary>
        /// Changing the owner subscribes this bar to the new window's touch events; the new value
        /// is dereferenced directly.
        /// </summary>
        public static readonly DependencyProperty OwnerWindowProperty = DependencyProperty.Register("OwnerWindow", typeof(DashWindowCore), typeof(DashWindowTitleBar), new PropertyMetadata(null, delegate(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as DashWindowTitleBar).OwnerWindowChanged();
        }));
        public static readonly DependencyProperty ShowDevToolsButtonProperty = DependencyProperty.Register("ShowDevToolsButton", typeof(bool), typeof(DashWindowTitleBar), new PropertyMetadata(false));
        public static readonly DependencyProperty ShowMaximizeProperty = DependencyProperty.Register("ShowMaximize", typeof(bool), typeof(DashWindowTitleBar), new PropertyMetadata(true));
        public static readonly DependencyProperty ShowMinimizeProperty = DependencyProperty.Register("ShowMinimize", typeof(bool), typeof(DashWindowTitleBar), new PropertyMetadata(true));
        public static readonly DependencyProperty ShowOnScreenControlsProperty = DependencyProperty.Register("ShowOnScreenControls", typeof(bool), typeof(DashWindowTitleBar), new PropertyMetadata(true));
        public static readonly DependencyProperty ShowOnTopButtonProperty = DependencyProperty.Register("ShowOnTopButton", typeof(bool), typeof(DashWindowTitleBar), new PropertyMetadata(true));
        public static readonly DependencyProperty ShowOverlayPlacementLayerProperty = DependencyProperty.Register("ShowOverlayPlacementLayer", typeof(bool), typeof(DashWindowTitleBar), new PropertyMetadata(false));
        public static readonly DependencyProperty ShowRendererToggleProperty = DependencyProperty.Register("ShowRendererToggle", typeof(bool), typeof(DashWindowTitleBar), new PropertyMetadata(false));
        public static readonly DependencyProperty ShowTitleProperty = DependencyProperty.Register("ShowTitle", typeof(bool), typeof(DashWindowTitleBar), new PropertyMetadata(true));
        public static readonly DependencyProperty ShowTransparencyButtonProperty = DependencyProperty.Register("ShowTransparencyButton", typeof(bool), typeof(DashWindowTitleBar), new PropertyMetadata(true));
        /// <summary>
        /// Set by any touch on the owner window; the next mouse poll then skips its hover logic and
        /// clears the flag, so a touch cannot immediately fade the bar back in.
        /// </summary>
        private bool lastMoveWasTouch;
        /// <summary>
        /// Fades titleAndBorder out; it is stopped before showsb begins, and the reverse, so the
        /// two fades never run against each other.
        /// </summary>
        private Storyboard closesb;
        /// <summary>
        /// One-shot countdown: when it ticks it hides the bar and stops itself, and Show restarts
        /// it.
        /// </summary>
        private DispatcherTimer controlsDisplayer;
        private DispatcherTimer mouseTimer;
        /// <summary>
        /// Cursor position from the previous poll; when the cursor has not moved, a tick only
        /// updates the bookkeeping.
        /// </summary>
        private Point oldP;
        private Storyboard showsb;

        public event DashWindowControls.CommandClickedDelegate CommandClicked;

        public event EventHandler RendererToggle;

        public event EventHandler ShowDevTools;

        public event EventHandler ShowSettings;

        public event EventHandler StopLayoutEdition;

        public event EventHandler SwitchTransparency;

        public event EventHandler ToggleMaximize;

        public bool AllowTitleBarMoving
        {
            get { return (bool)GetValue(AllowTitleBarMovingProperty); }
            set { SetValue(AllowTitleBarMovingProperty, value); }
        }

        public double BaseScale
        {
            get { return (double)GetValue(BaseScaleProperty); }
            set { SetValue(BaseScaleProperty, value); }
        }

        public bool ClickThrough
        {
            get { return (bool)GetValue(ClickThroughProperty); }
            set { SetValue(ClickThroughProperty, value); }
        }

        public bool OverlayMode
        {
            get { return (bool)GetValue(OverlayModeProperty); }
            set { SetValue(OverlayModeProperty, value); }
        }

        public DashWindowCore OwnerWindow
        {
            get { return (DashWindowCore)GetValue(OwnerWindowProperty); }
            set { SetValue(OwnerWindowProperty, value); }
        }

        public bool ShowDevToolsButton
        {
            get { return (bool)GetValue(ShowDevToolsButtonProperty); }
            set { SetValue(ShowDevToolsButtonProperty, value); }
        }

        public bool ShowMaximize
        {
            get { return (bool)GetValue(ShowMaximizeProperty); }
            set { SetValue(ShowMaximizeProperty, value); }
        }

        public bool ShowMinimize
        {
            get { return (bool)GetValue(ShowMinimizeProperty); }
            set { SetValue(ShowMinimizeProperty, value); }
        }

        public bool ShowOnScreenControls
        {
            get { return (bool)GetValue(ShowOnScreenControlsProperty); }
            set { SetValue(ShowOnScreenControlsProperty, value); }
        }

        public bool ShowOnTopButton
        {
            get { return (bool)GetValue(ShowOnTopButtonProperty); }
            set { SetValue(ShowOnTopButtonProperty, value); }
        }

        public bool ShowOverlayPlacementLayer
        {
            get { return (bool)GetValue(ShowOverlayPlacementLayerProperty); }
            set { SetValue(ShowOverlayPlacementLayerProperty, value); }
        }

        public bool ShowRendererToggle
        {
            get { return (bool)GetValue(ShowRendererToggleProperty); }
            set { SetValue(ShowRendererToggleProperty, value); }
        }

        public bool ShowTitle
        {
            get { return (bool)GetValue(ShowTitleProperty); }
            set { SetValue(ShowTitleProperty, value); }
        }
        public bool ShowTransparencyButton
        {
            get { return (bool)GetValue(ShowTransparencyButtonProperty); }
            set { SetValue(ShowTransparencyButtonProperty, value); }
        }

        /// <summary>
        /// Only adds handlers; all four touch events route to the same hide-and-flag handler.
        /// </summary>
        private void OwnerWindowChanged()
        {
            OwnerWindow.TouchUp += new EventHandler<TouchEventArgs>(OwnerWindow_Touch);
            OwnerWindow.TouchDown += new EventHandler<TouchEventArgs>(OwnerWindow_Touch);
            OwnerWindow.TouchEnter += new EventHandler<TouchEventArgs>(OwnerWindow_Touch);
            OwnerWindow.TouchMove += new EventHandler<TouchEventArgs>(OwnerWindow_Touch);
        }

        /// <summary>
        /// Touch has no hover, so the bar is hidden at once instead of waiting for the 1 s
        /// countdown.
        /// </summary>
        private void OwnerWindow_Touch(object sender, TouchEventArgs e)
        {
            lastMoveWasTouch = true;
            CloseControls();
        }

        /// <summary>
        /// Starts true because the bar is visible after construction, so the first CloseControls
        /// call runs the fade-out.
        /// </summary>
        private bool shown = true;

        public DashWindowTitleBar()
        {
            InitializeComponent();
            controlsDisplayer = new DispatcherTimer(DispatcherPriority.Render);
            controlsDisplayer.Interval = TimeSpan.FromSeconds(1.0);
            // A weak handler keeps the timer's event subscription from holding this control alive.
            WeakEventManager<DispatcherTimer, EventArgs>.AddHandler(controlsDisplayer, "Tick", new EventHandler<EventArgs>(ControlsDisplayer_Tick));
            controlsDisplayer.Start();
            mouseTimer = new DispatcherTimer(DispatcherPriority.Render);
            // Polls the cursor about 200 times per second, starting from construction.
            mouseTimer.Interval = TimeSpan.FromMilliseconds(5.0);
            WeakEventManager<DispatcherTimer, EventArgs>.AddHandler(mouseTimer, "Tick", new EventHandler<EventArgs>(MouseTimer_Tick));
            mouseTimer.Start();
            CreateOpenAnimation();
            CreateCloseAnimation();
        }

        /// <summary>
        /// Every call restarts the 1 s hide countdown; the fade-in and reopening of dashcontrols
        /// happen only when the bar is currently hidden.
        /// </summary>
        public void Show()
        {
            // Stopping before starting again resets the interval, so the hide delay counts from
            // the latest call.
            controlsDisplayer.Stop();
            if (!shown)
            {
                closesb.Stop();
                showsb.Begin();
                if (dashcontrols.IsControlVisible())
                {
                    dashcontrols.OpenControls();
                }
            }
            shown = true;
            controlsDisplayer.Start();
        }

        protected override void OnPreviewMouseDown(MouseButtonEventArgs e)
        {
            // Raises the owner window before the normal mouse-down handling so a click on the bar
            // also activates the dash.
            OwnerWindow?.BringToFront();
            base.OnPreviewMouseDown(e);
        }

        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            // Scale depends on ActualWidth, so it is recomputed whenever the bar is resized.
            ScaleControls();
        }

        private void BtnTopMost_Click(object sender, RoutedEventArgs e)
        {
            OwnerWindow.Topmost = !OwnerWindow.Topmost;
        }

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            OwnerWindow?.Close();
        }

        private void CloseControls()
        {
            // The guard keeps repeated calls from restarting the fade-out while the bar is already
            // hidden.
            if (shown)
            {
                showsb.Stop();
                closesb.Begin();
                shown = false;
            }
        }

        private void ControlsDisplayer_Tick(object sender, EventArgs e)
        {
            CloseControls();
            // Stops after one tick; the next hide needs a new Start from Show or the mouse poll.
            controlsDisplayer.Stop();
        }

        private void CreateCloseAnimation()
        {
            // The opacity of titleAndBorder goes from 1 to 0 in 0.1 s, at no more than 30 frames
            // per second.
            DoubleAnimation doubleAnimation = new DoubleAnimation
            {
                From = 1.0,
                To = 0.0,
                Duration = new Duration(TimeSpan.FromSeconds(0.1))
            };
            Timeline.SetDesiredFrameRate(doubleAnimation, 30);
            Storyboard.SetTarget(doubleAnimation, titleAndBorder);
            Storyboard.SetTargetProperty(doubleAnimation, new PropertyPath(OpacityProperty));
            closesb = new Storyboard();
            closesb.Children.Add(doubleAnimation);
        }

        private void CreateOpenAnimation()
        {
            // Mirrors the close animation and brings opacity back from 0 to 1.
            DoubleAnimation doubleAnimation = new DoubleAnimation
            {
                From = 0.0,
                To = 1.0,
                Duration = new Duration(TimeSpan.FromSeconds(0.1))
            };
            Timeline.SetDesiredFrameRate(doubleAnimation, 30);
            Storyboard.SetTarget(doubleAnimation, titleAndBorder);
            Storyboard.SetTargetProperty(doubleAnimation, new PropertyPath(OpacityProperty));
            showsb = new Storyboard();
            showsb.Children.Add(doubleAnimation);
        }

        private void DashWindowControls_CommandClicked(object sender, DashActions action)
        {
            CommandClicked?.Invoke(this, action);
        }

        private void Maximize_Click(object sender, RoutedEventArgs e)
        {
            // The window size may change, so the controls are rescaled right after the toggle.
            ToggleMaximize?.Invoke(this, e);
            ScaleControls();
        }

        private void Minimize_Click(object sender, RoutedEventArgs e)
        {
            OwnerWindow.WindowState = WindowState.Minimized;
        }

        private void MouseTimer_Tick(object sender, EventArgs e)
        {
            Point cursorPosition = CursorHelper.GetCursorPosition();
            // Skips the check when the cursor is still, when there is no owner, or when the last
            // input was touch.
            if (!oldP.Equals(cursorPosition) && OwnerWindow != null && !lastMoveWasTouch)
            {
                WINDOWPLACEMENT placement = WindowPlacement.GetPlacement(OwnerWindow);
                // Tests against the window's restored (normal) rectangle, with the left and top
                // edges excluded and the right and bottom edges included.
                if (cursorPosition.X > placement.normalPosition.Left && cursorPosition.Y > (double)placement.normalPosition.Top && cursorPosition.X <= (double)placement.normalPosition.Right && cursorPosition.Y <= (double)placement.normalPosition.Bottom)
                {
                    Show();
                    // A hovered button panel, dash controls or, when moving is allowed, the title
                    // panel keeps the bar visible and clickable.
                    if (DashWindowBase.IsControlHovered(ButtonsPanel, cursorPosition) || (AllowTitleBarMoving && DashWindowBase.IsControlHovered(TitlePanel, cursorPosition)) || dashcontrols.IsMouseOver || DashWindowBase.IsControlHovered(dashcontrols, cursorPosition))
                    {
                        controlsDisplayer.Stop();
                        WindowsServices.SetWindowClickThrough(OwnerWindow, false);
                    }
                    else
                    {
                        // Click-through is enabled only when it is requested, the placement layer
                        // is hidden and the window supports transparency.
                        WindowsServices.SetWindowClickThrough(OwnerWindow, !ShowOverlayPlacementLayer && ClickThrough && OwnerWindow.AllowsTransparency);
                    }
                }
                else
                {
                    // Starts the countdown only if the bar is visible and the countdown is not
                    // already running, so it is not reset on every poll outside the window.
                    if (!controlsDisplayer.IsEnabled && shown)
                    {
                        controlsDisplayer.Start();
                    }
                    WindowsServices.SetWindowClickThrough(OwnerWindow, !ShowOverlayPlacementLayer && ClickThrough && OwnerWindow.AllowsTransparency);
                }
            }
            // Updated on every tick, including skipped ones, so the next tick compares against the
            // latest position.
            oldP = cursorPosition;
            lastMoveWasTouch = false;
        }

        private void OverlayLayerBorder_MouseDown(object sender, MouseButtonEventArgs e)
        {
            OwnerWindow.DragMove();
        }

        private void RendererSwitch_Click(object sender, RoutedEventArgs e)
        {
            RendererToggle?.Invoke(sender, e);
        }

        /// <summary>
        /// Widths of 500 or more give a factor of 1; narrower widths give width/500 but never less
        /// than 0.6. For example, width 300 gives 0.6, width 400 gives 0.8, and width 400 with
        /// BaseScale 150 gives 0.8 × 150 / 100 = 1.2.
        /// </summary>
        private void ScaleControls()
        {
            double scale = 1.0;
            double fullScaleWidth = 500.0;
            if (ActualWidth < fullScaleWidth)
            {
                scale = Math.Max(0.5, ActualWidth / fullScaleWidth);
            }
            // Any other layout transform on container is replaced so the cast below always yields
            // a ScaleTransform.
            if (!(container.LayoutTransform is ScaleTransform))
            {
                container.LayoutTransform = new ScaleTransform();
            }
            if (ActualWidth < fullScaleWidth)
            {
                // This later clamp overwrites the earlier one, so the effective floor is 0.6.
                scale = Math.Max(0.6, ActualWidth / fullScaleWidth);
            }
            (container.LayoutTransform as ScaleTransform).ScaleX = (scale * BaseScale) / 100.0;
            (container.LayoutTransform as ScaleTransform).ScaleY = (scale * BaseScale) / 100.0;
        }

        private void Settings_Click(object sender, RoutedEventArgs e)
        {
            ShowSettings?.Invoke(this, new EventArgs());
        }

        private void ShowDevTools_Click(object sender, RoutedEventArgs e)
        {
            ShowDevTools?.Invoke(this, e);
        }

        private void StopLayoutEdition_Click(object sender, RoutedEventArgs e)
        {
            StopLayoutEdition?.Invoke(this, new EventArgs());
        }

        private void SwitchTransparency_Click(object sender, RoutedEventArgs e)
        {
            SwitchTransparency?.Invoke(this, e);
        }

        private void TitleBackgroundGrid_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // A double-click toggles maximize; a single left press drags the window. DragMove is
            // called only while the left button is down, which WPF requires.
            if (e.LeftButton == MouseButtonState.Pressed && e.ClickCount == 2)
            {
                ToggleMaximize?.Invoke(this, e);
                ScaleControls();
            }
            else if (e.LeftButton == MouseButtonState.Pressed)
            {
                OwnerWindow.DragMove();
            }
        }
        private void DragButton_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // The same left-button check is needed before DragMove for the dedicated drag button.
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                OwnerWindow.DragMove();
            }
        }
    }
}
