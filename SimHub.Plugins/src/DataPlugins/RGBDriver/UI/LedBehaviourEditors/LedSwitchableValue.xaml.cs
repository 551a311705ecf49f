/*
 * WPF user control for a numeric setting that can be switched on or off, pairing a double Value
 * with a bool IsChecked. Both bind two-way by default. The static For factory binds them to two
 * members of one source object, so edits flow back immediately. Minimum and Maximum are plain
 * values set once by For.
 */
using System;
using System.Linq.Expressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace SimHub.Plugins.DataPlugins.RGBDriver.UI.LedBehaviourEditors
{
		/// <summary>
		/// Logique d'interaction pour LedSwitchableValue.xaml
		/// </summary>
		public partial class LedSwitchableValue : UserControl
		{
				public static readonly DependencyProperty LabelProperty =
								DependencyProperty.Register("Label", typeof(string), typeof(LedSwitchableValue), new PropertyMetadata("Unset"));

				public string Label
				{
						get { return (string)GetValue(LabelProperty); }
						set { SetValue(LabelProperty, value); }
				}

				/// <summary>
				/// Two-way with PropertyChanged updates, so each edit of Value is written to the
				/// bound source member as it happens.
				/// </summary>
				public static readonly DependencyProperty ValueProperty =
					DependencyProperty.Register("Value", typeof(double), typeof(LedSwitchableValue), new FrameworkPropertyMetadata()
					{
							BindsTwoWayByDefault = true,
							DefaultUpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged,
							DefaultValue = 0.0d
					});
				/// <summary>
				/// Same two-way, immediate-update metadata as Value, so the on/off state and the
				/// number reach the source independently.
				/// </summary>
				public static readonly DependencyProperty IsCheckedProperty =
					DependencyProperty.Register("IsChecked", typeof(bool), typeof(LedSwitchableValue), new FrameworkPropertyMetadata()
					{
							BindsTwoWayByDefault = true,
							DefaultUpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged,
							DefaultValue = false
					});

				public double Value
				{
						get { return (double)GetValue(ValueProperty); }
						set { SetValue(ValueProperty, value); }
				}

				public bool IsChecked
				{
						get { return (bool)GetValue(IsCheckedProperty); }
						set { SetValue(IsCheckedProperty, value); }
				}

				/// <summary>
				/// Both limits default to 0.0, unlike LedValue's unbounded defaults, so a control
				/// built without For, or not given limits, has a zero-width range.
				/// </summary>
				public static readonly DependencyProperty MinimumProperty =
								DependencyProperty.Register("Minimum", typeof(double), typeof(LedSwitchableValue), new PropertyMetadata(0.0d));
				public static readonly DependencyProperty MaximumProperty =
								DependencyProperty.Register("Maximum", typeof(double), typeof(LedSwitchableValue), new PropertyMetadata(0.0d));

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
				/// Value and IsChecked are bound to two separate members of the same source object,
				/// each path taken from its lambda.
				/// </summary>
				public static LedSwitchableValue For<T>(string label, double minimum, double maximum, T source, Expression<Func<T, object>> actionValue, Expression<Func<T, object>> checkedValue) where T : class
				{
						var ledValue = new LedSwitchableValue { Label = label };
						ledValue.SetBinding(ValueProperty, new Binding(TaltaZa.Extensions.ExpressionHelper.GetMemberName(actionValue)) { Source = source });
						ledValue.SetBinding(IsCheckedProperty, new Binding(TaltaZa.Extensions.ExpressionHelper.GetMemberName(checkedValue)) { Source = source });
						// The limits are plain assignments made after the bindings, so later
						// changes on the source object do not update them.
						ledValue.Minimum = minimum;
						ledValue.Maximum = maximum;
						return ledValue;
				}

				public LedSwitchableValue()
				{
						InitializeComponent();
				}
		}
}
