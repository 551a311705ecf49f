using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace AirspaceSolution
{
    /// <summary>
    /// Shows its content over what is under it, even when that is drawn outside WPF (a hosted
    /// renderer window) or the window is transparent: with EnableAirSpaceFix the content is moved to
    /// a transparent borderless window owned by this control's window and kept over the control's
    /// area; without it the content is shown in place.
    /// </summary>
    public class AirSpaceOverlayControl : ContentControl
    {
        public static readonly DependencyProperty EnableAirSpaceFixProperty =
            DependencyProperty.Register(nameof(EnableAirSpaceFix), typeof(bool), typeof(AirSpaceOverlayControl),
                new PropertyMetadata(false, (d, e) => ((AirSpaceOverlayControl)d).UpdateOverlay()));

        private Window overlay;
        private Window owner;

        public AirSpaceOverlayControl()
        {
            // Opening waits for Loaded because the owner window is only known once the control
            // sits in a window.
            Loaded += (s, e) => UpdateOverlay();
            Unloaded += (s, e) => CloseOverlay();
            // LayoutUpdated follows moves of the control inside its window, and Owner_Changed
            // follows the window itself.
            LayoutUpdated += (s, e) => PlaceOverlay();
        }

        public bool EnableAirSpaceFix
        {
            get => (bool)GetValue(EnableAirSpaceFixProperty);
            set => SetValue(EnableAirSpaceFixProperty, value);
        }

        private void UpdateOverlay()
        {
            if (EnableAirSpaceFix && IsLoaded)
                OpenOverlay();
            else
                CloseOverlay();
        }

        private void OpenOverlay()
        {
            // Nothing happens when an overlay is already open or the control is not in a window.
            // The owner is kept so that CloseOverlay can unhook the same window.
            if (overlay != null || (owner = Window.GetWindow(this)) == null)
                return;
            var content = Content;
            // An element can have only one parent, so the content is taken off this control before
            // the overlay gets it. CloseOverlay gives it back.
            Content = null;
            overlay = new Window
            {
                WindowStyle = WindowStyle.None,
                AllowsTransparency = true,
                Background = Brushes.Transparent,
                ShowInTaskbar = false,
                ShowActivated = false,
                Owner = owner,
                Content = content,
            };
            owner.LocationChanged += Owner_Changed;
            owner.SizeChanged += Owner_Changed;
            // Placed before Show so that the overlay first appears over the control's area.
            PlaceOverlay();
            overlay.Show();
        }

        private void CloseOverlay()
        {
            if (overlay == null)
                return;
            owner.LocationChanged -= Owner_Changed;
            owner.SizeChanged -= Owner_Changed;
            var content = overlay.Content;
            // Detached from the overlay first, so that this control can take it back as its own
            // content.
            overlay.Content = null;
            overlay.Close();
            overlay = null;
            Content = content;
        }

        private void Owner_Changed(object sender, EventArgs e) => PlaceOverlay();

        private void PlaceOverlay()
        {
            // PointToScreen throws when the control is not connected to a presentation source,
            // such as while it is being unloaded.
            if (overlay == null || PresentationSource.FromVisual(this) == null)
                return;
            var topLeft = PointToScreen(new Point(0, 0));
            var bottomRight = PointToScreen(new Point(ActualWidth, ActualHeight));
            // PointToScreen gives device pixels, while Left, Top, Width and Height are
            // device-independent units. At 150% scaling, the screen point 300,150 becomes 200,100.
            var toDevice = PresentationSource.FromVisual(this).CompositionTarget.TransformFromDevice;
            topLeft = toDevice.Transform(topLeft);
            bottomRight = toDevice.Transform(bottomRight);
            overlay.Left = topLeft.X;
            overlay.Top = topLeft.Y;
            // Keeps the size from going negative.
            overlay.Width = Math.Max(0, bottomRight.X - topLeft.X);
            overlay.Height = Math.Max(0, bottomRight.Y - topLeft.Y);
        }
    }
}
