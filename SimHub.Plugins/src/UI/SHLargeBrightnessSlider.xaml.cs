/*
 * Wraps its XAML slider as a UserControl with four dependency properties: Brightness, Minimum,
 * Maximum and TickFrequency. Brightness binds two-way by default, so a binding on it writes the
 * user's changes back to the source without setting Mode. By default the range is 0 to 100 with
 * ticks every 10.
 */
using System.Windows;
using System.Windows.Controls;
using SimHub.Plugins;

namespace SimHub.Plugins.UI
{
	/// <summary>
	/// Logique d'interaction pour SHLargeBrightnessSlider.xaml
	/// </summary>
	public partial class SHLargeBrightnessSlider : UserControl
	{
		/// <summary>
		/// Defaults to 0 and binds two-way unless a binding sets another mode.
		/// </summary>
		public static readonly DependencyProperty BrightnessProperty = DependencyProperty.Register("Brightness", typeof(double), typeof(SHLargeBrightnessSlider), new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));
		/// <summary>
		/// With these defaults and TickFrequency's 10, ticks fall at 0, 10, 20 and so on up to 100,
		/// eleven in all.
		/// </summary>
		public static readonly DependencyProperty MaximumProperty = DependencyProperty.Register("Maximum", typeof(double), typeof(SHLargeBrightnessSlider), new PropertyMetadata(100.0));
		public static readonly DependencyProperty MinimumProperty = DependencyProperty.Register("Minimum", typeof(double), typeof(SHLargeBrightnessSlider), new PropertyMetadata(0.0));
		public static readonly DependencyProperty TickFrequencyProperty = DependencyProperty.Register("TickFrequency", typeof(double), typeof(SHLargeBrightnessSlider), new PropertyMetadata(10.0));

		public SHLargeBrightnessSlider()
		{
			// Loads the XAML content, which reads these properties.
			this.InitializeComponent();
		}


		public double Brightness
		{
			get
			{
				// The cast is sound because the property is registered as double with a double
				// default.
				return (double)GetValue(BrightnessProperty);
			}
			set
			{
				SetValue(BrightnessProperty, value);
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
		public double TickFrequency
		{
			get
			{
				return (double)GetValue(TickFrequencyProperty);
			}
			// The setter is private, so other code can change this value only through SetValue on
			// the public TickFrequencyProperty.
			private set
			{
				SetValue(TickFrequencyProperty, value);
			}
		}



	}
}
