using MahApps.Metro.Controls;
using Microsoft.Win32;
using Newtonsoft.Json;
using OxyPlot;
using OxyPlot.Axes;
using OxyPlot.Series;
using SimHub.Plugins.DataPlugins.ShakeItV3.Filters;
using SimHub.Plugins.DataPlugins.ShakeItV3.Settings;
using System;
using System.Windows;
using System.Windows.Controls;
using TaltaZa.Extensions;

namespace SimHub.Plugins.DataPlugins.ShakeItV3.UI.ResponseCurves
{
    class SplineResponseCurveHelper
    {
        /// <summary>
        /// Builds a plot with a non-interactive curve series and a draggable control-point series,
        /// wired so edits update both the plot and Filter.ControlPoints in place.
        /// </summary>
        public static PlotModel GetEditableModel(SplineFilter Filter, FrameworkElement control, int fontsize = 8)
        {
            // Colours come from the control's "BlackColor" resource so the plot follows the
            // current theme; FindResource throws if the key is absent.
            var clr = (System.Windows.Media.Color)control.FindResource("BlackColor");
            OxyColor oclr = OxyColor.FromArgb(clr.A, clr.R, clr.G, clr.B);

            var model = new PlotModel();
            // Stroke thickness 0 shows only the markers; the line style changes during a drag to
            // give feedback.
            LineSeries cpSeries = new()
            {
                Color = OxyColor.FromArgb(128, clr.R, clr.G, clr.B),
                StrokeThickness = 0,
                MarkerType = MarkerType.Circle,
                MarkerSize = 8,
                MarkerStroke = OxyColors.White,
                MarkerFill = OxyColors.SkyBlue,
                MarkerStrokeThickness = 0,
            };

            LineSeries outcomeSeries = new()
            {
                Color = OxyColor.FromArgb(clr.A, clr.R, clr.G, clr.B),
                ItemsSource = Filter.ResponseCurve
            };

            // Points are added in the same order as the filter's control points, so an index in
            // cpSeries addresses the same entry in Filter.ControlPoints.
            foreach (var v in Filter.ControlPointsEx)
            {
                cpSeries.Points.Add(new DataPoint(v.X, v.Y));
            }

            model.PlotAreaBorderColor = oclr;
            // The curve is added before the control points so the markers draw on top and receive
            // hit tests.
            model.Series.Add(outcomeSeries);
            model.Series.Add(cpSeries);


            model.Axes.Add(new LinearAxis()
            {
                IsPanEnabled = false,
                IsZoomEnabled = false,
                Position = AxisPosition.Bottom,
                FontSize = fontsize,
                AxislineColor = oclr,
                TicklineColor = oclr,
                TextColor = oclr,
                MajorStep = 20,
                Maximum = 100,
                Minimum = 0
            });

            // This left axis draws only the dotted grid; its labels are transparent so they don't
            // overlap the labelled left axis below.
            model.Axes.Add(new LinearAxis()
            {
                IsPanEnabled = false,
                IsZoomEnabled = false,
                Position = AxisPosition.Left,
                FontSize = fontsize,
                AxislineColor = oclr,
                TicklineColor = oclr,
                TextColor = OxyColors.Transparent,
                MajorStep = 20,
                Maximum = 105,
                Minimum = -1,
                MajorGridlineStyle = LineStyle.Dot,
                MajorGridlineThickness = 1
            });
            model.Axes.Add(new LinearAxis()
            {
                IsPanEnabled = false,
                IsZoomEnabled = false,
                Position = AxisPosition.Left,
                FontSize = fontsize,
                AxislineColor = oclr,
                TicklineColor = oclr,
                TextColor = oclr,
                MajorStep = 50,
                MajorGridlineColor = OxyColors.Black,
                Minimum = -1,
                Maximum = 105
            });

            // Shared by the handlers below; -1 means no point is being dragged.
            int indexOfPointToMove = -1;
            cpSeries.MouseDown += (s, e) =>
            {
                if (e.ChangedButton == OxyMouseButton.Left)
                {
                    int index = (int)Math.Round(e.HitTestResult.Index);

                    // The hit test returns the nearest point, so a 10-pixel screen distance check
                    // keeps clicks far from a marker from grabbing it.
                    if ((cpSeries.Transform(cpSeries.Points[index]) - e.Position).Length < 10)
                    {
                        indexOfPointToMove = index;
                    }

                    cpSeries.LineStyle = LineStyle.LongDashDot;
                    model.InvalidatePlot(false);
                    e.Handled = true;
                }
                if (e.ChangedButton == OxyMouseButton.Right)
                {
                    int index = (int)Math.Round(e.HitTestResult.Index);

                    if ((cpSeries.Transform(cpSeries.Points[index]) - e.Position).Length < 10)
                    {
                        //we need minimum 2 control points
                        if (cpSeries.Points.Count > 2)
                        {
                            cpSeries.Points.RemoveAt(index);
                            Filter.ControlPoints.RemoveAt(index);

                            // Clearing ItemsSource first makes OxyPlot rebuild the curve even when
                            // ResponseCurve returns the same instance.
                            outcomeSeries.ItemsSource = null;
                            outcomeSeries.ItemsSource = Filter.ResponseCurve;

                            model.InvalidatePlot(true);
                        }

                        e.Handled = true;
                    }
                }
            };

            cpSeries.MouseMove += (s, e) =>
            {
                // Move events only act while a point is held, which is set by a left click on a
                // marker or by adding a new point.
                if (indexOfPointToMove >= 0)
                {
                    var p = cpSeries.InverseTransform(e.Position);
                    // X is clamped to 5..100 and Y to 0..100, so a drag past the plot edge pins
                    // the point to the border.
                    cpSeries.Points[indexOfPointToMove] = new DataPoint(p.X.Clamp(5, 100), p.Y.Clamp(0, 100));
                    // The matching filter point is replaced rather than mutated, keeping both
                    // lists in step by index.
                    Filter.ControlPoints[indexOfPointToMove] = new ControlPoint(cpSeries.Points[indexOfPointToMove].X, cpSeries.Points[indexOfPointToMove].Y) { Filter = Filter };

                    outcomeSeries.ItemsSource = null;
                    outcomeSeries.ItemsSource = Filter.ResponseCurve;

                    model.InvalidatePlot(true);
                    e.Handled = true;
                }
            };

            cpSeries.MouseUp += (s, e) =>
            {
                // Any button release ends the drag and restores the marker-only look.
                indexOfPointToMove = -1;
                cpSeries.LineStyle = LineStyle.None;
                model.InvalidatePlot(false);
                e.Handled = true;
            };

            // Fires for clicks not handled by the control-point series, so clicks on an existing
            // marker drag it instead of adding one.
            model.MouseDown += (s, e) =>
            {
                // Add a point, if the left mouse button is clicked
                if (e.ChangedButton == OxyMouseButton.Left)
                {
                    var p = cpSeries.InverseTransform(e.Position);
                    cpSeries.Points.Add(new DataPoint(p.X.Clamp(5, 100), p.Y.Clamp(0, 100)));
                    // The new point is selected straight away, so the same press can keep dragging
                    // it.
                    indexOfPointToMove = cpSeries.Points.Count - 1;
                    Filter.ControlPoints.Add(new ControlPoint(cpSeries.Points[indexOfPointToMove].X, cpSeries.Points[indexOfPointToMove].Y) { Filter = Filter });

                    outcomeSeries.ItemsSource = null;
                    outcomeSeries.ItemsSource = Filter.ResponseCurve;

                    model.InvalidatePlot(true);
                    e.Handled = true;
                }
            };

            return model;
        }
    }
}
