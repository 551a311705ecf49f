/*
 * Draws the allowed yaw range as a filled wedge on a grey disc. Yaw 0 points to the bottom of the
 * disc, and the wedge is centered on it. All three dependency properties use AffectsRender, so
 * changing any of them redraws the element.
 */
using System;
using System.Windows;
using System.Windows.Media;

namespace SimHub.Plugins.Motion.Geometry.ExtraAxis.Yaw;

public class YawRangePreview : FrameworkElement
{
    public static readonly DependencyProperty AxisRangeDegreesProperty = DependencyProperty.Register(
        nameof(AxisRangeDegrees), typeof(double), typeof(YawRangePreview),
        new FrameworkPropertyMetadata(180.0, FrameworkPropertyMetadataOptions.AffectsRender));

    public static readonly DependencyProperty UnlimitedYawProperty = DependencyProperty.Register(nameof(UnlimitedYaw),
        typeof(bool), typeof(YawRangePreview),
        new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.AffectsRender));

    public static readonly DependencyProperty HighlightRangeProperty = DependencyProperty.Register(
        nameof(HighlightRange), typeof(bool), typeof(YawRangePreview),
        new FrameworkPropertyMetadata(true, FrameworkPropertyMetadataOptions.AffectsRender));

    private static readonly Brush BackgroundBrush =
        new SolidColorBrush(Color.FromRgb(0x4e, 0x4e, 0x4e));

    private static readonly Brush RangeBrush =
        new SolidColorBrush(Color.FromRgb(0x4c, 0xaf, 0x50));

    private static readonly Pen OutlinePen =
        new(new SolidColorBrush(Color.FromRgb(0x87, 0x87, 0x87)), 1);

    public double AxisRangeDegrees
    {
        get => (double)GetValue(AxisRangeDegreesProperty);
        set => SetValue(AxisRangeDegreesProperty, value);
    }

    public bool UnlimitedYaw
    {
        get => (bool)GetValue(UnlimitedYawProperty);
        set => SetValue(UnlimitedYawProperty, value);
    }

    public bool HighlightRange
    {
        get => (bool)GetValue(HighlightRangeProperty);
        set => SetValue(HighlightRangeProperty, value);
    }

    protected override void OnRender(DrawingContext drawingContext)
    {
        base.OnRender(drawingContext);

        // The radius is half the smaller side minus 2, which leaves room for the outline; nothing
        // is drawn when it is not positive.
        var radius = Math.Max(0, Math.Min(ActualWidth, ActualHeight) / 2 - 2);
        var center = new Point(ActualWidth / 2, ActualHeight / 2);
        if (radius <= 0)
            return;

        drawingContext.DrawEllipse(BackgroundBrush, OutlinePen, center, radius, radius);
        // With highlighting off, only the background disc and its outline are shown.
        if (!HighlightRange)
            return;

        // Unlimited yaw uses 360; otherwise the range is clamped into 0.1 to 359.9. Any value of
        // 359.9 or more draws a full disc, because the arc's start and end points would coincide.
        var range = UnlimitedYaw ? 360 : Math.Max(0.1, Math.Min(359.9, AxisRangeDegrees));
        if (range >= 359.9)
        {
            drawingContext.DrawEllipse(RangeBrush, OutlinePen, center, radius, radius);
            return;
        }

        var halfRange = range / 2;
        var start = PointOnCircle(center, radius, -halfRange);
        var end = PointOnCircle(center, radius, halfRange);
        // The path goes from the center to the start point, along the arc to the end point, and
        // closes back to the center, forming a pie slice.
        var figure = new PathFigure
        {
            StartPoint = center,
            IsClosed = true,
            IsFilled = true
        };
        figure.Segments.Add(new LineSegment(start, true));
        // isLargeArc is set when the range exceeds 180, so a 270° range sweeps the long way
        // around.
        figure.Segments.Add(new ArcSegment(end, new Size(radius, radius), 0, range > 180, SweepDirection.Clockwise,
            true));

        var geometry = new PathGeometry();
        geometry.Figures.Add(figure);
        drawingContext.DrawGeometry(RangeBrush, null, geometry);
        // The outline is drawn last so that it stays visible over the filled wedge.
        drawingContext.DrawEllipse(null, OutlinePen, center, radius, radius);
    }

    private static Point PointOnCircle(Point center, double radius, double yawDegrees)
    {
        // Adding 180 makes yaw 0 land at the bottom. For example, yaw -45 gives an angle of 135°,
        // which puts the point right of and below the center by 0.707 × radius each.
        var angle = (yawDegrees + 180) * Math.PI / 180;
        return new Point(center.X + Math.Sin(angle) * radius,
            center.Y - Math.Cos(angle) * radius);
    }
}
