/*
 * Editor for a System.Drawing color, shown as a WPF user control with a label and a visibility
 * flag. The static For factory builds the control and binds its Color, and optionally its Visible
 * flag, to members of a settings object. When the TM1638 device is targeted, it hands the whole
 * job to the TM1638 editor instead.
 */
using System;
using System.Drawing;
using System.Linq.Expressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using TaltaZa.Extensions;

namespace SimHub.Plugins.DataPlugins.RGBMatrixDriver.UI.LedBehaviourEditors
{
    public partial class LedColorEditorRGB : UserControl
    {
        public static readonly DependencyProperty LabelProperty = DependencyProperty.Register(nameof(Label), typeof(string), typeof(LedColorEditorRGB), new PropertyMetadata("Color"));
        public static readonly DependencyProperty VisibleProperty = DependencyProperty.Register(nameof(Visible), typeof(bool), typeof(LedColorEditorRGB), new PropertyMetadata(true));
        /// <summary>
        /// Two-way by default with a PropertyChanged trigger, so every change in the control is
        /// written back to the bound source at once, not on focus loss.
        /// </summary>
        public static readonly DependencyProperty ColorProperty = DependencyProperty.Register(nameof(Color), typeof(Color), typeof(LedColorEditorRGB), new FrameworkPropertyMetadata()
        {
            BindsTwoWayByDefault = true,
            DefaultUpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged,
            DefaultValue = Color.Transparent
        });

        public static UserControl For<T>(string label, T source, bool isTM1638, Expression<Func<T, object>> valueSource, Expression<Func<T, object>>? visibleSource = null) where T : class
        {
            // TM1638 targets go to the restricted editor, which also replaces unsupported colors
            // with red.
            if (isTM1638)
                return LedColorEditorTM1638.For<T>(label, source, valueSource, visibleSource);

            var ctrl = new LedColorEditorRGB();
            ctrl.Label = label;
            // The binding path is the member name read from the expression through GetMemberName,
            // resolved against source.
            var binding = new Binding(valueSource.GetMemberName());
            binding.Source = source;
            ctrl.SetBinding(ColorProperty, binding);

            // Without a visibility member, Visible keeps its default of true.
            if (visibleSource != null)
            {
                var binding2 = new Binding(visibleSource.GetMemberName());
                binding2.Source = source;
                ctrl.SetBinding(VisibleProperty, binding2);
            }

            return ctrl;
        }
		
        public string Label
        {
            get => (string)GetValue(LabelProperty);
            set => SetValue(LabelProperty, value);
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

        public LedColorEditorRGB()
        {
            InitializeComponent();
        }
    }
}
