// Stand-in for Wpf.Controls.PanAndZoom's ZoomBorder (outside library, not served): a border whose child
// is zoomed with the mouse wheel (about the pointer), panned by dragging, and fitted back into view by
// AutoFit (Stretch Uniform) or reset to its own size (Stretch None); with EnableConstrains the wheel does not
// zoom out below the fitted scale.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace Wpf.Controls.PanAndZoom
{
    public enum StretchMode
    {
        None,
        Uniform
    }

    public class ZoomBorder : Border
    {
        private Matrix matrix = Matrix.Identity;
        private Point? panStart;
        private double fitScale = 1;

        public StretchMode Stretch { get; set; } = StretchMode.Uniform;

        public bool EnableConstrains { get; set; }

        /// <summary>Scales the child uniformly to fit the border and centres it.</summary>
        public void AutoFit()
        {
            if (Child is FrameworkElement element)
            {
                var size = new Size(Math.Max(element.ActualWidth, element.DesiredSize.Width), Math.Max(element.ActualHeight, element.DesiredSize.Height));
                matrix = Matrix.Identity;
                fitScale = 1;
                if (Stretch == StretchMode.Uniform && size.Width > 0 && size.Height > 0 && ActualWidth > 0 && ActualHeight > 0)
                {
                    double scale = Math.Min(ActualWidth / size.Width, ActualHeight / size.Height);
                    fitScale = scale;
                    matrix.Scale(scale, scale);
                    matrix.Translate((ActualWidth - size.Width * scale) / 2, (ActualHeight - size.Height * scale) / 2);
                }
                Apply();
            }
        }

        protected override void OnMouseWheel(MouseWheelEventArgs e)
        {
            base.OnMouseWheel(e);
            var p = e.GetPosition(this);
            double factor = e.Delta > 0 ? 1.2 : 1 / 1.2;
            if (EnableConstrains && matrix.M11 * factor < fitScale)
                factor = fitScale / matrix.M11;
            matrix.ScaleAt(factor, factor, p.X, p.Y);
            Apply();
            e.Handled = true;
        }

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);
            panStart = e.GetPosition(this);
            CaptureMouse();
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            if (panStart.HasValue)
            {
                var p = e.GetPosition(this);
                matrix.Translate(p.X - panStart.Value.X, p.Y - panStart.Value.Y);
                panStart = p;
                Apply();
            }
        }

        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonUp(e);
            panStart = null;
            ReleaseMouseCapture();
        }

        private void Apply()
        {
            if (Child != null)
            {
                Child.RenderTransformOrigin = new Point(0, 0);
                Child.RenderTransform = new MatrixTransform(matrix);
            }
        }
    }
}
