/*
 * WPF user control that edits one double Value, shown with a Label and given Minimum and Maximum
 * limits. The static For factory binds Value two-way to a member of a source object, so edits are
 * written back at once. It then assigns the limits as fixed values.
 */
using System;
using System.Linq.Expressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace SimHub.Plugins.DataPlugins.RGBDriver.UI.LedBehaviourEditors
{
		/// <summary>
		/// Logique d'interaction pour LedValue.xaml
		/// </summary>
		public partial class LedValue : UserControl
		{
				public static readonly DependencyProperty LabelProperty =
						DependencyProperty.Register("Label", typeof(string), typeof(LedValue), new PropertyMetadata("Unset"));

				public string Label
				{
						get { return (string)GetValue(LabelProperty); }
						set { SetValue(LabelProperty, value); }
				}

				public static readonly DependencyProperty ValueProperty =
								DependencyProperty.Register("Value", typeof(double), typeof(LedValue), new FrameworkPropertyMetadata()
								{
										BindsTwoWayByDefault = true,
										DefaultUpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged,
										DefaultValue = 0.0d
								});
				/// <summary>
				/// Defaults to double.MinValue, and Maximum to double.MaxValue, so a control
				/// created without For has no practical range limit.
				/// </summary>
				public static readonly DependencyProperty MinimumProperty =
								DependencyProperty.Register("Minimum", typeof(double), typeof(LedValue), new PropertyMetadata(double.MinValue));
				public static readonly DependencyProperty MaximumProperty =
								DependencyProperty.Register("Maximum", typeof(double), typeof(LedValue), new PropertyMetadata(double.MaxValue));

				public double Value
				{
						get { return (double)GetValue(ValueProperty); }
						set { SetValue(ValueProperty, value); }
				}

				public double Minimum
				{
						get { return (double)GetValue(MinimumProperty); }
						set { SetValue(MinimumProperty, value); }
				}

				public double Maximum
				{
						get { return (double)GetValue(MaximumProperty); }
						set { SetValue(MaximumProperty, value); }
				}

				/// <summary>
				/// Value is bound to the member named by the lambda on source, with Source set so
				/// the DataContext is not used. Minimum and Maximum are copied in as constants, not
				/// bound.
				/// </summary>
				public static LedValue For<T>(string label, double minimum, double maximum, T source, Expression<Func<T, object>> action) where T : class
				{
						var ledValue = new LedValue { Label = label };
						ledValue.SetBinding(ValueProperty, new Binding(TaltaZa.Extensions.ExpressionHelper.GetMemberName(action)) { Source = source });
						ledValue.Minimum = minimum;
						ledValue.Maximum = maximum;
						return ledValue;
				}

				public LedValue()
				{
						InitializeComponent();
				}
		}
}
