/*
 * Draws a stored track profile as a top-down map in a pan-and-zoom window. The metadata
 * constructor loads the aggregate for the game, track and length and waits for its background load
 * to finish. LoadFile then places one coloured dot on the canvas for each sampled point and, for
 * closed tracks, a ring at the loop centre. The bound model carries the altitude and pitch ranges,
 * and the zoom border is refitted whenever the canvas is rebuilt or the control is loaded.
 */
using System;
using System.Linq;
using System.Windows.Threading;
using SimHub.Plugins.OutputPlugins.GraphicalDash.PSE;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using Wpf.Controls.PanAndZoom;
using SimHub.Plugins.UI;
using TaltaZa.Extensions;
using TaltaZa;
using Newtonsoft.Json;
using SimHub.Plugins.OutputPlugins.Dash.TemplatingCommon;
using SimHub.Plugins.Motion.Transitions;
using GameReaderCommon;
using SimHub.Plugins.DataPlugins.ShakeItV3;
using System.Windows.Interop;

namespace SimHub.Plugins.Motion.TrackProfiler
{
    /// <summary>
    /// Interaction logic for TrackProfileWindow.xaml
    /// </summary>
    public partial class TrackProfileWindow : SHMetroWindow
    {
        /// <summary>
        /// Backing dependency property, so a new model assigned by LoadFile raises WPF property
        /// change notification.
        /// </summary>
        public static readonly DependencyProperty TrackProfileWindowModelProperty =
            DependencyProperty.Register("TrackProfileWindowModel", typeof(TrackProfileWindowModel), typeof(TrackProfileWindow), new PropertyMetadata(null));
        public TrackProfileWindowModel TrackProfileWindowModel
        {
            get { return (TrackProfileWindowModel)GetValue(TrackProfileWindowModelProperty); }
            set { SetValue(TrackProfileWindowModelProperty, value); }
        }

        public TrackProfileWindow(TrackProfileMetadata meta) : this()
        {
            // GetAggregate inside LoadFile blocks until the load started here has read its files,
            // so the window opens with the full map.
            var agg = new TrackProfileAggregator();
            agg.Load(meta.GameCode, meta.TrackId, meta.TrackLength);
            LoadFile(agg);
            Title = $"Track profile for {meta.TrackName}";
        }


        public TrackProfileWindow()
        {
            InitializeComponent();

            // Fit again once the zoom control is loaded and has a size.
            ZoomBorder.Loaded += ZoomBorder_Loaded;
        }

        void LoadFile(TrackProfileAggregator aggregator)
        {
            var track = aggregator.GetAggregate().Aggregated;
            croot.Children.Clear();
            // These bounds come from the points that have coordinates. Calling .Value on an empty
            // result throws, so the aggregate must hold data.
            var minX = track.X.Where(x => x.HasValue).Min().Value;
            var minY = track.Y.Where(y => y.HasValue).Min().Value;
            var maxX = track.X.Where(x => x.HasValue).Max().Value;
            var maxY = track.Y.Where(y => y.HasValue).Max().Value;
            var maxH = track.Altitude.Where(x => x.HasValue).Max().Value;
            var minH = track.Altitude.Where(x => x.HasValue).Min().Value;
            // Stored pitch is negated back here: for a stored range of -5 to 3, MaxPitch becomes
            // -3 and MinPitch becomes 5.
            var maxPitch = -track.PitchMap.Max();
            var minPitch = -track.PitchMap.Min();
            TrackProfileWindowModel = new TrackProfileWindowModel()
            {
                MinAlt = minH,
                MaxAlt = maxH,
                AltitudeDif = maxH - minH,
                MaxPitch = maxPitch,
                MinPitch = minPitch,
            };
            // Symmetric bound from the larger magnitude, so purple, grey and red are passed as the
            // colours for -pitch, 0 and pitch.
            var pitch = Math.Max(Math.Abs(minPitch), Math.Abs(maxPitch));

            for (int i = 0; i < track.X.Length; i++)
            {
                if (track.X[i].HasValue)
                {
                    var x = track.X[i].Value;
                    // Y and altitude are read with .Value whenever X has a value, which relies on
                    // the aggregate filling all three together.
                    var y = track.Y[i].Value;
                    var h = track.Altitude[i].Value;
                    var p = track.PitchMap[i];
                    var el = new Ellipse
                    {
                        Width = 15,
                        Height = 15,
                        Fill = new SolidColorBrush(
                            ColorHelper.GetColor(p, -pitch, 0, pitch,
                            Color.FromRgb(159, 83, 236),
                            Color.FromRgb(100, 100, 100),
                            Color.FromRgb(255, 0, 0)
                            )),

                    };

                    // Shift so the smallest coordinate lands at a 200 px margin, and centre the
                    // dot on its point: x equal to minX gives a left edge of 200 - 7.5 = 192.5.
                    Canvas.SetLeft(el, x - minX + 200 - el.Width / 2);
                    Canvas.SetTop(el, y - minY + 200 - el.Height / 2);
                    el.ToolTip = $"{h:0.0}m";
                    croot.Children.Add(el);
                }
            }

            if (aggregator.GetAggregate().IsClosed)
            {
                var x = aggregator.GetAggregate().Center.X;
                var y = aggregator.GetAggregate().Center.Y;
                
                    var el = new Ellipse
                    {
                        Width = 40,
                        Height = 40,
                        Stroke = new SolidColorBrush(System.Windows.Media.Colors.Green),
                        StrokeThickness = 8,
                    };
                    Canvas.SetLeft(el, x - minX + 200 - el.Width / 2);
                    Canvas.SetTop(el, y - minY + 200 - el.Height / 2);
                // Mouse input passes through the ring, so the tooltips of the dots under it still
                // show.
                el.IsHitTestVisible = false;
                    croot.Children.Add(el);
                
            }

            // The canvas spans the point extent plus the 200 px margin on both sides.
            croot.Width = maxX - minX + 400;
            croot.Height = maxY - minY + 400;
            // Layout is refreshed first so AutoFit measures the new canvas size.
            ZoomBorder.UpdateLayout();
            ZoomBorder.AutoFit();
        }

        private void ZoomBorder_Loaded(object sender, RoutedEventArgs e)
        {
            ZoomBorder.EnableConstrains = true;
            ZoomBorder.Stretch = StretchMode.Uniform;
            ZoomBorder.AutoFit();
        }

        /// <summary>
        /// Re-applies the same fit as on load.
        /// </summary>
        private void Delete_Click(object sender, RoutedEventArgs e)
        {
            ZoomBorder.EnableConstrains = true;
            ZoomBorder.Stretch = StretchMode.Uniform;
            ZoomBorder.AutoFit();
        }
    }
}
