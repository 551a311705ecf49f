/*
 * Holds a chart's settings and the hookup between a SimpleChart and its data stream. All
 * properties except DataPoints use AffectsRender, so WPF re-runs OnRender when they change.
 * DataPoints instead goes through DataChanged, which moves the chart's CollectionChanged
 * subscription from the old stream to the new one. Each change to the stream calls Render
 * directly, and OnRender calls Render and then draws backingStore.
 */
using System;
using System.Windows;
using System.Windows.Media;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.Render
{
    public class ChartPoint
    {
        public double Y { get; set; }
    }

    public partial class SimpleChart : FrameworkElement
    {
        public static readonly DependencyProperty AutoMaximumProperty =
            DependencyProperty.Register(nameof(AutoMaximum), typeof(bool), typeof(SimpleChart), new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.AffectsRender));

        public static readonly DependencyProperty AutoMinimumProperty =
            DependencyProperty.Register(nameof(AutoMinimum), typeof(bool), typeof(SimpleChart), new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.AffectsRender));

        /// <summary>
        /// Registered with plain PropertyMetadata, so assigning a different collection does not by
        /// itself mark the control for re-render; only DataChanged runs.
        /// </summary>
        public static readonly DependencyProperty DataPointsProperty =
            DependencyProperty.Register(nameof(DataPoints), typeof(SimpleStreamChartPointsCollection), typeof(SimpleChart), new PropertyMetadata(null, DataChanged));

        public static readonly DependencyProperty LineColorProperty =
            DependencyProperty.Register(nameof(LineColor), typeof(Color), typeof(SimpleChart), new FrameworkPropertyMetadata(Colors.Red, FrameworkPropertyMetadataOptions.AffectsRender));

        public static readonly DependencyProperty LineThicknessProperty =
            DependencyProperty.Register(nameof(LineThickness), typeof(double), typeof(SimpleChart), new FrameworkPropertyMetadata(2.0, FrameworkPropertyMetadataOptions.AffectsRender));

        public static readonly DependencyProperty MaximumProperty =
            DependencyProperty.Register(nameof(Maximum), typeof(double), typeof(SimpleChart), new FrameworkPropertyMetadata(100.0, FrameworkPropertyMetadataOptions.AffectsRender));

        public static readonly DependencyProperty MinimumProperty =
            DependencyProperty.Register(nameof(Minimum), typeof(double), typeof(SimpleChart), new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.AffectsRender));

        public bool AutoMaximum
        {
            get => (bool)GetValue(AutoMaximumProperty);
            set => SetValue(AutoMaximumProperty, value);
        }

        public bool AutoMinimum
        {
            get => (bool)GetValue(AutoMinimumProperty);
            set => SetValue(AutoMinimumProperty, value);
        }

        public SimpleStreamChartPointsCollection DataPoints
        {
            get => (SimpleStreamChartPointsCollection)GetValue(DataPointsProperty);
            set => SetValue(DataPointsProperty, value);
        }

        public Color LineColor
        {
            get => (Color)GetValue(LineColorProperty);
            set => SetValue(LineColorProperty, value);
        }

        public double LineThickness
        {
            get => (double)GetValue(LineThicknessProperty);
            set => SetValue(LineThicknessProperty, value);
        }

        public double Maximum
        {
            get => (double)GetValue(MaximumProperty);
            set => SetValue(MaximumProperty, value);
        }

        public double Minimum
        {
            get => (double)GetValue(MinimumProperty);
            set => SetValue(MinimumProperty, value);
        }

        /// <summary>
        /// OnRender draws this group and WPF keeps a reference to it, so content written into the
        /// group later shows up without another OnRender pass.
        /// </summary>
        protected DrawingGroup backingStore = new DrawingGroup();
        /// <summary>
        /// Starts as the shared transparent brush, which is already frozen.
        /// </summary>
        protected Brush FillBrush = Brushes.Transparent;

        protected override void OnRender(DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);
            Render();

            // Draw the result to the screen.
            drawingContext.DrawDrawing(backingStore);
        }

        private static void DataChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Unsubscribing the old collection stops it from calling into this chart once it has
            // been replaced; without this, the chart would react to every stream it ever had and
            // stay referenced by them.
            if (e.OldValue is SimpleStreamChartPointsCollection old)
            {
                // Removing a delegate built from the same target and method removes the one added
                // earlier, so no stored handler is needed.
                old.CollectionChanged -= ((SimpleChart)d).CollectionChanged;
            }

            if (e.NewValue is SimpleStreamChartPointsCollection collection)
            {
                collection.CollectionChanged += ((SimpleChart)d).CollectionChanged;
            }
        }

        /// <summary>
        /// Raised on add, MaxPoints or visibility changes, replace and non-empty clear in the
        /// collection; it calls Render directly instead of waiting for an OnRender pass.
        /// </summary>
        private void CollectionChanged(object sender, EventArgs e)
        {
            Render();
        }
    }
}
