// Written for the GLCD map item: clips a line segment to a rectangle (Liang-Barsky), so map lines
// stay inside the item's box; no file declared it.
using System;
using System.Drawing;
using Point = System.Windows.Point;

namespace SimHub.Plugins.OutputPlugins.Dash.GLCDTemplating
{
    public static class ClippingHelper
    {
        /// <summary>
        /// The part of the segment inside the rectangle, or null when none of it is.
        /// </summary>
        public static Tuple<Point, Point> ClipSegment(RectangleF rect, Point start, Point end)
        {
            double dx = end.X - start.X;
            double dy = end.Y - start.Y;
            double t0 = 0, t1 = 1;
            double[] p = { -dx, dx, -dy, dy };
            double[] q = { start.X - rect.Left, rect.Right - start.X, start.Y - rect.Top, rect.Bottom - start.Y };
            for (int i = 0; i < 4; i++)
            {
                if (p[i] == 0)
                {
                    if (q[i] < 0)
                    {
                        return null;
                    }
                    continue;
                }

                double t = q[i] / p[i];
                if (p[i] < 0)
                {
                    if (t > t1) return null;
                    if (t > t0) t0 = t;
                }
                else
                {
                    if (t < t0) return null;
                    if (t < t1) t1 = t;
                }
            }

            return Tuple.Create(new Point(start.X + t0 * dx, start.Y + t0 * dy), new Point(start.X + t1 * dx, start.Y + t1 * dy));
        }
    }
}
