/*
 * Renders a recorded car path as a PNG track map using WPF drawing. GetMap stores the scale and
 * has the base class simplify and measure the data. It then draws a filled, bordered track band
 * from Bezier-smoothed path geometry and paints every second sector over it. A start line and
 * debug dots are optional. Failures surface as a MapException.
 */
using GameReaderCommon;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Media.Imaging;
using System.IO;
using TaltaZa.Extensions;
using SimHub.Plugins.OutputPlugins.GraphicalDash.Models;

namespace SimHub.Plugins.MapRenderer
{
    public class ImageMapRenderer : MapRendererBase
    {
        /// <summary>
        /// Transparent by default; any other colour is painted as a full-size rectangle before the
        /// track.
        /// </summary>
        public Color BackgroundColor { get; internal set; } = System.Windows.Media.Colors.Transparent;

        public ImageMapRenderer(DataRecordBase record) : base(record)
        {
        }

        /// <summary>
        /// Each item is projected through the current Scale and bounds, so PrepareData must have
        /// run first.
        /// </summary>
        private PathGeometry SetPathData(IEnumerable<PositionItem> points, bool close)
        {
            return SetPathData(points.Select(i => toScaledPoint(i.Value)).ToList(), close);
        }

        /// <summary>
        /// Splits the path into one list per run of equal CurrentSector values. A new list starts
        /// only when the current one already holds more than two points. The boundary point goes
        /// into both lists, so neighbouring sectors meet: sectors 0,0,0,1,1 give [p0..p3] and
        /// [p3,p4]. An earlier sector change just continues the current list. Throws on an empty
        /// sequence because of First().
        /// </summary>
        private List<PathGeometry> SetPathDataSectors(IEnumerable<PositionItem> points, bool close)
        {
            List<List<Point>> sectors = new List<List<Point>>();
            List<Point> currentSector = new List<Point>();
            sectors.Add(currentSector);
            int sectorIndex = points.First().CurrentSector;
            foreach (var item in points)
            {
                if (item.CurrentSector != sectorIndex)
                {
                    if (currentSector.Count > 2)
                    {
                        currentSector.Add(toScaledPoint(item.Value));
                        currentSector = new List<Point>();
                        sectors.Add(currentSector);
                    }
                    sectorIndex = item.CurrentSector;
                }
                currentSector.Add(toScaledPoint(item.Value));
            }

            if (close)
            {
                currentSector.Add(toScaledPoint(points.First()));
            }

            return sectors.Select(i => SetPathData(i, false)).ToList();
        }

        /// <summary>
        /// Builds a one-figure geometry starting at the first point, or the origin when the list is
        /// empty. With three or more points, each interpolated curve becomes a BezierSegment;
        /// otherwise straight LineSegments join the rest. When closing, the interpolation appends
        /// the first point to this list.
        /// </summary>
        private PathGeometry SetPathData(List<Point> points, bool IsClosedCurve)
        {
            PathFigure figure = new PathFigure() { StartPoint = points.FirstOrDefault() };
            PathSegmentCollection segments = new PathSegmentCollection();
            var curves = InterpolationUtils.InterpolatePointWithBeizerCurves(points, IsClosedCurve);
            if (curves == null || curves.Count < 1)
            {
                foreach (var point in points.GetRange(1, points.Count - 1))
                {
                    segments.Add(new LineSegment() { Point = point });
                }
            }
            else
            {
                foreach (var curve in curves)
                {
                    segments.Add(new BezierSegment()
                    {
                        Point1 = curve.FirstControlPoint,
                        Point2 = curve.SecondControlPoint,
                        Point3 = curve.EndPoint
                    });
                }
            }
            figure.Segments = segments;
            figure.IsClosed = IsClosedCurve;
            return new PathGeometry() { Figures = new PathFigureCollection() { figure } };
        }

