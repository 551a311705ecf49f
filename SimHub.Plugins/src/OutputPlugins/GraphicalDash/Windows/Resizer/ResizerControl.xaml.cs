/*
 * Edge handles that resize SourceWindow by dragging. A mouse-down on a handle rectangle captures
 * the mouse and marks that handle as active. Each mouse move recomputes the window's position and
 * size from the pointer, and a mouse-up releases the capture. The handle's name decides which
 * edges move, and when TargetRatio supplies a positive ratio the other dimension is recomputed to
 * keep the aspect ratio.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Shapes;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.Windows.Resizer
{
    /// <summary>
    /// Interaction logic for ResizerControl.xaml
    /// </summary>
    public partial class ResizerControl : UserControl
    {
        /// <summary>
        /// True between a handle's mouse-down and its mouse-up. While it is set, mouse-downs on
        /// other handles are ignored.
        /// </summary>
        private bool ResizeInProcess = false;
        private Rectangle sourceRect;

        public DashWindowCore SourceWindow
        {
            get { return (DashWindowCore)GetValue(SourceWindowProperty); }
            set { SetValue(SourceWindowProperty, value); }
        }

        /// <summary>
        /// Called on every adjustment, so a changed ratio applies from the next move. Null or a
        /// non-positive value turns ratio keeping off. The ratio is width divided by height.
        /// </summary>
        public Func<double?> TargetRatio { get; set; }

        public static readonly DependencyProperty SourceWindowProperty =
            DependencyProperty.Register(
                "SourceWindow",
                typeof(DashWindowCore),
                typeof(ResizerControl),
                new PropertyMetadata(null)
        );


        public ResizerControl()
        {
            InitializeComponent();
        }

        private void Resize_Init(object sender, MouseButtonEventArgs e)
        {
            if (ResizeInProcess == false)
            {
                var senderRect = sender as Rectangle;
                if (senderRect != null)
                {
                    ResizeInProcess = true;
                    senderRect.CaptureMouse();
                    sourceRect = senderRect;
                }
            }
        }

        private void Resize_End(object sender, MouseButtonEventArgs e)
        {
            var senderRect = sender as Rectangle;
            if (senderRect != null)
            {
                ResizeInProcess = false;
                senderRect.ReleaseMouseCapture();
                sourceRect = null;
            }
        }

        private void Resizeing_Form(object sender, MouseEventArgs e)
        {
            if (SourceWindow == null)
                return;

            if (ResizeInProcess)
            {
                var senderRect = sender as Rectangle;
                var mainWindow = SourceWindow;
                // Only the handle that started the drag resizes the window; moves over other
                // handles do nothing.
                if (senderRect != null && sourceRect == senderRect)
                {
                    var width = e.GetPosition(mainWindow).X;
                    var height = e.GetPosition(mainWindow).Y;
                    senderRect.CaptureMouse();
                    // The name checks are independent, so a handle whose name holds two edges,
                    // such as top and left, runs both branches. Example for the right edge:
                    // pointer X 395 gives a width of 400.
                    if (senderRect.Name.ToLower().Contains("right"))
                    {
                        width += 5;
                        if (width > 0)
                        {
                            mainWindow.Width = width;
                        }
                        AdjustRatio(RatioAdjustDirection.Height);
                    }
                    // Pointer X is relative to the window, so a negative value means the pointer
                    // is left of it. Example: Left 100, Width 400 and X -20 give an offset of -25,
                    // so Left becomes 75 and Width 425.
                    if (senderRect.Name.ToLower().Contains("left")) //left borders
                    {
                        width -= 5;
                        mainWindow.Left = mainWindow.Left + width;
                        width = mainWindow.Width - width;
                        if (width > 0)
                        {
                            mainWindow.Width = width;
                        }
                        AdjustRatio(RatioAdjustDirection.Height);
                    }

                    if (senderRect.Name.ToLower().Contains("bottom"))
                    {
                        height += 5;
                        if (height > 0)
                        {
                            mainWindow.Height = height;
                        }
                        AdjustRatio(RatioAdjustDirection.Width);
                    }
                    // Follows the left-edge scheme, applied vertically to Top and Height.
                    if (senderRect.Name.ToLower().Contains("top"))
                    {
                        height -= 5;
                        mainWindow.Top = mainWindow.Top + height;
                        height = mainWindow.Height - height;
                        if (height > 0)
                        {
                            mainWindow.Height = height;
                        }
                        AdjustRatio(RatioAdjustDirection.Width);
                    }
                }
            }
        }

        public enum RatioAdjustDirection { Height, Width }

        /// <summary>
        /// Recomputes one dimension from the other and rounds up. Example: with ratio 1.5, Width
        /// 400 gives Height ceil(266.67) = 267, and Height 300 gives Width 450.
        /// </summary>
        public void AdjustRatio(RatioAdjustDirection direction)
        {
            var ratio = TargetRatio?.Invoke();
            if(ratio != null && SourceWindow != null)
            {
                if(ratio > 0)
                {
                    switch (direction)
                    {
                        case RatioAdjustDirection.Height:
                            SourceWindow.Height = Math.Ceiling(SourceWindow.Width / ratio.Value);
                            break;

                        case RatioAdjustDirection.Width:
                            SourceWindow.Width = Math.Ceiling(SourceWindow.Height * ratio.Value);
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Any mouse-down inside the control first raises the source window, then goes on with
        /// normal handling.
        /// </summary>
        protected override void OnPreviewMouseDown(MouseButtonEventArgs e)
        {
            SourceWindow?.BringToFront();
            base.OnPreviewMouseDown(e);
        }
    }
}
