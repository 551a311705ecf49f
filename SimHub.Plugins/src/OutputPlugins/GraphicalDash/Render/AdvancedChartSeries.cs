/*
 * Describes one chart line: its points, color, thickness, crosshair index and hovered value, all
 * held as dependency properties. Setting DataPoints hooks that collection's change and shift
 * events. A change is relayed as RequestRender, which AdvancedChart subscribes to for redraws, and
 * a shift moves CrossHairPosition back. AdvancedChart writes CrossHairPosition and HoveredValue
 * from mouse input and reads the other properties while drawing.
 */
using System;
using System.Windows;
using System.Windows.Media;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.Render
{
	/// <summary>
	/// One plotted line; it forwards changes in its points to the chart through RequestRender.
	/// </summary>
	public class AdvancedChartSeries : FrameworkElement
	{
		/// <summary>
		/// A sample index, not pixels; AdvancedChart multiplies it by its x scale and sets it far
		/// negative to hide the crosshair.
		/// </summary>
		public static readonly DependencyProperty CrossHairPositionProperty = DependencyProperty.Register("CrossHairPosition", typeof(int), typeof(AdvancedChartSeries), new PropertyMetadata(0));

		public static readonly DependencyProperty DataPointsProperty = DependencyProperty.Register("DataPoints", typeof(SimpleStreamChartPointsCollection), typeof(AdvancedChartSeries), new PropertyMetadata(null, DataChanged));

		/// <summary>
		/// Stays null until the crosshair lands on an existing sample of this series, then keeps
		/// the last value found.
		/// </summary>
		public static readonly DependencyProperty HoveredValueProperty = DependencyProperty.Register("HoveredValue", typeof(double?), typeof(AdvancedChartSeries), new PropertyMetadata(null));

		public static readonly DependencyProperty LineColorProperty = DependencyProperty.Register("LineColor", typeof(Color), typeof(AdvancedChartSeries), new FrameworkPropertyMetadata(Colors.Red, FrameworkPropertyMetadataOptions.AffectsRender));

		/// <summary>
		/// Pixels; the chart also widens its clip by the thickest visible series so strokes at the
		/// limits are not cut.
		/// </summary>
		public static readonly DependencyProperty LineThicknessProperty = DependencyProperty.Register("LineThickness", typeof(double), typeof(AdvancedChartSeries), new FrameworkPropertyMetadata(2.0, FrameworkPropertyMetadataOptions.AffectsRender));

		public int CrossHairPosition
		{
			get
			{
				return (int)GetValue(CrossHairPositionProperty);
			}
			set
			{
				SetValue(CrossHairPositionProperty, value);
			}
		}

		public SimpleStreamChartPointsCollection DataPoints
		{
			get
			{
				return (SimpleStreamChartPointsCollection)GetValue(DataPointsProperty);
			}
			set
			{
				SetValue(DataPointsProperty, value);
			}
		}

		public double? HoveredValue
		{
			get
			{
				return (double?)GetValue(HoveredValueProperty);
			}
			// Only the chart's crosshair code, in this assembly, writes this value.
			internal set
			{
				SetValue(HoveredValueProperty, value);
			}
		}

		public Color LineColor
		{
			get
			{
				return (Color)GetValue(LineColorProperty);
			}
			set
			{
				SetValue(LineColorProperty, value);
			}
		}

		public double LineThickness
		{
			get
			{
				return (double)GetValue(LineThicknessProperty);
			}
			set
			{
				SetValue(LineThicknessProperty, value);
			}
		}

		public event EventHandler RequestRender;

		/// <summary>
		/// Moves both handlers from the old points collection to the new one, so a replaced
		/// collection no longer raises redraws or shifts the crosshair.
		/// </summary>
		private static void DataChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			if (e.OldValue is SimpleStreamChartPointsCollection oldPoints)
			{
				oldPoints.CollectionChanged -= (d as AdvancedChartSeries).CollectionChanged;
				oldPoints.DataShifted -= (d as AdvancedChartSeries).DataPoints_DataShifted;
			}
			if (e.NewValue is SimpleStreamChartPointsCollection newPoints)
			{
				newPoints.CollectionChanged += (d as AdvancedChartSeries).CollectionChanged;
				newPoints.DataShifted += (d as AdvancedChartSeries).DataPoints_DataShifted;
			}
		}

		private void CollectionChanged(object sender, EventArgs e)
		{
			// Copying the handler to a local before the null check keeps a concurrent unsubscribe
			// from making the call hit null.
			EventHandler requestRender = this.RequestRender;
			if (requestRender != null)
			{
				requestRender(this, new EventArgs());
			}
		}

		/// <summary>
		/// Points shifted by one index, so the crosshair moves back by one to stay on the same
		/// sample.
		/// </summary>
		private void DataPoints_DataShifted(object sender, EventArgs e)
		{
			// Repeated shifts can take it below zero, which places the crosshair left of the
			// clipped plot.
			CrossHairPosition--;
		}
	}
}
