/*
 * Lets the user set a screen capture area by moving and resizing a window that stands in for it on
 * the primary monitor. The area keeps Left and Top relative to the primary monitor's bounds, while
 * the native window placement uses absolute screen coordinates, so each step converts between the
 * two. Once the handle exists the window is placed over the area. Every move or resize then runs
 * Constraint, which keeps the window on the monitor and mirrors its rectangle into AreaOverride.
 * Save copies that rectangle into the area itself and cancel discards it; both clear AreaOverride
 * and close.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using SimHub.ScreenCapture;
using TaltaZa;
using TaltaZa.MonitorExtendedInfos;
using TaltaZa.WPF;
using TaltaZa.WPF.WindowPlacementStore;

namespace SimHub.Plugins.ScreenCapture
{
    /// <summary>
    /// Logique d'interaction pour AreaPositionWindow.xaml
    /// </summary>
    public partial class AreaPositionWindow : Window
    {
        /// <summary>
        /// True from a mouse-down on a resize rectangle until its mouse-up; Resizing_Form ignores
        /// mouse moves while it is false.
        /// </summary>
        bool ResizeInProcess;
        /// <summary>
        /// The rectangle that started the current resize; moves reported by any other rectangle are
        /// ignored.
        /// </summary>
        Rectangle sourceRect;
        /// <summary>
        /// Placement captured when the resize started; each mouse move works from a copy of it, so
        /// the drag offset is applied once from the start rather than accumulated.
        /// </summary>
        TaltaZa.WPF.WindowPlacementStore.WINDOWPLACEMENT originalPosition;



        public AreaPositionWindow()
        {
            InitializeComponent();
            this.MouseDown += Window_MouseDown;
            this.SizeChanged += AreaPositionWindow_SizeChanged;
            this.LocationChanged += AreaPositionWindow_LocationChanged;
            this.SourceInitialized += AreaPositionWindow_SourceInitialized;
        }

        /// <summary>
        /// Runs once the native handle exists, which GetWindowPlacement needs;
        /// BitmapCaptureTargetArea is read here, so it must be set before the window is shown.
        /// Turning off resizing afterwards leaves size changes to the edge rectangles handled
        /// below.
        /// </summary>
        private void AreaPositionWindow_SourceInitialized(object sender, EventArgs e)
        {
            var hwnd = new System.Windows.Interop.WindowInteropHelper(this).Handle;
            WindowPlacementPersister.GetWindowPlacement(hwnd, out var placement);

            var monitor = TaltaZa.MonitorExtendedInfos.MonitorHelper.AttachedMonitors.First(i => i.IsPrimary);

            // Converts the monitor-relative area to absolute coordinates: with the monitor at Left
            // 0 and an area at Left 100, Width 800, the window spans 100 to 900.
            placement.normalPosition.Left = monitor.Bounds.Left + this.BitmapCaptureTargetArea.Left;
            placement.normalPosition.Right = monitor.Bounds.Left + this.BitmapCaptureTargetArea.Left + this.BitmapCaptureTargetArea.Width;

            placement.normalPosition.Top = monitor.Bounds.Top + this.BitmapCaptureTargetArea.Top;
            placement.normalPosition.Bottom = monitor.Bounds.Top + this.BitmapCaptureTargetArea.Top + this.BitmapCaptureTargetArea.Height;

            WindowPlacementPersister.SetWindowPlacement(hwnd, ref placement);

            this.ResizeMode = ResizeMode.NoResize;
        }



        /// <summary>
        /// Shifts the window back onto the primary monitor without changing its size, then records
        /// the result in AreaOverride. Each side is checked in turn: with the monitor at Left 0, a
        /// window from -30 to 770 moves by 30 to span 0 to 800.
        /// </summary>
        public void Constraint()
        {
            var hwnd = new System.Windows.Interop.WindowInteropHelper(this).Handle;
            WindowPlacementPersister.GetWindowPlacement(hwnd, out var placement);

            var monitor = TaltaZa.MonitorExtendedInfos.MonitorHelper.AttachedMonitors.First(i => i.IsPrimary);

            if (placement.normalPosition.Left < monitor.Bounds.Left)
            {
                var diff = monitor.Bounds.Left - placement.normalPosition.Left;
                placement.normalPosition.Left = monitor.Bounds.Left;
                placement.normalPosition.Right += diff;
            }

            // Pulling back from the right also moves Left by the same amount, so the width is
            // kept.
            if (placement.normalPosition.Right > monitor.Bounds.Right)
            {
                var diff = placement.normalPosition.Right - monitor.Bounds.Right;
                placement.normalPosition.Right = monitor.Bounds.Right;
                placement.normalPosition.Left -= diff;
            }

            if (placement.normalPosition.Top < monitor.Bounds.Top)
            {
                var diff = monitor.Bounds.Top - placement.normalPosition.Top;
                placement.normalPosition.Top = monitor.Bounds.Top;
                placement.normalPosition.Bottom += diff;
            }

            if (placement.normalPosition.Bottom > monitor.Bounds.Bottom)
            {
                var diff = placement.normalPosition.Bottom - monitor.Bounds.Bottom;
                placement.normalPosition.Bottom = monitor.Bounds.Bottom;
                placement.normalPosition.Top -= diff;
            }


            // AreaOverride starts as a copy of the saved area, and UpdateArea then overwrites its
            // position and size with the window's, leaving the saved area untouched until save.
            this.BitmapCaptureTargetArea.AreaOverride = BitmapCaptureTargetArea.JsonCloneSimple();
            WindowPlacementPersister.SetWindowPlacement(hwnd, ref placement);

            UpdateArea(BitmapCaptureTargetArea.AreaOverride);
        }

        /// <summary>
        /// The area being edited: read on source initialization, written by Constraint and save.
        /// </summary>
        public BitmapCaptureTargetArea BitmapCaptureTargetArea
        {
            get { return (BitmapCaptureTargetArea)GetValue(BitmapCaptureTargetAreaProperty); }
            set { SetValue(BitmapCaptureTargetAreaProperty, value); }
        }

        public static readonly DependencyProperty BitmapCaptureTargetAreaProperty =
            DependencyProperty.Register("BitmapCaptureTargetArea", typeof(BitmapCaptureTargetArea), typeof(AreaPositionWindow), new PropertyMetadata(null));


        /// <summary>
        /// Moving and resizing both go through Constraint, so AreaOverride follows the window live.
        /// </summary>
        private void AreaPositionWindow_LocationChanged(object sender, EventArgs e)
        {
            Constraint();
        }

        private void AreaPositionWindow_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            Constraint();
        }

        /// <summary>
        /// A left press on the window body drags it; presses on a Rectangle are left to the resize
        /// handlers.
        /// </summary>
        private void Window_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left && !(e.OriginalSource is Rectangle))
                this.DragMove();
        }

        /// <summary>
        /// Drops the live override; the saved area keeps its earlier values.
        /// </summary>
        private void cancel(object sender, RoutedEventArgs e)
        {
            this.BitmapCaptureTargetArea.AreaOverride = null;
            this.Close();
        }

        /// <summary>
        /// Writes the window's current rectangle into the saved area, then clears the override
        /// since the two now agree.
        /// </summary>
        private void save(object sender, RoutedEventArgs e)
        {
            this.UpdateArea(BitmapCaptureTargetArea);
            this.BitmapCaptureTargetArea.AreaOverride = null;
            this.Close();
        }




        /// <summary>
        /// Turns the absolute placement back into a monitor-relative rectangle: with the monitor at
        /// 0,0 and a placement from 100,50 to 900,650, the area becomes Left 100, Top 50, Width
        /// 800, Height 600.
        /// </summary>
        private void UpdateArea(BitmapCaptureTargetArea area)
        {
            var hwnd = new System.Windows.Interop.WindowInteropHelper(this).Handle;
            WindowPlacementPersister.GetWindowPlacement(hwnd, out var placement);

            var monitor = TaltaZa.MonitorExtendedInfos.MonitorHelper.AttachedMonitors.First(i => i.IsPrimary);
            area.Left = placement.normalPosition.Left - monitor.Bounds.Left;
            area.Top = placement.normalPosition.Top - monitor.Bounds.Top;
            area.Height = placement.normalPosition.Bottom - placement.normalPosition.Top;
            area.Width = placement.normalPosition.Right - placement.normalPosition.Left;
        }



        /// <summary>
        /// Cursor position at the start of the current resize, the reference for every move's
        /// offset.
        /// </summary>
        public System.Windows.Point CurrentCursorPosition { get; private set; }

        /// <summary>
        /// Starts a resize from an edge rectangle: capturing the mouse keeps moves reaching the
        /// rectangle once the cursor leaves it, and the start cursor and placement are stored. A
        /// press while a resize is running is ignored.
        /// </summary>
        private void Resize_Init(object sender, MouseButtonEventArgs e)
        {
            if (!ResizeInProcess)
            {
                Rectangle r = sender as Rectangle;
                if (r != null)
                {
                    ResizeInProcess = true;
                    r.CaptureMouse();
                    sourceRect = r;

                    CurrentCursorPosition = CursorHelper.GetCursorPosition();

                    var hwnd = new System.Windows.Interop.WindowInteropHelper(this).Handle;
                    WindowPlacementPersister.GetWindowPlacement(hwnd, out var placement);
                    originalPosition = placement;
                }
            }
        }

        /// <summary>
        /// Ends the resize and releases capture; a sender that is not a Rectangle leaves the resize
        /// running.
        /// </summary>
        private void Resize_End(object sender, MouseButtonEventArgs e)
        {
            Rectangle r = sender as Rectangle;
            if (r != null)
            {
                ResizeInProcess = false;
                r.ReleaseMouseCapture();
                sourceRect = null;
            }
        }

        /// <summary>
        /// During a resize, moves the edges named by the handle rectangle by the cursor's offset
        /// from the start of the drag.
        /// </summary>
        private void Resizing_Form(object sender, MouseEventArgs e)
        {
            if (ResizeInProcess)
            {
                var hwnd = new System.Windows.Interop.WindowInteropHelper(this).Handle;

                var dpiFactor = PresentationSource.FromVisual(this).CompositionTarget.TransformToDevice;

                Rectangle r = sender as Rectangle;

                var monitor = TaltaZa.MonitorExtendedInfos.MonitorHelper.AttachedMonitors.First(i => i.IsPrimary);

                // Starting from the drag-start placement makes the offset below a total, not an
                // increment.
                TaltaZa.WPF.WindowPlacementStore.WINDOWPLACEMENT placement = originalPosition.JsonCloneSimple();

                var newPositionCursor = CursorHelper.GetCursorPosition();

                var diffX = newPositionCursor.X - CurrentCursorPosition.X;
                var diffY = newPositionCursor.Y - CurrentCursorPosition.Y;

                if (r != null && sourceRect == r)
                {
                    r.CaptureMouse();
                    // Handles are matched by a substring of their name, so a name containing two
                    // sides moves both edges.
                    if (r.Name.ToLower().Contains("right"))
                    {
                        placement.normalPosition.Right = (int)(placement.normalPosition.Right + diffX);

                        // Keeps the width at least 50 and the edge inside the monitor: with Left 0
                        // and Right 800, an offset of -780 gives Right 20, raised to 50.
                        placement.normalPosition.Right = Math.Max(placement.normalPosition.Left + 50, placement.normalPosition.Right); 
                        placement.normalPosition.Right = Math.Min(monitor.Bounds.Right, placement.normalPosition.Right);
                        WindowPlacementPersister.SetWindowPlacement(hwnd, ref placement);


                    }

                    // The left edge mirrors the right: at most Right - 50 and not past the
                    // monitor's left bound.
                    if (r.Name.ToLower().Contains("left"))
                    {

                        placement.normalPosition.Left = (int)(placement.normalPosition.Left + diffX);
                        placement.normalPosition.Left = Math.Min(placement.normalPosition.Right - 50, placement.normalPosition.Left);

                        placement.normalPosition.Left = Math.Max(monitor.Bounds.Left, placement.normalPosition.Left);

                        WindowPlacementPersister.SetWindowPlacement(hwnd, ref placement);
                    }

                    // Bottom and top follow the same 50-unit minimum and monitor limits, using the
                    // vertical offset.
                    if (r.Name.ToLower().Contains("bottom"))
                    {
                        placement.normalPosition.Bottom = (int)(placement.normalPosition.Bottom + diffY);
                        placement.normalPosition.Bottom = Math.Max(placement.normalPosition.Top + 50, placement.normalPosition.Bottom);

                        placement.normalPosition.Bottom = Math.Min(monitor.Bounds.Bottom, placement.normalPosition.Bottom);
                        WindowPlacementPersister.SetWindowPlacement(hwnd, ref placement);

                    }

                    if (r.Name.ToLower().Contains("top"))
                    {
                        placement.normalPosition.Top = (int)(placement.normalPosition.Top + diffY);
                        placement.normalPosition.Top = Math.Min(placement.normalPosition.Bottom - 50, placement.normalPosition.Top);
                        placement.normalPosition.Top = Math.Max(monitor.Bounds.Top, placement.normalPosition.Top);

                        WindowPlacementPersister.SetWindowPlacement(hwnd, ref placement);
                    }
                }
            }
        }
    }
}
