/*
 * Draws a thick ring segment, a band between an outer and an inner curve, filled with ArcColor or
 * with ImageSource clipped to the band. Every public property is a dependency property registered
 * with AffectsRender, so setting any of them makes WPF call OnRender again, which rebuilds the
 * geometry from scratch. OnRender has two paths: a circular one sized by the smaller side, and,
 * when IsEllipse is true, an elliptical one whose radii follow the full width and height. Both
 * turn angles into points with the helpers at the bottom.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Media;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.Render
{
    public class ArcRenderControl : FrameworkElement
    {
        /// <summary>
        /// False selects the circular path in OnRender; true selects the elliptical path that
        /// stretches to the control's full width and height.
        /// </summary>
        public static readonly DependencyProperty IsEllipseProperty =
        DependencyProperty.Register(
            nameof(IsEllipse),
            typeof(bool),
            typeof(ArcRenderControl),
            new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.AffectsRender));

        public static readonly DependencyProperty StartAngleProperty =
            DependencyProperty.Register(
                nameof(StartAngle),
                typeof(double),
                typeof(ArcRenderControl),
                new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.AffectsRender));

        /// <summary>
        /// Band width, subtracted from the outer radius; a thickness at or above the radius gives
        /// inner radius 0, so the shape becomes a filled pie slice or disc.
        /// </summary>
        public static readonly DependencyProperty ArcThicknessProperty =
            DependencyProperty.Register(
                nameof(ArcThickness),
                typeof(double),
                typeof(ArcRenderControl),
                new FrameworkPropertyMetadata(10.0, FrameworkPropertyMetadataOptions.AffectsRender));

        /// <summary>
        /// In degrees; a magnitude of 360 or more draws the full ring, and negative values sweep
        /// the other way from StartAngle.
        /// </summary>
        public static readonly DependencyProperty SweepAngleProperty =
            DependencyProperty.Register(
                nameof(SweepAngle),
                typeof(double),
                typeof(ArcRenderControl),
                new FrameworkPropertyMetadata(180.0, FrameworkPropertyMetadataOptions.AffectsRender));

        /// <summary>
        /// When set, it takes precedence over ArcColor: the image is clipped to the band and
        /// ArcColor is not used.
        /// </summary>
        public static readonly DependencyProperty ImageSourceProperty =
            DependencyProperty.Register(
                nameof(ImageSource),
                typeof(ImageSource),
                typeof(ArcRenderControl),
                new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender));

        public static readonly DependencyProperty ArcColorProperty =
    DependencyProperty.Register(
        nameof(ArcColor),
        typeof(Color),
        typeof(ArcRenderControl),
        new FrameworkPropertyMetadata(Colors.Red, FrameworkPropertyMetadataOptions.AffectsRender));

        public bool IsEllipse
        {
            get => (bool)GetValue(IsEllipseProperty);
            set => SetValue(IsEllipseProperty, value);
        }


        public double StartAngle
        {
            get => (double)GetValue(StartAngleProperty);
            set => SetValue(StartAngleProperty, value);
        }

        public double SweepAngle
        {
            get => (double)GetValue(SweepAngleProperty);
            set => SetValue(SweepAngleProperty, value);
        }

        public double ArcThickness
        {
            get => (double)GetValue(ArcThicknessProperty);
            set => SetValue(ArcThicknessProperty, value);
        }

        public ImageSource ImageSource
        {
            get => (ImageSource)GetValue(ImageSourceProperty);
            set => SetValue(ImageSourceProperty, value);
        }

        public Color ArcColor
        {
            get => (Color)GetValue(ArcColorProperty);
            set => SetValue(ArcColorProperty, value);
        }

        protected override void OnRender(DrawingContext dc)
        {
            base.OnRender(dc);

            // Draws an arch, or creates a mask for one 
            if (!IsEllipse)
            {
                // Circle path: the radius is half the smaller side, so a 200x100 control gets a
                // centred circle of radius 50 and, with thickness 10, an inner radius of 40.
                double width = this.ActualWidth;
                double height = this.ActualHeight;
                var center = new Point(width / 2, height / 2);

                double radius = Math.Min(width, height) / 2;
                double innerRadius = Math.Max(0, radius - ArcThickness);

                double arcSweep = SweepAngle;
                Geometry geometry;

                // A full turn would put both arc ends on the same point, so the ring is built
                // instead from two concentric ellipses; EvenOdd makes the inner one cut a hole.
                if (Math.Abs(arcSweep) >= 360)
                {
                    var outer = new EllipseGeometry(center, radius, radius);
                    var inner = new EllipseGeometry(center, innerRadius, innerRadius);

                    geometry = new GeometryGroup
                    {
                        FillRule = FillRule.EvenOdd,
                        Children = { outer, inner }
                    };
                }
                else
                {
                    var figure = new PathFigure();

                    // Subtracting 90 puts angle 0 at the top: y grows downward, so -90 degrees
                    // maps to (cx, cy - r). Example: StartAngle 0 and SweepAngle 90 give start -90
                    // (top) and end 0 (right), a clockwise quarter.
                    double start = StartAngle - 90;
                    double end = StartAngle + arcSweep - 90;

                    // A negative sweep becomes the same span walked forwards, so the outer arc can
                    // go clockwise and the inner arc counterclockwise. Example: StartAngle 0,
                    // SweepAngle -90 gives start -90 and end -180, swapped to -180 (left) through
                    // -90 (top).
                    if (start > end)
                    {
                        var t = start;
                        start = end;
                        end = t;
                    }

                    Point p1 = PointOnCircle(center, radius, start);
                    Point p2 = PointOnCircle(center, radius, end);

                    figure.StartPoint = p1;

                    // WPF needs this flag to pick between the two arcs joining p1 and p2; a 270
                    // degree span must take the long way round.
                    bool isLargeArc = Math.Abs(end - start) > 180;

                    // Outer arc
                    var outerArc = new ArcSegment(
                        p2,
                        new Size(radius, radius),
                        0,
                        isLargeArc,
                        SweepDirection.Clockwise,
                        true);

                    figure.Segments.Add(outerArc);

                    // Line to inner radius at the END angle
                    Point p3 = PointOnCircle(center, innerRadius, end);
                    figure.Segments.Add(new LineSegment(p3, true));

                    // Inner arc
                    var innerArc = new ArcSegment(
                        PointOnCircle(center, innerRadius, start),
                        new Size(innerRadius, innerRadius),
                        0,
                        isLargeArc,
                        SweepDirection.Counterclockwise,
                        true);
                   

                    // The inner arc runs back from the end angle to the start angle, so the outer
                    // arc, the joining line, this arc and the closing edge outline one band.
                    figure.Segments.Add(innerArc);

                    // Close back to start
                    figure.IsClosed = true;

                    geometry = new PathGeometry
                    {
                        Figures = { figure }
                    };
                }

                // Freezing makes the geometry immutable, so WPF can use it without change
                // tracking; it is rebuilt on every render anyway.
                geometry?.Freeze();

                // The image target is the square around the circle, so the image is scaled to that
                // square and the clip shows only the band's part of it.
                var arcBounds = new Rect(ActualWidth / 2 - radius, ActualHeight / 2 - radius, radius * 2, radius * 2);

                // The image is drawn as given and not frozen: it is the caller's, which may still
                // be downloading it or update it later.
                if (ImageSource != null )
                {
                    // Clip, draw and Pop stay paired; without Pop the clip would also apply to
                    // anything drawn later in this context.
                    dc.PushClip(geometry);
                    dc.DrawImage(ImageSource, arcBounds);
                    dc.Pop();
                    return;
                }


                // A new frozen brush is made per render so it picks up the current ArcColor.
                var brush = new SolidColorBrush(ArcColor);
                brush.Freeze();
                dc.DrawGeometry(brush, null, geometry);
                return;
            }


            // Ellipse path: the outer radii are half of each side and the thickness comes off
            // both, so a 200x100 control with thickness 10 has outer radii 100 and 50 and inner
            // radii 90 and 40.
            double w = this.ActualWidth;
            double h = this.ActualHeight;

            var c = new Point(w / 2, h / 2);

            double outerRadiusX = w / 2;
            double outerRadiusY = h / 2;

            double innerRadiusX = Math.Max(0, outerRadiusX - ArcThickness);
            double innerRadiusY = Math.Max(0, outerRadiusY - ArcThickness);

            double sweep = SweepAngle;

            Geometry geom;

            if (Math.Abs(sweep) >= 360)
            {
                var outer = new EllipseGeometry(c, outerRadiusX, outerRadiusY);
                var inner = new EllipseGeometry(c, innerRadiusX, innerRadiusY);

                geom = new GeometryGroup
                {
                    FillRule = FillRule.EvenOdd,
                    Children = { outer, inner }
                };
            }
            else
            {
                var figure = new PathFigure();

                double start = StartAngle - 90;
                double end = StartAngle + sweep - 90;

                // Unlike the circle path, the ends are not swapped: the sign of the sweep picks
                // the outer arc's direction, and the inner arc runs the opposite way to come back.
                bool isLargeArc = Math.Abs(sweep) > 180;
                bool isClockwise = sweep > 0;

                // Angles here are parametric, so when the radii differ, only multiples of 90
                // degrees land exactly on the ray drawn at that angle from the centre.
                Point startOuter = PointOnEllipse(c, outerRadiusX, outerRadiusY, start);
                Point endOuter = PointOnEllipse(c, outerRadiusX, outerRadiusY, end);

                Point endInner = PointOnEllipse(c, innerRadiusX, innerRadiusY, end);
                Point startInner = PointOnEllipse(c, innerRadiusX, innerRadiusY, start);

                figure.StartPoint = startOuter;

                // Outer arc
                var outerArc = new ArcSegment
                {
                    Point = endOuter,
                    Size = new Size(outerRadiusX, outerRadiusY),
                    SweepDirection = isClockwise ? SweepDirection.Clockwise : SweepDirection.Counterclockwise,
                    IsLargeArc = isLargeArc,
                    IsStroked = true
                };

                figure.Segments.Add(outerArc);

                // line to inner end
                figure.Segments.Add(new LineSegment(endInner, true));

                // Inner arc
                var innerArc = new ArcSegment
                {
                    Point = startInner,
                    Size = new Size(innerRadiusX, innerRadiusY),
                    SweepDirection = isClockwise ? SweepDirection.Counterclockwise : SweepDirection.Clockwise,
                    IsLargeArc = isLargeArc,
                    IsStroked = true
                };

                figure.Segments.Add(innerArc);

                figure.IsClosed = true;

                geom = new PathGeometry
                {
                    Figures = { figure }
                };
            }

            geom.Freeze();
            // The image fills the whole control here, matching the ellipse, which also spans it.
            var bounds = new Rect(0, 0, w, h);

            if (ImageSource != null)
            {
                dc.PushClip(geom);
                dc.DrawImage(ImageSource, bounds);
                dc.Pop();
            }
            else
            {
                var brush = new SolidColorBrush(ArcColor);
                brush.Freeze();
                dc.DrawGeometry(brush, null, geom);
            }
        }

        /// <summary>
        /// Converts degrees to radians and steps out from the centre; angle 0 points right, and
        /// positive angles turn clockwise on screen because y grows downward.
        /// </summary>
        static Point PointOnCircle(Point center, double radius, double angleDegrees)
        {
            double theta = angleDegrees * Math.PI / 180.0;

            return new Point(
                center.X + radius * Math.Cos(theta),
                center.Y + radius * Math.Sin(theta)
            );
        }

        /// <summary>
        /// The same mapping with separate horizontal and vertical radii; with equal radii it gives
        /// the same point as PointOnCircle.
        /// </summary>
        static Point PointOnEllipse(Point center, double radiusX, double radiusY, double angleDegrees)
        {
            double theta = angleDegrees * Math.PI / 180.0;

            return new Point(
                center.X + radiusX * Math.Cos(theta),
                center.Y + radiusY * Math.Sin(theta)
            );
        }
    }
}
