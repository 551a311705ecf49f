/*
 * Dialog content that carries the calibration being edited in a WPF dependency property, so XAML
 * bindings can read it and callers can assign it; the constructor loads the markup before enabling
 * the cancel button.
 */
namespace SimHub.Plugins.Motion.Geometry.AxisCalibration
{
    using System.Windows;
    using SimHub.Plugins.UI;
    using System.Windows.Controls;
    using System.Windows.Media;

    /// <summary>
    /// Interaction logic for AxisCalibrationDialog.xaml
    /// </summary>
    public partial class AxisCalibrationDialog : SHDialogContentBase
    {
        /// <summary>
        /// Registered under the CLR property's name with a null default, so the dialog has no
        /// calibration until one is assigned.
        /// </summary>
        public static readonly DependencyProperty AxisCalibrationProperty =
            DependencyProperty.Register(
                nameof(AxisCalibration),
                typeof(AxisCalibration),
                typeof(AxisCalibrationDialog),
                new PropertyMetadata(null));

        public AxisCalibrationDialog()
        {
            this.InitializeComponent();
            this.ShowCancel = true;
        }

        public AxisCalibration AxisCalibration
        {
            // Goes straight through GetValue and SetValue, since WPF bindings set the dependency
            // property directly and would bypass extra logic placed here.
            get => (AxisCalibration)this.GetValue(AxisCalibrationProperty);
            set => this.SetValue(AxisCalibrationProperty, value);
        }
    }
}
