/*
 * Shows a control in a dimmed overlay on top of the owner window's main grid. OpenFlyout hooks the
 * window's back mouse button and takes down any flyout still shown. It then builds a mask grid
 * holding a fading dimming border and a canvas with a rounded border around the control, and
 * places the mask at the top of the grid's z-order. CloseFlyout fades both parts out and removes
 * the mask when the dimming fade completes; the back-button hook is released at that point. Size
 * changes of the owner and of the window call UpdateOverlayBounds.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Input;
using System.Windows.Media.Animation;

namespace SimHub.Plugins.UI
{
    /// <summary>
    /// Manages a flyout control shown over the owner window's root grid.
    /// Closable via the MouseBack button.
    /// </summary>
    public partial class FlyoutManager
    {
        /// <summary>
        /// Records whether OnPreviewMouseDown is attached to parentWindow, so hooking and unhooking
        /// each happen only once.
        /// </summary>
        private bool isMouseBackHooked = false;
        private readonly FrameworkElement ownerControl;
        /// <summary>
        /// The window found from the owner at open time. The back-button and size handlers are
        /// removed from this window.
        /// </summary>
        Window parentWindow;
        private Grid rootGrid;
        private Grid maskLayer;
        private Canvas overlayCanvas;
        private Border flyoutHost;

        private Border dimmingOverlay;
        /// <summary>
        /// Duration in milliseconds of every fade in and out.
        /// </summary>
        private const int Animationtime = 150;

        public FlyoutManager(FrameworkElement owner)
        {
            ownerControl = owner ?? throw new ArgumentNullException(nameof(owner));
            // The weak subscription keeps the owner's SizeChanged event from holding this manager
            // alive.
            WeakEventManager<FrameworkElement, SizeChangedEventArgs>
                .AddHandler(owner, "SizeChanged", OnSizeChanged);
        }

        public void OpenFlyout(Control settingsControl)
        {
             // The hook comes before the window lookups below; if those throw, the hook remains
             // attached.
             HookBackMouseButton();

            // Take down a flyout that is still open before building a new one
            if (maskLayer != null)
            {
                // The old mask is removed at once, without a fade. Nulling flyoutHost and
                // overlayCanvas makes EnsureOverlayCanvas and EnsureFlyoutHost build new ones
                // instead of returning early.
                rootGrid?.Children.Remove(maskLayer);
                if (flyoutHost != null)
                    flyoutHost.Child = null;
                flyoutHost = null;
                overlayCanvas = null;
            }

            parentWindow = Window.GetWindow(ownerControl);
            // Throws InvalidOperationException when the window lacks the expected named elements.
            rootGrid = LocateWindowRootGrid(parentWindow);
            maskLayer = new Grid
            {
                Background = Brushes.Transparent,
                Visibility = Visibility.Visible,
                IsHitTestVisible = true
            };
            // Spans three rows of the root grid so the mask covers them.
            Grid.SetRowSpan(maskLayer, 3);

            // Add dimming overlay
            dimmingOverlay = new Border
            {
                Background = parentWindow.Background,
                Opacity = 0
            };
            maskLayer.Children.Add(dimmingOverlay);
            var fadeIn = new DoubleAnimation(0, 0.8, TimeSpan.FromMilliseconds(Animationtime));
            dimmingOverlay.BeginAnimation(UIElement.OpacityProperty, fadeIn);

            // Ensure mask layer is on top
            Panel.SetZIndex(maskLayer, int.MaxValue);
            rootGrid.Children.Add(maskLayer);

            // The canvas is added after the dimming border, so the flyout is drawn above the
            // dimming.
            EnsureOverlayCanvas();
            EnsureFlyoutHost(settingsControl);
            UpdateOverlayBounds();

            // Resize updates
            WeakEventManager<FrameworkElement, SizeChangedEventArgs>
                .AddHandler(parentWindow, "SizeChanged", OnSizeChanged);
        }

        /// <summary>
        /// Closes the flyout and cleans up event handlers and UI elements.
        /// </summary>
        public void CloseFlyout()
        {
            // Fade out flyout content
            if (flyoutHost != null)
            {
                // The fade-out starts from 1 even if the fade-in has not finished.
                var fadeArgs = new DoubleAnimation(1,0, TimeSpan.FromMilliseconds(Animationtime));
                flyoutHost.BeginAnimation(UIElement.OpacityProperty, fadeArgs);
            }
            // Fade out dimming overlay, then remove mask
            if (dimmingOverlay != null)
            {
                var fadeOut = new DoubleAnimation(0.8, 0, TimeSpan.FromMilliseconds(Animationtime));
                // The callback removes only the mask it was started for, and clears the fields
                // only when no newer flyout has been opened during the fade.
                var closingGrid = rootGrid;
                var closingMask = maskLayer;
                fadeOut.Completed += (s, e) =>
                {
                    if (closingGrid != null && closingMask != null)
                    {
                        closingGrid.Children.Remove(closingMask);
                    }
                    if (maskLayer != closingMask)
                        return;
                    flyoutHost = null;
                    overlayCanvas = null;
                    maskLayer = null;
                    dimmingOverlay = null;
                    UnhookBackMouseButton();
                };
                dimmingOverlay.BeginAnimation(UIElement.OpacityProperty, fadeOut);
                // Host and canvas are cleared at once, so an open during the fade builds new ones.
                // maskLayer and dimmingOverlay stay until the fade completes.
                flyoutHost = null;
                overlayCanvas = null;
            }
            else
            {
                // Without a dimming overlay there is no fade to wait for, so cleanup happens
                // immediately.
                if (rootGrid != null && maskLayer != null)
                {
                    rootGrid.Children.Remove(maskLayer);
                }
                flyoutHost = null;
                overlayCanvas = null;
                maskLayer = null;
                dimmingOverlay = null;
                UnhookBackMouseButton();
            }

            // Only the window subscription is removed; the owner subscription made in the
            // constructor stays.
            WeakEventManager<FrameworkElement, SizeChangedEventArgs>
                .RemoveHandler(parentWindow, "SizeChanged", OnSizeChanged);
        }

        private void OnSizeChanged(object sender, SizeChangedEventArgs e)
        {
            UpdateOverlayBounds();
        }

        private void EnsureOverlayCanvas()
        {
            if (overlayCanvas != null)
                return;

            overlayCanvas = new Canvas();
            maskLayer.Children.Add(overlayCanvas);
        }

        private void EnsureFlyoutHost(Control settingsControl)
        {
            if (flyoutHost != null)
                return;

            // A WPF element can have only one logical parent, so the control is detached from a
            // Border still hosting it before it becomes the Child of the new one.
            if (settingsControl != null && settingsControl.Parent is Border previousHost)
                previousHost.Child = null;

            flyoutHost = new Border
            {
                Background = Application.Current.TryFindResource("GrayBrush10") as Brush,
                Child = settingsControl,
                CornerRadius = new CornerRadius(4),
                Padding = new Thickness(10),
                IsHitTestVisible = true,
                Opacity = 0
            };
            overlayCanvas.Children.Add(flyoutHost);
            var fadeIn = new DoubleAnimation(0, 1, TimeSpan.FromMilliseconds(Animationtime));
            flyoutHost.BeginAnimation(UIElement.OpacityProperty, fadeIn);
        }

        /// <summary>
        /// Subscribes to the owner window's XButton1 (MouseBack) for closing.
        /// </summary>
        private void HookBackMouseButton()
        {
            if (isMouseBackHooked)
                return;

            // parentWindow is set here too, so unhooking later targets the same window.
            parentWindow = Window.GetWindow(ownerControl);
            if (parentWindow != null)
            {
                parentWindow.PreviewMouseDown += OnPreviewMouseDown;
                isMouseBackHooked = true;
            }
        }

        /// <summary>
        /// Unsubscribes from the XButton1 (MouseBack) event.
        /// </summary>
        private void UnhookBackMouseButton()
        {
            if (!isMouseBackHooked || parentWindow == null)
                return;

            parentWindow.PreviewMouseDown -= OnPreviewMouseDown;
            isMouseBackHooked = false;
        }

        private void OnPreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // XButton1 is the back mouse button. The event is not marked handled, so it keeps
            // routing.
            if (e.ChangedButton == MouseButton.XButton1)
            {
                CloseFlyout();
            }
        }

        // This assumes that the window hosts its UI in an element named PART_Content
        // that contains a Grid named grdmain.
        private Grid LocateWindowRootGrid(Window window)
        {
            // Two-step search: PART_Content anywhere in the window's visual tree, then grdmain
            // beneath it. Either one missing throws InvalidOperationException.
            if (FindElementByName(window, "PART_Content") is not FrameworkElement contentElement)
            {
                throw new InvalidOperationException("PART_Content not found.");
            }
            if (FindElementByName(contentElement, "grdmain") is not Grid rootGrid)
            {
                throw new InvalidOperationException("Grid named 'root' not found inside PART_Content.");
            }
            return rootGrid;
        }

        /// <summary>
        /// Depth-first search of the visual tree, checking each element before its children and the
        /// children in index order. Returns the first match or null; elements not yet in the visual
        /// tree are not found.
        /// </summary>
        private static DependencyObject FindElementByName(DependencyObject parent, string name)
        {
            if (parent is FrameworkElement localElement && localElement.Name == name)
            {
                return localElement;
            }

            int childCount = VisualTreeHelper.GetChildrenCount(parent);
            for (int i = 0; i < childCount; i++)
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
