/*
 * Holds a two- or three-stop colour gradient description and turns it into a WPF
 * LinearGradientBrush. The mode selects the direction. Positions are percentages that are scaled
 * to the 0–1 offsets WPF expects. ToBrush builds the brush on the application's UI thread, because
 * WPF brushes belong to the thread that created them.
 */
using System.Windows;
using System.Windows.Media;

namespace SimHub.Plugins.OutputPlugins.Dash.TemplatingCommon
{
	public class GradientResult
	{
		public GradientResult(int mode, Color startColor, double startColorPosition, Color middleColor, double middleColorPosition, Color endColor, double endColorPosition)
		{
			Mode = mode;

			StartColor = startColor;
			StartColorPosition = startColorPosition;

			MiddleColor = middleColor;
			MiddleColorPosition = middleColorPosition;

			EndColor = endColor;
			EndColorPosition = endColorPosition;
		}
		/// <summary>
		/// The two-colour form leaves MiddleColor null, so the brush gets only start and end stops.
		/// </summary>
		public GradientResult(int mode, Color startColor, double startColorPosition, Color endColor, double endColorPosition)
		{
			Mode = mode;

			StartColor = startColor;
			StartColorPosition = startColorPosition;

			EndColor = endColor;
			EndColorPosition = endColorPosition;
		}

		public int Mode { get; }
		public Color StartColor { get; set; }
		public double StartColorPosition { get; set; }
		public Color? MiddleColor { get; set; }
		public double MiddleColorPosition { get; set; }
		public Color EndColor { get; set; }
		public double EndColorPosition { get; set; }
		public double AngleDegrees { get; }

		public Brush ToBrush()
		{
			Brush lResult = null;

			// When called off the UI thread, the build is marshalled to the dispatcher and the
			// caller blocks until it finishes. With no current Application, the comparison is not
			// false, so the brush is built on the calling thread.
			if (System.Windows.Application.Current?.Dispatcher?.CheckAccess() == false)
				System.Windows.Application.Current.Dispatcher.InvokeAsync(() =>
				{
					lResult = ToBrushInternal();
				}).Wait();
			else
				lResult = ToBrushInternal();


			return lResult;
		}

		private Brush ToBrushInternal()
		{ 
			var gradientBrush = new LinearGradientBrush();

			// Mode 1 is left-to-right, mode 2 runs along the top-left to bottom-right diagonal,
			// and mode 0 or any other value is top-to-bottom.
			switch (Mode)
			{
				case 1:
					gradientBrush.StartPoint = new Point(0, 0);
					gradientBrush.EndPoint = new Point(1, 0);
					break;
				case 2:
					gradientBrush.StartPoint = new Point(0, 0);
					gradientBrush.EndPoint = new Point(1, 1);
					break;
				default:
				case 0:
					gradientBrush.StartPoint = new Point(0, 0);
					gradientBrush.EndPoint = new Point(0, 1);
					break;
			}

			// Positions are percentages: a StartColorPosition of 50 gives a stop offset of 0.5.
			gradientBrush.GradientStops.Add(new GradientStop(StartColor, StartColorPosition / 100));

			if(MiddleColor != null)
				gradientBrush.GradientStops.Add(new GradientStop(MiddleColor.Value, MiddleColorPosition / 100));

			gradientBrush.GradientStops.Add(new GradientStop(EndColor, EndColorPosition / 100));
			 
			return gradientBrush;
		} 
	}
}
