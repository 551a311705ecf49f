// Stand-in for HelixToolkit.Wpf's HelixViewport3D (a Viewport3D host with camera gestures) and Viewport3DHelper
// (saving a viewport as a bitmap).
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Media.Media3D;

namespace HelixToolkit.Wpf
{
    /// <summary>
    /// Hosts a Viewport3D; its XAML children are the viewport's visuals. Dragging with RotateGesture's button
    /// turns the camera around the origin; dragging with PanGesture's (or PanGesture2's) button moves it.
    /// </summary>
    [ContentProperty(nameof(Children))]
    public class HelixViewport3D : Border
    {
        private Point? dragStart;
        private MouseButton dragButton;

        public HelixViewport3D()
        {
            Viewport = new Viewport3D { Camera = new PerspectiveCamera(new Point3D(0, -10, 5), new Vector3D(0, 10, -5), new Vector3D(0, 0, 1), 45) };
            Child = Viewport;
            Background = Brushes.Transparent;
            RotateGesture = new MouseGesture(MouseAction.RightClick);
            PanGesture = new MouseGesture(MouseAction.RightClick, ModifierKeys.Shift);
        }

        public Viewport3D Viewport { get; }

        public Visual3DCollection Children => Viewport.Children;

        public ProjectionCamera Camera
        {
            get => Viewport.Camera as ProjectionCamera;
            set => Viewport.Camera = value;
        }

        public MouseGesture RotateGesture { get; set; }
        public MouseGesture PanGesture { get; set; }
        public MouseGesture PanGesture2 { get; set; }
        /// <summary>
        /// Nothing here reads ShowViewCube or ZoomExtentsWhenLoaded, while in HelixToolkit they
        /// show a view cube and zoom to fit the scene once it loads.
        /// </summary>
        public bool ShowViewCube { get; set; }
        public bool IsPanEnabled { get; set; } = true;
        public bool IsZoomEnabled { get; set; } = true;
        public bool ZoomExtentsWhenLoaded { get; set; }
        public double OrthographicWidth { get; set; } = 10;

        /// <summary>Swaps the camera for an orthographic one of OrthographicWidth (or back to a perspective one).</summary>
        public bool Orthographic
        {
            get => Viewport.Camera is OrthographicCamera;
            set
            {
                var c = Camera;
                Viewport.Camera = value
                    ? (ProjectionCamera)new OrthographicCamera(c.Position, c.LookDirection, c.UpDirection, OrthographicWidth)
                    : new PerspectiveCamera(c.Position, c.LookDirection, c.UpDirection, 45);
            }
        }

        protected override void OnMouseDown(MouseButtonEventArgs e)
        {
            base.OnMouseDown(e);
            dragStart = e.GetPosition(this);
            dragButton = e.ChangedButton;
            CaptureMouse();
        }

        protected override void OnMouseUp(MouseButtonEventArgs e)
        {
            base.OnMouseUp(e);
            dragStart = null;
            ReleaseMouseCapture();
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            var camera = Camera;
            if (dragStart == null || camera == null) return;
            var p = e.GetPosition(this);
            var delta = p - dragStart.Value;
            dragStart = p;
            if (Matches(RotateGesture))
            {
                var turn = new RotateTransform3D(new AxisAngleRotation3D(camera.UpDirection, -delta.X * 0.5));
                camera.Position = turn.Transform(camera.Position);
                camera.LookDirection = turn.Transform(camera.LookDirection);
            }
            else if (IsPanEnabled && (Matches(PanGesture) || Matches(PanGesture2)))
            {
                var right = Vector3D.CrossProduct(camera.LookDirection, camera.UpDirection);
                right.Normalize();
                double scale = camera.LookDirection.Length / Math.Max(ActualWidth, 1);
                camera.Position += (-right * delta.X + camera.UpDirection * delta.Y) * scale;
            }
        }

        protected override void OnMouseWheel(MouseWheelEventArgs e)
        {
            base.OnMouseWheel(e);
            var camera = Camera;
            if (camera == null || !IsZoomEnabled) return;
            double f = e.Delta > 0 ? 0.1 : -0.1;
            camera.Position += camera.LookDirection * f;
            camera.LookDirection *= 1 - f;
        }

        private bool Matches(MouseGesture gesture)
        {
            if (gesture == null || (gesture.Modifiers & Keyboard.Modifiers) != gesture.Modifiers) return false;
            switch (gesture.MouseAction)
            {
                case MouseAction.LeftClick: return dragButton == MouseButton.Left;
                case MouseAction.RightClick: return dragButton == MouseButton.Right;
                case MouseAction.MiddleClick: return dragButton == MouseButton.Middle;
                default: return false;
            }
        }
    }

    public static class Viewport3DHelper
    {
        /// <summary>Renders the viewport at its current size and writes it as a PNG file.</summary>
        public static void SaveBitmap(this Viewport3D viewport, string fileName)
        {
            var bitmap = new RenderTargetBitmap(Math.Max(1, (int)viewport.ActualWidth), Math.Max(1, (int)viewport.ActualHeight), 96, 96, PixelFormats.Pbgra32);
            bitmap.Render(viewport);
            var encoder = new PngBitmapEncoder();
            encoder.Frames.Add(BitmapFrame.Create(bitmap));
            using (var stream = File.Create(fileName))
            {
                encoder.Save(stream);
            }
        }
    }
}
