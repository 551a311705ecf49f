/*
 * Draws one or more data series as line plots into a retained DrawingGroup and lets the user drag
 * a crosshair across the samples. Render rebuilds that drawing: it picks the visible series, works
 * out y limits shared by all series or per series, maps each sample index to x and each value to
 * y, and merges points that are within a pixel of the last kept one or at the same rounded height
 * before stroking the path. OnRender then replays the drawing. Redraws come from RenderRequested
 * on an attached AdvancedChartRenderController, from each series' RequestRender event and from
 * crosshair drags, gated by the controller's Freeze flag and AutoRender. UpdateCrossHair reuses
 * the x scale and margin saved by the latest Render, so crosshair indices only match the plot
 * after a first render.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.Render
{
	public partial class AdvancedChart : FrameworkElement
	{
		/// <summary>
		/// Retained drawing that Render rewrites and OnRender replays with DrawDrawing.
		/// </summary>
		protected DrawingGroup backingStore = new DrawingGroup();

		/// <summary>
		/// AffectsRender makes WPF call OnRender again whenever these range and scaling properties
		/// change.
		/// </summary>
		public static readonly DependencyProperty AutoMaximumProperty = DependencyProperty.Register("AutoMaximum", typeof(bool), typeof(AdvancedChart), new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.AffectsRender));

		public static readonly DependencyProperty AutoMinimumProperty = DependencyProperty.Register("AutoMinimum", typeof(bool), typeof(AdvancedChart), new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.AffectsRender));

		/// <summary>
		/// Plain PropertyMetadata, so changing this, ShowZero or ZeroCentered does not by itself
		/// invalidate the visual.
		/// </summary>
		public static readonly DependencyProperty DrawCrossHairProperty = DependencyProperty.Register("DrawCrossHair", typeof(bool), typeof(AdvancedChart), new PropertyMetadata(true));

		public static readonly DependencyProperty HoveredValueProperty = DependencyProperty.Register("HoveredValue", typeof(double), typeof(AdvancedChart), new PropertyMetadata(0.0));

		public static readonly DependencyProperty IndividualSeriesYScaleProperty = DependencyProperty.Register("IndividualSeriesYScale", typeof(bool), typeof(AdvancedChart), new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.AffectsRender));

		public static readonly DependencyProperty MaximumProperty = DependencyProperty.Register("Maximum", typeof(double), typeof(AdvancedChart), new FrameworkPropertyMetadata(100.0, FrameworkPropertyMetadataOptions.AffectsRender));

		public static readonly DependencyProperty MinimumProperty = DependencyProperty.Register("Minimum", typeof(double), typeof(AdvancedChart), new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.AffectsRender));

		/// <summary>
		/// ControllerChanged moves the RenderRequested subscription from the old controller to the
		/// new one.
		/// </summary>
		public static readonly DependencyProperty RenderControllerProperty = DependencyProperty.Register("RenderController", typeof(AdvancedChartRenderController), typeof(AdvancedChart), new PropertyMetadata(null, ControllerChanged));

		/// <summary>
		/// The static callback forwards to the instance so the old and new collections can be
		/// unhooked and hooked.
		/// </summary>
		public static readonly DependencyProperty SeriesProperty = DependencyProperty.Register("Series", typeof(ObservableCollection<AdvancedChartSeries>), typeof(AdvancedChart), new PropertyMetadata(null, delegate(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			(d as AdvancedChart).SeriesChanged(d, e);
		}));

		public static readonly DependencyProperty ShowZeroProperty = DependencyProperty.Register("ShowZero", typeof(bool), typeof(AdvancedChart), new PropertyMetadata(true));

		public static readonly DependencyProperty ZeroCenteredProperty = DependencyProperty.Register("ZeroCentered", typeof(bool), typeof(AdvancedChart), new PropertyMetadata(false));

		/// <summary>
		/// When true, series changes and crosshair drags redraw immediately even while a controller
		/// is attached and not frozen.
		/// </summary>
		public static readonly DependencyProperty AutoRenderProperty = DependencyProperty.Register("AutoRender", typeof(bool), typeof(AdvancedChart), new PropertyMetadata(false));

		protected Brush FillBrush = Brushes.Transparent;

		private double lastScaleX;

		private int lastXMargin;

		/// <summary>
		/// Starts true so the first OnRender builds the drawing.
		/// </summary>
		private bool renderRequested = true;

		public bool AutoMaximum
		{
			get
			{
				return (bool)GetValue(AutoMaximumProperty);
			}
			set
			{
				SetValue(AutoMaximumProperty, value);
			}
		}

		public bool AutoMinimum
		{
			get
			{
				return (bool)GetValue(AutoMinimumProperty);
			}
			set
			{
				SetValue(AutoMinimumProperty, value);
			}
		}

		public bool AutoRender
		{
			get
			{
				return (bool)GetValue(AutoRenderProperty);
			}
			set
			{
				SetValue(AutoRenderProperty, value);
			}
		}

		public bool DrawCrossHair
		{
			get
			{
				return (bool)GetValue(DrawCrossHairProperty);
			}
			set
			{
				SetValue(DrawCrossHairProperty, value);
			}
		}

		public double HoveredValue
		{
			get
			{
				return (double)GetValue(HoveredValueProperty);
			}
			set
			{
				SetValue(HoveredValueProperty, value);
			}
		}

		public bool IndividualSeriesYScale
		{
			get
			{
				return (bool)GetValue(IndividualSeriesYScaleProperty);
			}
			set
			{
				SetValue(IndividualSeriesYScaleProperty, value);
			}
		}

		public double Maximum
		{
			get
			{
				return (double)GetValue(MaximumProperty);
			}
			set
			{
				SetValue(MaximumProperty, value);
			}
		}

		public double Minimum
		{
			get
			{
				return (double)GetValue(MinimumProperty);
			}
			set
			{
				SetValue(MinimumProperty, value);
			}
		}

		public AdvancedChartRenderController RenderController
		{
			get
			{
				return (AdvancedChartRenderController)GetValue(RenderControllerProperty);
			}
			set
			{
				SetValue(RenderControllerProperty, value);
			}
		}

		public ObservableCollection<AdvancedChartSeries> Series
		{
			get
			{
				return (ObservableCollection<AdvancedChartSeries>)GetValue(SeriesProperty);
			}
			set
			{
				SetValue(SeriesProperty, value);
			}
		}

		public bool ShowZero
		{
			get
			{
				return (bool)GetValue(ShowZeroProperty);
			}
			set
			{
				SetValue(ShowZeroProperty, value);
			}
		}

		public bool ZeroCentered
		{
			get
			{
				return (bool)GetValue(ZeroCenteredProperty);
			}
			set
			{
				SetValue(ZeroCenteredProperty, value);
			}
		}

		/// <summary>
		/// Setting the property from null fires SeriesChanged, which subscribes to CollectionChanged;
		/// the handler is removed before being added here so the default collection is hooked once.
		/// </summary>
		public AdvancedChart()
		{
			Series = new ObservableCollection<AdvancedChartSeries>();
			Series.CollectionChanged -= Series_CollectionChanged;
			Series.CollectionChanged += Series_CollectionChanged;
		}

		/// <summary>
		/// Handler for the controller's RenderRequested: marks the drawing stale and asks WPF for a
		/// new OnRender pass.
		/// </summary>
		internal void RenderRequested(object sender, EventArgs e)
		{
			renderRequested = true;
			InvalidateVisual();
		}

		protected override void OnMouseDown(MouseButtonEventArgs e)
		{
			// Capturing the mouse keeps move events arriving while the left button is held, even
			// outside the element, so dragging keeps moving the crosshair.
			if (e.LeftButton == MouseButtonState.Pressed)
			{
				CaptureMouse();
				UpdateCrossHair(e);
			}
			if (e.RightButton == MouseButtonState.Pressed)
			{
				// A right press moves every series' crosshair index to a large negative value, far
				// to the left of the first sample.
				foreach (AdvancedChartSeries item in Series)
				{
					item.CrossHairPosition = -999999999;
				}
			}
		}

		protected override void OnMouseMove(MouseEventArgs e)
		{
			// Only a drag (mouse captured after a left press) moves the crosshair; plain hovering
			// does nothing.
			if (IsMouseCaptured)
			{
				UpdateCrossHair(e);
			}
		}

		protected override void OnMouseUp(MouseButtonEventArgs e)
		{
			ReleaseMouseCapture();
		}

		protected override void OnRender(DrawingContext drawingContext)
		{
			base.OnRender(drawingContext);
			if (base.ActualHeight == 0.0 || base.ActualHeight == 0.0)
			{
				return;
			}
			// A transparent rectangle over the whole area makes the element hit-testable
			// everywhere, so mouse events arrive even where no line is drawn.
			drawingContext.DrawRectangle(Brushes.Transparent, new Pen(Brushes.Transparent, 1.0), new Rect(0.0, 0.0, base.ActualWidth, base.ActualHeight));
			// Render rewrites backingStore only when a render was requested; the drawing is
			// replayed either way.
			if (renderRequested)
			{
				Render();
			}
			drawingContext.DrawDrawing(backingStore);
		}

		protected virtual void Render()
		{
			// A series counts as visible only if its DataPoints exist and report Visible.
			List<AdvancedChartSeries> visibleSeries = Series.Where((AdvancedChartSeries i) => i.DataPoints?.Visible ?? false).ToList();
			if (visibleSeries.Count == 0)
			{
				// Opening and closing the DrawingGroup with nothing drawn clears the previous
				// plot.
				backingStore.Open().Close();
				return;
			}
			if (ActualHeight <= 0.0 || ActualWidth <= 0.0)
			{
				return;
			}
			double min = 0.0;
			double max = 0.0;
			if (!IndividualSeriesYScale)
			{
				// With a shared scale, min and max are computed once over all visible series;
				// otherwise they are computed per series inside the loop.
				GetMinMax(visibleSeries, out min, out max);
			}
			int verticalMargin = 10;
			int horizontalMargin = 10;
			// Example: a 15-pixel-tall element is too small for two 10-pixel margins, so the
			// previous drawing is kept.
			if (ActualHeight <= (verticalMargin * 2) || ActualWidth <= (double)(horizontalMargin * 2))
			{
				return;
			}
			// The x scale is based on the longest series, so shorter series end before the right
			// edge.
			int maxPointCount = visibleSeries.Max((AdvancedChartSeries i) => i.DataPoints?.Points?.Count ?? 0);
			double maxLineThickness = visibleSeries.Max((AdvancedChartSeries i) => i.LineThickness);
			DrawingContext drawingContext = backingStore.Open();
			try
			{
				// The clip is widened up and down by the thickest line so strokes at the extreme
				// values are not cut in half.
				drawingContext.PushClip(new RectangleGeometry(new Rect(horizontalMargin, Math.Max(0.0, verticalMargin - maxLineThickness), base.ActualWidth - (double)(horizontalMargin * 2), Math.Min(base.ActualHeight, base.ActualHeight - (double)(verticalMargin * 2) + maxLineThickness * 2.0))));
				// Together with the next transform this puts the origin at the bottom-left corner
				// of the plot area with the y axis pointing up.
				drawingContext.PushTransform(new TranslateTransform(horizontalMargin, base.ActualHeight - verticalMargin));
				drawingContext.PushTransform(new ScaleTransform(1.0, -1.0));
				// Example: width 220 with 10-pixel margins leaves 200 pixels; with 100 samples
				// each index step is 2 pixels.
				double scaleX = (base.ActualWidth - (horizontalMargin * 2)) / (double)maxPointCount;
				// Kept so UpdateCrossHair can map a mouse x back to a sample index with the same
				// scale and margin.
				lastScaleX = scaleX;
				lastXMargin = horizontalMargin;
				if (DrawCrossHair)
				{
					// The crosshair uses the first series' position, including hidden series; all
					// series are given the same position by UpdateCrossHair.
					drawingContext.DrawLine(new Pen(new SolidColorBrush(Colors.White), 1.0), new Point((int)((double)Series.First().CrossHairPosition * scaleX), 0.0), new Point((double)(int)((double)Series.First().CrossHairPosition * scaleX), base.ActualHeight - (double)(verticalMargin * 2)));
				}
				int seriesIndex = -1;
				foreach (AdvancedChartSeries item in visibleSeries)
				{
					seriesIndex++;
					// Each series' dash pattern (4 on, 8 off) starts 6 units later than the
					// previous one, so bound lines of different series at the same value stay
					// distinguishable.
					int dashOffset = Math.Max(0, seriesIndex * 6);
					DashStyle dashStyle = new DashStyle(new double[2] { 4.0, 8.0 }, dashOffset);
					dashStyle.Freeze();
					if (IndividualSeriesYScale)
					{
						GetMinMax(new List<AdvancedChartSeries> { item }, out min, out max);
					}
					// Negative factor because y is flipped: (value - max) * scaleY gives 0 at max
					// and the full plot height at min; equal min and max divide by zero.
					double scaleY = (base.ActualHeight - (verticalMargin * 2)) / (min - max);
					if (ShowZero)
					{
						drawingContext.DrawLine(new Pen(new SolidColorBrush(Colors.White), 1.0), new Point(0.0, Math.Round((0.0 - max) * scaleY)), new Point(base.ActualWidth - (horizontalMargin * 2), Math.Round((0.0 - max) * scaleY)));
					}
					SimpleStreamChartPointsCollection dataPoints = item.DataPoints;
					double lineThickness = item.LineThickness;
					Color lineColor = item.LineColor;
					SolidColorBrush solidColorBrush = new SolidColorBrush(lineColor);
					solidColorBrush.Freeze();
					Pen pen = new Pen(solidColorBrush, 1.0);
					pen.DashStyle = dashStyle;
					pen.Freeze();
					// Optional horizontal bound lines are drawn across the full plot width with
					// the series' dashed pen.
					if (item.DataPoints.TopBoundLine.HasValue)
					{
						double topBound = item.DataPoints.TopBoundLine.Value;
						drawingContext.DrawLine(pen, new Point(0.0, Math.Round((topBound - max) * scaleY)), new Point(Math.Round(base.ActualWidth - (horizontalMargin * 2)), Math.Round((topBound - max) * scaleY)));
					}
					if (item.DataPoints.BottomBoundLine.HasValue)
					{
						double bottomBound = item.DataPoints.BottomBoundLine.Value;
						drawingContext.DrawLine(pen, new Point(0.0, Math.Round((bottomBound - max) * scaleY)), new Point(Math.Round(base.ActualWidth - (horizontalMargin * 2)), Math.Round((bottomBound - max) * scaleY)));
					}
					if (dataPoints != null && (dataPoints.Points?.Any() ?? false))
					{
						// The first sample always starts the figure at x = 0; y values are rounded
						// to whole pixels so equal heights compare exactly.
						Point lastKeptPoint = new Point(0.0 * scaleX, Math.Round((dataPoints.Points[0].Y - max) * scaleY));
						Point lastMergedPoint = lastKeptPoint;
						PathFigure pathFigure = new PathFigure
						{
							StartPoint = lastKeptPoint,
							IsClosed = false
						};
						PathSegmentCollection pathSegmentCollection = new PathSegmentCollection();
						bool hasMergedPoints = false;
						int pointCount = Math.Min(dataPoints.Points.Count, maxPointCount);
						for (int i = 1; i < pointCount; i++)
						{
							Point currentPoint = new Point(i * scaleX, Math.Round((dataPoints.Points[i].Y - max) * scaleY));
							// A sample is kept when its pixel height changed and it lies more than
							// one pixel right of the last kept point; the last sample is always
							// kept so the line reaches the end.
							if ((currentPoint.Y != lastKeptPoint.Y && currentPoint.X - lastKeptPoint.X > 1.0) || i == pointCount - 1)
							{
								// Before a kept point, the latest skipped point is added so a flat
								// or dense run still ends where it really ended. Example with
								// 0.5-pixel steps: samples at x 0.5 and 1.0 are skipped, and at x
								// 1.5 the segment to 1.0 is added before the one to 1.5.
								if (hasMergedPoints)
								{
									pathSegmentCollection.Add(new LineSegment(lastMergedPoint, isStroked: true));
								}
								pathSegmentCollection.Add(new LineSegment(currentPoint, isStroked: true));
								lastKeptPoint = currentPoint;
								hasMergedPoints = false;
							}
							else
							{
								// Skipped samples overwrite each other; only the most recent one
								// can be added later.
								lastMergedPoint = currentPoint;
								hasMergedPoints = true;
							}
						}
						pathFigure.Segments = pathSegmentCollection;
						PathFigureCollection figures = new PathFigureCollection { pathFigure };
						PathGeometry geometry = new PathGeometry
						{
							Figures = figures
						};
						// The main line uses a solid pen with the series' own thickness, unlike
						// the 1-pixel dashed pen for bound lines.
						drawingContext.DrawGeometry(null, new Pen(new SolidColorBrush(lineColor), lineThickness), geometry);
					}
				}
				drawingContext.Pop();
			}
			finally
			{
				// Closing in finally commits whatever was drawn into backingStore even if drawing
				// throws.
				drawingContext.Close();
			}
		}

		private static void ControllerChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			if (e.OldValue is AdvancedChartRenderController oldController)
			{
				oldController.RenderRequested -= (d as AdvancedChart).RenderRequested;
			}
			if (e.NewValue is AdvancedChartRenderController newController)
			{
				newController.RenderRequested += (d as AdvancedChart).RenderRequested;
				// The new controller is asked to render at once so the chart reflects it without
				// waiting for the next request.
				newController.RequestRender();
			}
		}

		/// <summary>
		/// Handler for each series' RequestRender event: with no controller, a frozen controller or
		/// AutoRender, the chart redraws itself; otherwise redraws wait for the controller.
		/// </summary>
		private void DataPoints_CollectionChanged(object sender, EventArgs e)
		{
			if (RenderController == null || RenderController.Freeze || AutoRender)
			{
				renderRequested = true;
				InvalidateVisual();
			}
		}

		/// <summary>
		/// Overwrites a limit only when its Auto flag is set and the series has points; otherwise
		/// the caller's value is left as it was.
		/// </summary>
		private void GetMinMax(ref double min, ref double max, AdvancedChartSeries item)
		{
			if (AutoMaximum && item.DataPoints?.Points?.Any() == true)
			{
				max = item.DataPoints.Points.Max((ChartPoint i) => i.Y);
			}
			if (AutoMinimum && item.DataPoints?.Points?.Any() == true)
			{
				min = item.DataPoints.Points.Min((ChartPoint i) => i.Y);
			}
		}

		private void Series_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			// Every current series is unhooked and rehooked, which keeps exactly one subscription
			// each, whether it was just added or already present.
			foreach (AdvancedChartSeries item in Series)
			{
				item.RequestRender -= DataPoints_CollectionChanged;
				item.RequestRender += DataPoints_CollectionChanged;
			}
			if (e.NewItems != null)
			{
				foreach (object newItem in e.NewItems)
				{
					// Series become logical children of the chart, so they sit in its logical
					// tree.
					AddLogicalChild(newItem);
				}
			}
			if (e.OldItems == null)
			{
				return;
			}
			foreach (object oldItem in e.OldItems)
			{
				RemoveLogicalChild(oldItem);
			}
		}

		private void SeriesChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			if (e.OldValue is ObservableCollection<AdvancedChartSeries> oldSeries)
			{
				// The old collection is detached before the new one is hooked, so edits to a
				// replaced collection no longer reach this chart.
				oldSeries.CollectionChanged -= Series_CollectionChanged;
				foreach (object item in oldSeries)
				{
					RemoveLogicalChild(item);
				}
			}
			if (e.NewValue is ObservableCollection<AdvancedChartSeries> newSeries)
			{
				// Existing members of the new collection are hooked here, since CollectionChanged
				// only reports later additions.
				foreach (AdvancedChartSeries series in newSeries)
				{
					series.RequestRender -= DataPoints_CollectionChanged;
					series.RequestRender += DataPoints_CollectionChanged;
				}
				foreach (object newItem in newSeries)
				{
					AddLogicalChild(newItem);
				}
				newSeries.CollectionChanged -= Series_CollectionChanged;
				newSeries.CollectionChanged += Series_CollectionChanged;
			}
		}

		private void UpdateCrossHair(MouseEventArgs e)
		{
			Point position = e.GetPosition(this);
			// Maps the mouse x back to a sample index. Example: x = 110, margin 10, scaleX 2 gives
			// (110 - 10) / 2 = 50.
			double crossHairIndex = Math.Round((position.X - lastXMargin) / lastScaleX, 0);
			foreach (AdvancedChartSeries item in Series)
			{
				// Every series, hidden ones included, gets the same index, which is why Render can
				// read the crosshair from the first series.
				item.CrossHairPosition = (int)crossHairIndex;
			}
			// ElementAtOrDefault yields null for an index outside the list, negative ones
			// included, so HoveredValue then keeps its old value.
			ChartPoint dataPoint = Series.FirstOrDefault()?.DataPoints?.Points?.ElementAtOrDefault((int)crossHairIndex);
			if (dataPoint != null)
			{
				HoveredValue = dataPoint.Y;
			}
			foreach (AdvancedChartSeries series in Series)
			{
				ChartPoint seriesPoint = series.DataPoints?.Points?.ElementAtOrDefault((int)crossHairIndex);
				if (seriesPoint != null)
				{
					series.HoveredValue = seriesPoint.Y;
				}
			}
			// The crosshair is redrawn immediately only when the controller is frozen or
			// AutoRender is set.
			if ((RenderController?.Freeze ?? false) || AutoRender)
			{
				Render();
			}
		}
	}
}