        /// <summary>
        /// Scale is stored before PrepareData because the tolerance, the bounds and every projected
        /// point depend on it. Widths never fall below the minimums; for example, InnerPathWidth 3
        /// at scale 0.5 gives 1.5 unless MinimumInnerPathWidth is larger. Any exception is replaced
        /// by a MapException with a fixed message.
        /// </summary>
        public ImageSource GetMap(double scale)
        {
            try
            {
                Scale = scale;
                PrepareData();
                DrawingVisual drawingVisual = new DrawingVisual();
                // Size comes from the margin-padded bounds PrepareData computed; at 96 DPI one
                // unit is one pixel.
                RenderTargetBitmap targetBitmap = new RenderTargetBitmap(MapWidth, MapHeight, 96, 96, PixelFormats.Pbgra32);
                var innerPathWidth = Math.Max(MinimumInnerPathWidth, ((InnerPathWidth) * scale));
                var outerPathWidth = Math.Max(MinimumOuterPathWidth, ((OuterPathWidth) * scale));
                using (DrawingContext drawingContext = drawingVisual.RenderOpen())
                {
                    if (BackgroundColor != Colors.Transparent)
                    {
                        drawingContext.DrawRectangle(new SolidColorBrush(BackgroundColor), null, new Rect(0, 0, MapWidth, MapHeight));
                    }

                    if (innerPathWidth > 0)
                    {
                        List<PositionItem> cleanData = Data.ToList();
                        // The effect sits on the whole visual, so it also shades the start line
                        // and the dots; the offset grows with scale.
                        if (EnableShadow)
                        {
                            var myDropShadowEffect = new DropShadowEffect()
                            {
                                Color = Colors.Black,
                                Direction = 315,
                                ShadowDepth = 10 * (scale),
                                BlurRadius = 5
                            };

                            // Set the effect on the drawing visual
                            drawingVisual.Effect = myDropShadowEffect;
                            drawingVisual.Effect.Freeze();
                        }
                        // The centre line is widened by the inner width and outlined. It is filled
                        // with TrackColor and stroked at the outer width, which gives a band with
                        // a border.
                        var mapGeoMetry = SetPathData(cleanData, CloseLoopPoints > 0).GetWidenedPathGeometry(new Pen(new SolidColorBrush(TrackBorderColor), innerPathWidth)).GetOutlinedPathGeometry();
                        mapGeoMetry.Freeze();
                        drawingContext.DrawGeometry(new SolidColorBrush(TrackColor), new Pen(new SolidColorBrush(TrackBorderColor), outerPathWidth), mapGeoMetry);

                        // Counting from 1, only even-numbered sectors are painted. Each is a band
                        // narrower than the track by the outer width, in AlternateSectorColor with
                        // no visible border.
                        var sectors = SetPathDataSectors(cleanData, CloseLoopPoints > 0);
                        int colorSector = 1;
                        foreach (var sectorGeoMetry in sectors)
                        {
                            if (colorSector % 2 == 0)
                            {
                                var sctGeoMetry = sectorGeoMetry.GetWidenedPathGeometry(new Pen(new SolidColorBrush(Colors.Black), innerPathWidth - outerPathWidth)).GetOutlinedPathGeometry()
                                ;
                                drawingContext.DrawGeometry(new SolidColorBrush(AlternateSectorColor), new Pen(Brushes.Transparent, 0), sctGeoMetry);
                            }
                            colorSector++;
                        }

                    }

                    // Direction comes from the points CloseLoopPoints+1 positions either side of
                    // the seam, and the line is centred on the first point.
                    if (StartLineStyle != null && StartLineStyle.Enabled && CloseLoopPoints > 0)
                    {
                        // DRAW SEPARATOR
                        DrawSeparator(drawingContext, Data[Data.Count - CloseLoopPoints - 1].Value, Data[CloseLoopPoints + 1].Value, Data.First().Value, StartLineStyle.Width, StartLineStyle.Height, StartLineStyle.Color);
                    }
                    // Source points are drawn green when Generated and red otherwise; simplified
                    // points are yellow.
                    if (DrawPoints)
                    {
                        foreach (var item in sourceRecord.CarCoordinates)
                        {
                            drawingContext.DrawEllipse(new SolidColorBrush(item.Generated ? Colors.Green : Colors.Red), null, toScaledPoint(item), 2, 2);
                        }

                        foreach (var item in Data)
                        {
                            drawingContext.DrawEllipse(new SolidColorBrush(Colors.Yellow), null, toScaledPoint(item), 2, 2);
                        }
                    }

                    // Closing commits the visual's content before it is rendered into the bitmap.
                    drawingContext.Close();
                    targetBitmap.Render(drawingVisual);
                }

                targetBitmap.Freeze();

                var result = default(ImageSource);

                using (System.IO.MemoryStream outStream = new System.IO.MemoryStream())
                {
                    PngBitmapEncoder encoder = new PngBitmapEncoder();
                    encoder.Frames.Add(BitmapFrame.Create(targetBitmap));
                    encoder.Save(outStream);
                    result = outStream.StreamToImage();
                }
                return result;
            }
            catch (Exception)
            {
                throw new MapException("An error occured while generating map");
            }
        }

        /// <summary>
        /// Draws a line centred on referencepoint along the direction from anglepoint2 to
        /// anglepoint1. AngleBetween measures from that direction to the X axis, so rotating by its
        /// negative aligns the local X axis with it. Translate is pushed before rotate so the turn
        /// is about the centre; both pops restore the context.
        /// </summary>
        private void DrawSeparator(DrawingContext dc, double[] anglepoint1, double[] anglepoint2, double[] referencepoint, double separatorWidth, double separatorHeight, Color separatorColor)
        {
            var firstPoint = toScaledPoint(anglepoint1);
            var lastPoint = toScaledPoint(anglepoint2);

            var diffVec = new System.Windows.Vector(firstPoint.X - lastPoint.X, firstPoint.Y - lastPoint.Y);
            var dir = new System.Windows.Vector(1, 0);

            var angle = System.Windows.Vector.AngleBetween(diffVec, dir);

            var center = toScaledPoint(referencepoint);
            dc.PushTransform(new TranslateTransform(center.X, center.Y));
            dc.PushTransform(new RotateTransform(-angle));

            dc.DrawLine(new Pen(new SolidColorBrush(separatorColor), separatorHeight * Scale), new Point(-separatorWidth / 2 * Scale, 0), new Point(separatorWidth / 2 * Scale, 0));

            dc.Pop();
            dc.Pop();
        }

    }
}
