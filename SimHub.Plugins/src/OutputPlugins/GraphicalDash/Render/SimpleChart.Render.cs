using System.Linq;
using System.Windows;
using System.Windows.Media;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.Render
{
    // Written here (nothing declared it): the drawing of SimpleChart, called by OnRender and on each data change.
    public partial class SimpleChart
    {
        /// <summary>
        /// Redraws backingStore: one line through the points, index on X across the width, Y between Minimum and
        /// Maximum (or the data's own bounds when AutoMinimum/AutoMaximum); nothing when hidden or too small.
        /// </summary>
        private void Render()
        {
            using (var dc = backingStore.Open())
            {
                var points = DataPoints?.Points;
                if (points == null || !DataPoints.Visible || points.Count < 2 || ActualWidth <= 0 || ActualHeight <= 0) return;
                double min = AutoMinimum ? points.Min(p => p.Y) : Minimum;
                double max = AutoMaximum ? points.Max(p => p.Y) : Maximum;
                double range = max - min == 0 ? 1 : max - min;
                double step = ActualWidth / (DataPoints.MaxPoints - 1);
                var geometry = new StreamGeometry();
                using (var g = geometry.Open())
                {
                    g.BeginFigure(new Point(0, ActualHeight - (points[0].Y - min) / range * ActualHeight), false, false);
                    for (int i = 1; i < points.Count; i++)
                    {
                        g.LineTo(new Point(i * step, ActualHeight - (points[i].Y - min) / range * ActualHeight), true, false);
                    }
                }
                geometry.Freeze();
                dc.DrawRectangle(FillBrush, null, new Rect(0, 0, ActualWidth, ActualHeight));
                dc.DrawGeometry(null, new Pen(new SolidColorBrush(LineColor), LineThickness), geometry);
            }
        }
    }
}
