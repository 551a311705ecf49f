/*
 * A WPF user control whose code-behind loads its XAML and exposes an AxisLimitingSettingsV2
 * instance as a dependency property, so it can be set from outside.
 */
using System.Windows.Controls;

namespace SimHub.Plugins.Motion.Geometry.AxisLimitingV2.UI
{
    public partial class AxisLimitingEditorV2 : UserControl
    {
        public AxisLimitingEditorV2()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Being a dependency property, it supports data binding and change tracking. No default
        /// value or change callback is registered.
        /// </summary>
        public static readonly System.Windows.DependencyProperty AxisLimitingSettingsProperty =
            System.Windows.DependencyProperty.Register(
                nameof(AxisLimitingSettings), typeof(AxisLimitingSettingsV2), typeof(AxisLimitingEditorV2), new System.Windows.PropertyMetadata());

        public AxisLimitingSettingsV2 AxisLimitingSettings
        {
            get => (AxisLimitingSettingsV2)GetValue(AxisLimitingSettingsProperty);
            set => SetValue(AxisLimitingSettingsProperty, value);
        }
    }
}
