/*
 * Code-behind for a WPF editor that loads its XAML and exposes the AxisLimitingSettings object
 * being edited.
 */
using System.Windows;
using System.Windows.Controls;

namespace SimHub.Plugins.Motion.Geometry.AxisLimiting.UI
{
    /// <summary>
    /// Interaction logic for AxisLimitingEditor.xaml
    /// </summary>
    public partial class AxisLimitingEditor : UserControl
    {
        public AxisLimitingEditor()
        {
            InitializeComponent();
        }

        /// <summary>
        /// A dependency property, so the settings object can be bound from XAML; it defaults to
        /// null and has no change callback.
        /// </summary>
        public static readonly DependencyProperty AxisLimitingSettingsProperty =
            DependencyProperty.Register(nameof(AxisLimitingSettings), typeof(AxisLimitingSettings), typeof(AxisLimitingEditor),
                new PropertyMetadata(null));

        public AxisLimitingSettings AxisLimitingSettings
        {
            get { return (AxisLimitingSettings)GetValue(AxisLimitingSettingsProperty); }
            set { SetValue(AxisLimitingSettingsProperty, value); }
        }
    }
}
