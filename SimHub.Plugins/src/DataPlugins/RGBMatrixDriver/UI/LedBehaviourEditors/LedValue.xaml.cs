/*
 * Numeric editor control with a label, a two-way value and a minimum and maximum that its XAML can
 * bind to. The For factory binds the value to one member of a source object and fixes the range
 * from the caller's arguments, so edits write straight back to that member.
 */
using System;
using System.Linq.Expressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using TaltaZa.Extensions;

namespace SimHub.Plugins.DataPlugins.RGBMatrixDriver.UI.LedBehaviourEditors {
	/// <summary>
	/// Interaction logic for LedValue.xaml
	/// </summary>
	public partial class LedValue : UserControl {
		public static readonly DependencyProperty LabelProperty = DependencyProperty.Register(nameof(Label), typeof(string), typeof(LedValue), new PropertyMetadata("Unset"));
		/// <summary>
		/// Two-way by default with a PropertyChanged trigger, so the plain Binding made in For
		/// sends each change to the source immediately.
		/// </summary>
		public static readonly DependencyProperty ValueProperty = DependencyProperty.Register(nameof(Value), typeof(double), typeof(LedValue), new FrameworkPropertyMetadata {
					BindsTwoWayByDefault = true,
					DefaultUpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged,
					DefaultValue = 0.0,
				});
		/// <summary>
		/// The minimum and maximum default to the full double range, so a LedValue built without
		/// For has no practical bounds.
		/// </summary>
		public static readonly DependencyProperty MinimumProperty = DependencyProperty.Register(nameof(Minimum), typeof(double), typeof(LedValue), new PropertyMetadata(double.MinValue));
		public static readonly DependencyProperty MaximumProperty = DependencyProperty.Register(nameof(Maximum), typeof(double), typeof(LedValue), new PropertyMetadata(double.MaxValue));

		public LedValue() {
			InitializeComponent();
		}

		/// <summary>
		/// Unlike LedBoolEditor.For there is no visibility binding. Minimum and maximum are plain
		/// values, not bindings, so they stay fixed after creation unless set again.
		/// </summary>
		public static LedValue For<T>(string label, double minimum, double maximum, T source, Expression<Func<T, object>> action) where T : class {
			var editor = new LedValue { Label = label };
			editor.SetBinding(ValueProperty, new Binding(ExpressionHelper.GetMemberName(action)) { Source = source });
			editor.Minimum = minimum;
			editor.Maximum = maximum;
			return editor;
		}

		public string Label {
			get => (string)GetValue(LabelProperty);
			set => SetValue(LabelProperty, value);
		}

		public double Value {
			get => (double)GetValue(ValueProperty);
			set => SetValue(ValueProperty, value);
		}

		public double Minimum {
			get => (double)GetValue(MinimumProperty);
			set => SetValue(MinimumProperty, value);
		}

		public double Maximum {
			get => (double)GetValue(MaximumProperty);
			set => SetValue(MaximumProperty, value);
		}
	}
}
