/*
 * Draws a track map centred on the car into GLCD render data, rotated so the direction of travel
 * points up. BuildMap reads placement, scale and density, takes the car's previous and current
 * absolute coordinates, and estimates heading against a queue of recent positions kept between
 * calls. It asks the prescaler for a k-d tree of scaled track points from the persistent tracker's
 * map, finds those within radius 80 of the scaled car position, and turns each point with a
 * predecessor into a line. Lines are shifted, rotated about the car's screen point, clipped to the
 * item box, and added after a 5x5 car marker.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SimHub.Plugins.OutputPlugins.GraphicalDash.Behaviors.DoubleText.Imp;
using KdTree;
using SimHub.Plugins.DataPlugins.PersistantTracker;
using System.Windows;
using System.Windows.Media;
using System.Drawing;
using Point = System.Windows.Point;

namespace SimHub.Plugins.OutputPlugins.Dash.GLCDTemplating
{
    public class MapItem : DrawableItem, TemplatingCommon.ITemplateItem
    {
        /// <summary>
        /// Kept per item, so every BuildMap call asks the same prescaler for the tree of the
        /// current map, scale and density.
        /// </summary>
        private MapPrescaler prescaler = new MapPrescaler();

        public ExpressionValue Width { get; set; }
        public ExpressionValue Height { get; set; }
        public ExpressionValue CenterX { get; set; }
        public ExpressionValue CenterY { get; set; }
        public ExpressionValue Scale { get; set; }
        public ExpressionValue Density { get; set; }

        /// <summary>
        /// Last heading in degrees, reused when the car has moved 0.1 or less since the dequeued
        /// position.
        /// </summary>
        private double oldangle;
        /// <summary>
        /// Recent absolute car positions; after six calls it stays at six entries, so heading is
        /// measured against the position from six calls earlier.
        /// </summary>
        private Queue<double[]> positionQueue = new Queue<double[]>();

        /// <summary>
        /// Folds each angle into (-180, 180] for non-negative inputs by taking it modulo 360 and
        /// subtracting 360 above 180, then returns the mean; e.g. 350 and 10 become -10 and 10,
        /// averaging 0, while an empty array gives NaN.
        /// </summary>
        private double AverageOfAngles(double[] angles)
        {
            double sum = 0;

            foreach (double angle in angles)
            {
                double newangle = angle % 360;
                if (newangle > 180)
                {
                    newangle -= 360;
                }

                sum += newangle;
            }

            return sum / angles.Length;
        }

        internal void BuildMap(SerialDash.LcdData lcd, DrawOffset offset, GLCDTemplateParser templateParser, PluginManager manager)
        {
            try
            {
                // The centre defaults put the car half way across and three quarters down the box;
                // e.g. a 110x80 box at 0,0 places it at 55,60.
                double centerX = templateParser.ParseValueOrDefault(this.CenterX, 0.5);
                double centerY = templateParser.ParseValueOrDefault(this.CenterY, 0.75);
                double x = templateParser.ParseValueOrDefault(this.X, 0.0);
                double y = templateParser.ParseValueOrDefault(this.Y, 0.0);
                double width = templateParser.ParseValueOrDefault(this.Width, 0.0);
                // A non-positive width, scale or height draws nothing.
                if (width <= 0) return;
                double scale = templateParser.ParseValueOrDefault(this.Scale, 1.0);
                if (scale <= 0) return;
                double height = templateParser.ParseValueOrDefault(this.Height, 0.0);
                if (height <= 0) return;
                double density = templateParser.ParseValueOrDefault(this.Density, 2.0);
                if (height <= 0) return;
                // The heading needs both the previous and the current sample, so without the
                // previous one nothing is drawn.
                if (manager.LastData.OldData == null)
                {
                    return;
                }
                double[] lastLapPos = manager.GameManager.ToAbsoluteCoordinates(manager.LastData.OldData.CarCoordinates);
                if (lastLapPos == null)
                {
                    return;
                }

                double[] pos = manager.GameManager.ToAbsoluteCoordinates(manager.LastData.NewData.CarCoordinates);
                if (pos == null)
                {
                    return;
                }
                
                // Starting from the stored heading lets a car that barely moved keep its last
                // orientation.
                double angle = oldangle;

                // With more than five queued positions, the oldest is compared with the current
                // one, and only a gap over 0.1 updates the heading, which keeps tiny moves from
                // giving a noisy direction; before that, the step since the previous sample is
                // used.
                if (positionQueue.Count > 5)
                {
                    double[] oldPos = positionQueue.Dequeue();
                    if (MapPrescaler.Distance(pos, oldPos) > 0.1)
                    {
                        // AngleBetween gives signed degrees from straight up (0,-1) to the
                        // movement in the X/Z plane; e.g. a move of (1,0) gives 90.
                        angle = Vector.AngleBetween(new Vector(0, -1), new Vector(pos[0] - oldPos[0], pos[2] - oldPos[2]));
                    }
                }
                else
                {
                    angle = Vector.AngleBetween(new Vector(0, -1), new Vector(pos[0] - lastLapPos[0], pos[2] - lastLapPos[2]));
                }

                // Enqueued after the check, so the current position is never compared with itself.
                positionQueue.Enqueue(pos);

                double newangle = angle;

                oldangle = angle;

                // Render all relative to car position
                DataRecord rec = PersistantTrackerPlugin.GetMap();
                // Fewer than 4 recorded points counts as no map.
                if (rec == null || rec.CarCoordinates == null || rec.CarCoordinates.Count < 4)
                {
                    return;
                }

                KdTree<double, TreeEntry> tree = prescaler.GetTree(rec, scale, density);

                // Scale position on the same factor as coordinates
                double[] scaledPos = pos.Select(i => i * scale).ToArray();
                // Radius 80 is in scaled units; passing tree.Count as the limit lets every point
                // in range come back.
                KdTreeNode<double, TreeEntry>[] nodes = tree.RadialSearch(scaledPos, 80, tree.Count);

                //
                // This program will draw all points scaled relative to the car position rotated around
                // the point where we want the car to appear.
                //
                // In example, with GLCD dimentions 110x80, if we want the car to be drawn exactly in the center, then 
                // the center will be at X=55.0-(carXPos.X and Y=40.0-carXPos.Y
                //

                // Where the map drawing should start
                double posoffsetX = x + width * centerX - scaledPos[0];
                // Y uses index 2 because the map lies in the X/Z plane; e.g. a 0,0,110,80 box with
                // centre 0.5,0.75 and a scaled car Z of 300 gives an offset of 60-300 = -240.
                double posoffsetY = y + height * centerY - scaledPos[2];

                // Where to draw on the GLCD
                double posCenterX = x + width * centerX;
                double posCenterY = y + height * centerY;

                // Rotating by minus the heading about the car's screen point turns the direction
                // of travel to point up the display.
                RotateTransform rotation = new RotateTransform() { Angle = -newangle, CenterX = posCenterX, CenterY = posCenterY };
                // The car marker is a 5x5 square spanning centre-2 to centre+2, added before any
                // track line.
                lcd.RenderData.Add(new SerialDash.LcdRectangle
                {
                    X = (int)(posCenterX - 2),
                    Y = (int)(posCenterY - 2),
                    Width = 5,
                    Height = 5,
                    Color = 1,
                });

                // Count drawn lines
                int countRecords = 0;

                // Clipping box equal to the item's area; when ClipSegment returns null, the
                // segment is skipped.
                RectangleF rec2 = new RectangleF((float)x, (float)y, (float)width, (float)height);

                foreach (KdTreeNode<double, TreeEntry> node in nodes)
                {
                    // Each node links back to the previous recorded point, and a line joins the
                    // two; a node with no previous entry starts no line.
                    if (node.Value.PreviousEntry != null)
                    {
                        Point start = rotation.Transform(new Point(node.Value.Point.Value[0] + posoffsetX, node.Value.Point.Value[2] + posoffsetY));
                        Point end = rotation.Transform(new Point(node.Value.PreviousEntry.Point.Value[0] + posoffsetX, (int)(node.Value.PreviousEntry.Point.Value[2] + posoffsetY)));

                        Tuple<Point, Point> clip_res = ClippingHelper.ClipSegment(rec2, start, end);

                        if (clip_res != null)
                        {
                            start = clip_res.Item1;
                            end = clip_res.Item2;

                            SerialDash.LcdLine line = new SerialDash.LcdLine
                            {
                                X1 = (int)Math.Round(start.X),
                                Y1 = (int)Math.Round(start.Y),
                                X2 = (int)Math.Round(end.X),
                                Y2 = (int)Math.Round(end.Y),
                                Thickness = 1,
                                Color = 1,
                            };

                            lcd.RenderData.Add(line);
                            countRecords++;
                        }
                    }
                }
            }
            catch (Exception)
            {
                // Any failure is logged, and whatever was already added to RenderData stays there.
                Logging.Current.Error("Can't generate GLCD map");
            }
        }
    }
}
