/*
 * Computes cubic Bezier control points that smooth a polyline through its own points. Each segment
 * also uses the point before and the point after it. The midpoints of the three edges are blended
 * by relative edge length. Then the control points are pulled 80% of the way toward the middle
 * midpoint and shifted onto the segment ends.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace SimHub.Plugins.MapRenderer
{
    public class InterpolationUtils
    {
        public class BeizerCurveSegment
        {
            public Point StartPoint { get; set; }
            public Point EndPoint { get; set; }
            public Point FirstControlPoint { get; set; }
            public Point SecondControlPoint { get; set; }
        }

        /// <summary>
        /// Returns null for fewer than three points. A closed curve appends the first point to the
        /// caller's list, so the last segment returns to the start. Its neighbours wrap: the point
        /// before the first is the original last, and the point after the final one is points[1].
        /// Open curves reuse each endpoint as its own missing neighbour and collapse the outer
        /// controls onto the endpoints.
        /// </summary>
        public static List<BeizerCurveSegment> InterpolatePointWithBeizerCurves(List<Point> points, bool isClosedCurve)
        {
            if (points.Count < 3) return null;
            
            List<BeizerCurveSegment> beizerCurvesList = new List<BeizerCurveSegment>();
            if (isClosedCurve)
            {
                points.Add(points.First());
            }

            for (int i = 0; i < points.Count - 1; i++)
            {
                var x0 = points[i].X;
                var y0 = points[i].Y;
                var x1 = points[i + 1].X;
                var y1 = points[i + 1].Y;
                double x00, y00;
                if (i == 0)
                {
                    if (isClosedCurve)
                    {
                        var p = points[points.Count - 2];
                        x00 = p.X;
                        y00 = p.Y;
                    }
                    else
                    {
                        var p = points[i];
                        x00 = p.X;
                        y00 = p.Y;
                    }
                }
                else
                {
                    x00 = points[i - 1].X;
                    y00 = points[i - 1].Y;
                }

                double x2, y2;
                if (i == points.Count - 2)
                {
                    if (isClosedCurve)
                    {
                        var p = points[1];
                        x2 = p.X;
                        y2 = p.Y;
                    }
                    else
                    {
                        var p = points[i + 1];
                        x2 = p.X;
                        y2 = p.Y;
                    }
                }
                else
                {
                    x2 = points[i + 2].X;
                    y2 = points[i + 2].Y;
                }
                var xc1 = (x00 + x0) / 2.0;
                var yc1 = (y00 + y0) / 2.0;
                var xc2 = (x0 + x1) / 2.0;
                var yc2 = (y0 + y1) / 2.0;
                var xc3 = (x1 + x2) / 2.0;
                var yc3 = (y1 + y2) / 2.0;
                var len1 = Math.Sqrt((x0 - x00) * (x0 - x00) + (y0 - y00) * (y0 - y00));
                var len2 = Math.Sqrt((x1 - x0) * (x1 - x0) + (y1 - y0) * (y1 - y0));
                var len3 = Math.Sqrt((x2 - x1) * (x2 - x1) + (y2 - y1) * (y2 - y1));
                // k1 and k2 are the earlier edge's share of each edge pair; they place m1 and m2
                // along the lines between midpoints.
                var k1 = len1 / (len1 + len2);
                var k2 = len2 / (len2 + len3);
                var xm1 = xc1 + (xc2 - xc1) * k1;
                var ym1 = yc1 + (yc2 - yc1) * k1;
                var xm2 = xc2 + (xc3 - xc2) * k2;
                var ym2 = yc2 + (yc3 - yc2) * k2;
                // Each control is its segment end plus 0.8 times the offset from its m point to
                // the middle midpoint. For open points (0,0),(10,0),(10,10), the first segment has
                // c2=(5,0), c3=(10,5), k2=0.5 and m2=(7.5,2.5), so the second control is (8,-2).
                var ctrl1_x = xm1 + (xc2 - xm1) * 0.8 + x0 - xm1;
                var ctrl1_y = ym1 + (yc2 - ym1) * 0.8 + y0 - ym1;
                var ctrl2_x = xm2 + (xc2 - xm2) * 0.8 + x1 - xm2;
                var ctrl2_y = ym2 + (yc2 - ym2) * 0.8 + y1 - ym2;

                beizerCurvesList.Add(new BeizerCurveSegment()
                {
                    StartPoint = new Point(x0, y0),
                    EndPoint = new Point(x1, y1),
                    FirstControlPoint = i == 0 && !isClosedCurve ? new Point(x0, y0) : new Point(ctrl1_x, ctrl1_y),
                    SecondControlPoint = i == points.Count - 2 && !isClosedCurve ? new Point(x1, y1) : new Point(ctrl2_x, ctrl2_y),
                });
            }

            return beizerCurvesList;
        }
    }
}
