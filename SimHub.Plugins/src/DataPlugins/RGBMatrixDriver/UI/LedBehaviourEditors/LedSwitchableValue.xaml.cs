/*
 * Editor for an optional numeric setting: a checkbox state and a double value with a minimum and
 * maximum, exposed to the XAML through dependency properties. The For factory creates the control,
 * binds Value and IsChecked to two members of a settings object, and then sets the range. Value
 * and IsChecked write back to their source on every change, while Label, Minimum and Maximum are
 * plain values set on the control.
 */
using System;
using System.Linq.Expressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Threading;
using TaltaZa.Extensions;

namespace SimHub.Plugins.DataPlugins.RGBMatrixDriver.UI.LedBehaviourEditors
{
    /// <summary>
    /// Logique d'interaction pour LedSwitchableValue.xaml
    /// </summary>
    public partial class LedSwitchableValue : UserControl
    {
        /// <summary>
        /// Shown when no label is given.
        /// </summary>
        public static readonly DependencyProperty LabelProperty = DependencyProperty.Register(nameof(Label), typeof(string), typeof(LedSwitchableValue), new PropertyMetadata("Unset"));
        /// <summary>
        /// Two-way with a PropertyChanged trigger, so each edit reaches the source immediately.
        /// </summary>
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register(nameof(Value), typeof(double), typeof(LedSwitchableValue), new FrameworkPropertyMetadata()
        {
            BindsTwoWayByDefault = true,
            DefaultUpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged,
            DefaultValue = 0d
        });
        public static readonly DependencyProperty IsCheckedProperty = DependencyProperty.Register(nameof(IsChecked), typeof(bool), typeof(LedSwitchableValue), new FrameworkPropertyMetadata()
        {
            BindsTwoWayByDefault = true,
            DefaultUpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged,
            DefaultValue = false
        });
        /// <summary>
        /// Minimum and Maximum both default to 0, so the range is 0 to 0 until they are set.
        /// </summary>
        public static readonly DependencyProperty MinimumProperty = DependencyProperty.Register(nameof(Minimum), typeof(double), typeof(LedSwitchableValue), new PropertyMetadata(0d));
        public static readonly DependencyProperty MaximumProperty = DependencyProperty.Register(nameof(Maximum), typeof(double), typeof(LedSwitchableValue), new PropertyMetadata(0d));

        /// <summary>
        /// actionValue names the member bound to Value, and checkedValue names the member bound to
        /// IsChecked; label, minimum and maximum are copied onto the control.
        /// </summary>
        public static LedSwitchableValue For<T>(
            string label,
            double minimum, 
            double maximum,
            T source,
            Expression<Func<T, object>> actionValue, 
            Expression<Func<T, object>> checkedValue
        ) where T : class
        {
            var ctrl = new LedSwitchableValue();
            ctrl.Label = label;

            // Each binding path is the member name read from its expression and resolved against
            // source; the two-way default comes from the property metadata.
            var valueBinding = new Binding(actionValue.GetMemberName());
            valueBinding.Source = source;
            ctrl.SetBinding(ValueProperty, valueBinding);

            var checkedBinding = new Binding(checkedValue.GetMemberName());
            checkedBinding.Source = source;
            ctrl.SetBinding(IsCheckedProperty, checkedBinding);

            // The range is assigned after both bindings exist, so the bound value is already in
            // place when Minimum and Maximum change.
            ctrl.Minimum = minimum;
            ctrl.Maximum = maximum;

            return ctrl;
        }
		
        public string Label
        {
            get => (string)GetValue(LabelProperty);
            set => SetValue(LabelProperty, value);
        }

        public double Value
        {
            get => (double)GetValue(ValueProperty);
            set => SetValue(ValueProperty, value);
        }

        public bool IsChecked
        {
            get => (bool)GetValue(IsCheckedProperty);
            set => SetValue(IsCheckedProperty, value);
        }

        public double Minimum
        {
            get => (double)GetValue(MinimumProperty);
            set => SetValue(MinimumProperty, value);
        }

        public double Maximum
        {
            get => (double)GetValue(MaximumProperty);
            set => SetValue(MaximumProperty, value);
        }

        public LedSwitchableValue()
        {
            InitializeComponent();
        }
    }
}
