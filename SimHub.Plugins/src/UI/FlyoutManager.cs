/*
 * Opens a control as an overlay that sits exactly over an owner element and dims the rest of the
 * window. It finds the window's inner grid by element name and adds a topmost, hit-testable mask
 * layer to it. The mask holds a fading dimming border and a canvas, and the canvas holds a Border
 * host for the control. Size changes of the owner and of the window keep the host aligned through
 * UpdateOverlayBounds. The back mouse button or CloseFlyout fades everything out, and the mask is
 * removed when the dimming fade completes.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Input;
using System.Windows.Media.Animation;

namespace SimHub.Plugins.UI
{
    public partial class FlyoutManager
    {
        /// <summary>
        /// Milliseconds used by every fade-in and fade-out.
        /// </summary>
        private const int Animationtime = 150; // Animation time in ms
        /// <summary>
        /// Keeps the window's PreviewMouseDown handler from being added more than once.
        /// </summary>
        private bool isMouseBackHooked = false;
        private readonly FrameworkElement ownerControl; // ownerControl hosting the flyout
        private Window parentWindow;
        private Grid rootGrid;
        private Grid maskLayer; // Grid mask full window content
        private Canvas overlayCanvas; // Canvas to host the UserControl
        private Border flyoutHost; // Border to host the UserControl
        private Border dimmingOverlay;

        /// <summary>
        /// The weak event manager keeps the owner's SizeChanged from holding this manager alive.
        /// </summary>
        public FlyoutManager(FrameworkElement owner)
        {
            ownerControl = owner ?? throw new ArgumentNullException(nameof(owner));
            WeakEventManager<FrameworkElement, SizeChangedEventArgs>.AddHandler(owner, "SizeChanged", OnSizeChanged);
        }

        /// <summary>
        /// Order matters here: the mask must exist before EnsureOverlayCanvas adds to it, and the
        /// canvas before EnsureFlyoutHost. Throws InvalidOperationException if the window's named
        /// parts cannot be found.
        /// </summary>
        public void OpenFlyout(Control settingsControl)
        {
            // Hook into back mouse button to close the flyout
            HookBackMouseButton();

            // Take down a flyout that is still open before building a new one
            if (maskLayer != null)
            {
                // A flyout still open is removed at once, without a fade. Its control is detached
                // so it can be hosted again. Host and canvas are nulled because the Ensure methods
                // return early while those fields are set.
                rootGrid?.Children.Remove(maskLayer);
                if (flyoutHost != null)
                    flyoutHost.Child = null;
                flyoutHost = null;
                overlayCanvas = null;
            }

            // Get root grid from window
            parentWindow = Window.GetWindow(ownerControl);
            rootGrid = LocateWindowRootGrid(parentWindow);

            // Transparent but hit-testable, so clicks on the window content underneath are blocked
            // while the flyout is open.
            maskLayer = new Grid
            {
                Background = Brushes.Transparent,
                Visibility = Visibility.Visible,
                IsHitTestVisible = true
            };
            Grid.SetRowSpan(maskLayer, 3);

            // Apply dimming to the window content
            dimmingOverlay = new Border
            {
                Background = parentWindow.Background,
                Opacity = 0
            };
            // The dimming border reuses the window's own background and fades from 0 to 0.8
            // opacity over the content.
            maskLayer.Children.Add(dimmingOverlay);

            DoubleAnimation dimAnimation = new DoubleAnimation
            (
                fromValue: 0.0,
                toValue: 0.8,
                duration: TimeSpan.FromMilliseconds(Animationtime)
            );

            dimmingOverlay.BeginAnimation(UIElement.OpacityProperty, dimAnimation);
            // Makes the mask draw above every other child of the root grid.
            Panel.SetZIndex(maskLayer, int.MaxValue); // Ensure mask is on top of all visuals
            rootGrid.Children.Add(maskLayer);

            // Prepare full-screen Canvas overlay
            EnsureOverlayCanvas();

            EnsureFlyoutHost(settingsControl);

            // Positions the new host right away instead of waiting for the next size change.
            UpdateOverlayBounds();

            WeakEventManager<FrameworkElement, SizeChangedEventArgs>.AddHandler(parentWindow, "SizeChanged", OnSizeChanged);
        }

        public void CloseFlyout()
        {
            // --- Animate the flyoutHost UserControl ---
            if (flyoutHost != null)
            {
                DoubleAnimation fadeOutControlAnimation = new DoubleAnimation
                (
                    fromValue: 1.0,
                    toValue: 0.0,
                    duration: TimeSpan.FromMilliseconds(Animationtime)
                );
                // This fade is not awaited. The host disappears when the mask is removed after the
                // dimming fade.
                flyoutHost.BeginAnimation(UIElement.OpacityProperty, fadeOutControlAnimation);
            }

            // --- Animate the dimmingOverlay ---
            // The opacity animation for the dimmingOverlay
            if (dimmingOverlay != null)
            {
                DoubleAnimation fadeOutAnimation = new DoubleAnimation
                (
                    fromValue: 0.8,
                    toValue: 0.0,
                    duration: TimeSpan.FromMilliseconds(Animationtime)
                );

                // When the *dimming overlay's* fade-out animation completes, tear down the whole flyout.
                // This ensures dimming fades out while the UserControl also fades out.
                // Only the mask this fade was started for is removed; a flyout opened during the
                // fade keeps its fields.
                var closingGrid = rootGrid;
                var closingMask = maskLayer;
                fadeOutAnimation.Completed += (s, e) =>
                {
                    if (closingGrid != null && closingMask != null)
                        closingGrid.Children.Remove(closingMask);
                    if (maskLayer != closingMask)
                        return;

                    UnhookBackMouseButton();
                    this.flyoutHost = null;
                    this.overlayCanvas = null;
                    this.maskLayer = null;
                    this.dimmingOverlay = null;
                };
                dimmingOverlay.BeginAnimation(UIElement.OpacityProperty, fadeOutAnimation);
            }
            else
            {
                // Fallback if dimmingOverlay is already gone
                if (rootGrid != null && maskLayer != null)
                    rootGrid.Children.Remove(maskLayer);
                // With no dimming overlay, the mask is torn down at once.
                this.flyoutHost = null;
                this.overlayCanvas = null;
                this.maskLayer = null;
                this.dimmingOverlay = null;
                UnhookBackMouseButton();
            }

            // Only the window's handler is removed. The owner's handler from the constructor stays
            // for the life of this manager.
            WeakEventManager<FrameworkElement, SizeChangedEventArgs>.RemoveHandler(parentWindow, "SizeChanged", OnSizeChanged);
        }

        // Update the overlay when sizes change
        private void OnSizeChanged(object sender, SizeChangedEventArgs e)
        {
            UpdateOverlayBounds();
        }

        /// <summary>
        /// Lays the flyout host over the owner control: same top-left (in root grid coordinates)
        /// and same size. Nothing to do while no flyout is open.
        /// </summary>
        private void UpdateOverlayBounds()
        {
            // TransformToAncestor requires rootGrid to be an ancestor of the owner, so an owner
            // outside that grid is skipped.
            if (flyoutHost == null || rootGrid == null || !ownerControl.IsDescendantOf(rootGrid))
            {
                return;
            }
            // Example: if the owner's corner lies at (200, 80) in the grid, the host is placed at
            // Left 200 and Top 80 with the owner's actual width and height.
            var topLeft = ownerControl.TransformToAncestor(rootGrid).Transform(new Point(0, 0));
            Canvas.SetLeft(flyoutHost, topLeft.X);
            Canvas.SetTop(flyoutHost, topLeft.Y);
            flyoutHost.Width = ownerControl.ActualWidth;
            flyoutHost.Height = ownerControl.ActualHeight;
        }

        private void EnsureOverlayCanvas()
        {
            if (overlayCanvas != null)
            {
                return;
            }

            overlayCanvas = new Canvas();
            maskLayer.Children.Add(overlayCanvas);
        }

        private void EnsureFlyoutHost(Control settingsControl)
        {
            if (flyoutHost != null)
            {
                return;
            }

            // A WPF element can have only one logical parent, so the control is taken out of an
            // earlier host Border before it becomes this one's Child.
            if (settingsControl != null && settingsControl.Parent is Border previousHost)
                previousHost.Child = null;

            // TryFindResource returns null when the brush is missing, which leaves the host with
            // no background.
            flyoutHost = new Border
            {
                Background = (System.Windows.Application.Current.TryFindResource("GrayBrush10") as Brush),
                Child = settingsControl,
                CornerRadius = new CornerRadius(4),
                Padding = new Thickness(10),
                IsHitTestVisible = true,
                Opacity = 0
            };
            overlayCanvas.Children.Add(flyoutHost);
            // Animate fade-in
            DoubleAnimation fadeAnimation = new DoubleAnimation
            (
                fromValue: 0.0,
                toValue: 1.0,
                duration: TimeSpan.FromMilliseconds(Animationtime)
            );
            flyoutHost.BeginAnimation(UIElement.OpacityProperty, fadeAnimation);
        }

        // Hook for back mouse button to close the flyout
        private void HookBackMouseButton()
        {
            if (isMouseBackHooked)
                return;
            // With no window found, nothing is hooked and the back button will not close the
            // flyout.
            parentWindow = Window.GetWindow(ownerControl);
            if (parentWindow != null)
            {
                parentWindow.PreviewMouseDown += OnPreviewMouseDown;
                isMouseBackHooked = true;
            }
        }

        private void UnhookBackMouseButton()
        {
            // Unhooks from the same window that was hooked, as stored in parentWindow.
            if (!isMouseBackHooked || parentWindow == null)
                return;
            parentWindow.PreviewMouseDown -= OnPreviewMouseDown;
            isMouseBackHooked = false;
        }

        private void OnPreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // XButton1 is the mouse's back side button. Using the window's preview event catches
            // it before child elements see it, and the event is not marked handled.
            if (e.ChangedButton == MouseButton.XButton1)
            {
                CloseFlyout();
            }
        }

        /// <summary>
        /// Searches the window for the element named PART_Content, then inside it for a Grid named
        /// grdmain. Either being absent throws InvalidOperationException.
        /// </summary>
        private Grid LocateWindowRootGrid(Window window)
        {
            var content = FindElementByName(window, "PART_Content") as FrameworkElement;
            if (content == null)
                throw new InvalidOperationException("PART_Content not found.");

            var grid = FindElementByName(content, "grdmain") as Grid;
            if (grid == null)
                throw new InvalidOperationException("Grid named 'root' not found inside PART_Content.");

            return grid;
        }

        /// <summary>
        /// Depth-first search in child order through the visual tree, returning the first element
        /// with that name. Elements not yet in the visual tree are not found.
        /// </summary>
        private static DependencyObject FindElementByName(DependencyObject parent, string name)
        {
            if (parent is FrameworkElement fe && fe.Name == name)
                return fe;

            int count = VisualTreeHelper.GetChildrenCount(parent);
            for (int i = 0; i < count; i++)
            {
                var child = VisualTreeHelper.GetChild(parent, i);
                var result = FindElementByName(child, name);
                if (result != null)
                    return result;
            }

            return null;
        }
    }
}
