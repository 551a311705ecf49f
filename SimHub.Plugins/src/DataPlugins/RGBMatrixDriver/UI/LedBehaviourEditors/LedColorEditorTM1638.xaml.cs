/*
 * Color editor for a TM1638 device, limited to a fixed palette of four colors. The For factory
 * binds Color and optionally Visible to a settings object, then calls CheckValue. CheckValue
 * replaces any color outside the palette with red, and the two-way binding writes that red back to
 * the source. CheckValue also runs whenever Label changes.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Linq.Expressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using TaltaZa.Extensions;

namespace SimHub.Plugins.DataPlugins.RGBMatrixDriver.UI.LedBehaviourEditors
{
    /// <summary>
    /// Logique d'interaction pour LedColorEditorTM1638.xaml
    /// </summary>
    public partial class LedColorEditorTM1638 : UserControl
    {
        public static readonly DependencyProperty LabelProperty = DependencyProperty.Register(nameof(Label), typeof(string), typeof(LedColorEditorTM1638), new PropertyMetadata("Color", propertyChangedCallback));
        public static readonly DependencyProperty VisibleProperty = DependencyProperty.Register(nameof(Visible), typeof(bool), typeof(LedColorEditorTM1638), new PropertyMetadata(true));
        public static readonly DependencyProperty ColorProperty = DependencyProperty.Register(nameof(Color), typeof(Color), typeof(LedColorEditorTM1638), new FrameworkPropertyMetadata()
        {
            BindsTwoWayByDefault = true,
            DefaultUpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged,
            DefaultValue = Color.Transparent
        });

        /// <summary>
        /// The palette that CheckValue tests against; a new sequence is yielded on each read.
        /// </summary>
        public IEnumerable<Color> AvailableColors
        {
            get
            {
                yield return Color.Transparent;
                yield return Color.Black;
                yield return Color.Red;
                yield return Color.Green;
            }
        }

        public static UserControl For<T>(
            string label,
            T source,
            Expression<Func<T, object>> valueSource,
            Expression<Func<T, object>>? visibleSource = null) where T : class
        {
            var ctrl = new LedColorEditorTM1638();
            ctrl.Label = label;
            var binding = new Binding(valueSource.GetMemberName());
            binding.Source = source;
            ctrl.SetBinding(ColorProperty, binding);

            if (visibleSource != null)
            {
                var binding2 = new Binding(visibleSource.GetMemberName());
                binding2.Source = source;
                ctrl.SetBinding(VisibleProperty, binding2);
            }

            // Label's callback ran before the bindings existed, so this call checks the bound
            // value; a source holding Blue, for example, becomes Red in both the control and the
            // source.
            ctrl.CheckValue();

            return ctrl;
        }
		
        public string Label
        {
            get => (string)GetValue(LabelProperty);
            set => SetValue(LabelProperty, value);
        }

        /// <summary>
        /// Registered on LabelProperty, so it fires when the label changes; d is cast to this
        /// control type.
        /// </summary>
        private static void propertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as LedColorEditorTM1638)!.CheckValue();
        }

        public void CheckValue()
        {
            var value = Color;

            // The match uses System.Drawing.Color equality, which also compares the color name, so
            // a red built from ARGB values does not count as Red.
            if (!AvailableColors.Contains(value))
            {
                // SetCurrentValue keeps the binding in place, so the replacement red still flows
                // back to the source.
                SetCurrentValue(ColorProperty, Color.Red);
            }
        }

        public Color Color
        {
            get => (Color)GetValue(ColorProperty);
            set => SetValue(ColorProperty, value);
        }

        public bool Visible
        {
            get => (bool)GetValue(VisibleProperty);
            set => SetValue(VisibleProperty, value);
        }

        public LedColorEditorTM1638()
        {
            InitializeComponent();
        }
    }
}
