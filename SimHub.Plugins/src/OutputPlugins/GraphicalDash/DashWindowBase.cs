/*
 * A WPF base window for dashboard windows. It raises itself above other windows on each mouse
 * press by flipping Topmost, unless DisableBringToFront is set. When built as non-activating, it
 * adds the Win32 WS_EX_NOACTIVATE extended style each time it is activated. It also offers a
 * static test of whether a screen point lies within an element's on-screen bounds.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash
{
    public class DashWindowBase : NoAutomationWindow
    {

        [DllImport("user32.dll")]
        public static extern IntPtr SetWindowLong(IntPtr hWnd, int nIndex, int dwNewLong);

        [DllImport("user32.dll")]
        public static extern int GetWindowLong(IntPtr hWnd, int nIndex);

        private const int GWL_EXSTYLE = -20;
        private const int WS_EX_NOACTIVATE = 0x08000000;

        public bool DisableBringToFront { get; set; } = false;

        /// <summary>
        /// Maps the element's local corners (0,0) and (ActualWidth, ActualHeight) to screen space
        /// and checks the cursor against them. The left and top edges are exclusive; the right and
        /// bottom edges are inclusive. For example, an element at screen 100,100 that is 50x20
        /// gives true for (150,120) and false for (100,110). The result is false when the element
        /// has no presentation source or a conversion throws.
        /// </summary>
        public static bool IsControlHovered(FrameworkElement elt, Point cursor)
        {
            try
            {
                var targetPresentationSource = PresentationSource.FromVisual(elt);
                // PointToScreen needs the visual to be connected to a PresentationSource, so
                // elements that are not yet shown go straight to false.
                if (targetPresentationSource is not null)
                {
                    Point targetTopLeftScreen = elt.PointToScreen(new Point(0, 0));
                    Point targetBottomRightScreen = elt.PointToScreen(new Point(elt.ActualWidth, elt.ActualHeight));
                    return cursor.X > targetTopLeftScreen.X && cursor.Y > targetTopLeftScreen.Y && cursor.X <= targetBottomRightScreen.X && cursor.Y <= targetBottomRightScreen.Y;
                }
            }
#pragma warning disable CA1031
            catch
#pragma warning restore CA1031
            {

            }

            return false;
        }

        /// <summary>
        /// Setting Topmost to false and then true pushes the window to the top of the z-order. The
        /// saved value is then restored, so a normal window does not stay topmost.
        /// </summary>
        public void BringToFront()
        {
            if (!DisableBringToFront)
            {
                var current = this.Topmost;
                this.Topmost = false;
                this.Topmost = true;
                this.Topmost = current;
            }
        }

        /// <summary>
        /// The tunnelling handler below also calls BringToFront, so a single click can raise the
        /// window twice.
        /// </summary>
        protected override void OnMouseDown(MouseButtonEventArgs e)
        {
            this.BringToFront();
            base.OnMouseDown(e);
        }
        protected override void OnPreviewMouseDown(MouseButtonEventArgs e)
        {
            this.BringToFront();
            base.OnPreviewMouseDown(e);
        }

        protected override void OnActivated(EventArgs e)
        {
            base.OnActivated(e);
            // Bitwise OR keeps the existing extended style bits, so repeating this on every
            // activation changes nothing further.
            if (this.noActivate)
            {
                var interopHelper = new WindowInteropHelper(this);
                SetWindowLong(interopHelper.Handle, GWL_EXSTYLE, GetWindowLong(interopHelper.Handle, GWL_EXSTYLE) | WS_EX_NOACTIVATE);
            }
        }

        public DashWindowBase() : base()
        {

        }

        public DashWindowBase(bool noActivate) : this()
        {
            // ShowActivated is false so that the first Show does not take focus either.
            this.ShowActivated = !noActivate;
            this.noActivate = noActivate;
        }

        /// <summary>
        /// Set only by the parameterised constructor; the default constructor leaves the window
        /// activating normally.
        /// </summary>
        private readonly bool noActivate = false;
        public bool IsNoActivateWindow => this.noActivate;
    }
}
