/*
 * Hosts the actuator assignment view as a WPF user control whose only code-side state is an
 * ActuatorOrderingSettings value, kept in a dependency property so the XAML markup and parent
 * views can bind to it.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using SimHub.Plugins.Motion.Outputs.ActuatorOrdering;
using DataGrid = System.Windows.Controls.DataGrid;
using MessageBox = SimHub.Plugins.Styles.SHMessageBox;
using UserControl = System.Windows.Controls.UserControl;

namespace SimHub.Plugins.Motion.Outputs.UI
{
    /// <summary>
    /// Interaction logic for ActuatorsAssignation.xaml
    /// </summary>
    public partial class ActuatorsAssignation : UserControl
    {
        /// <summary>
        /// Registered without default metadata, so the value stays null until a binding or caller
        /// sets it.
        /// </summary>
        public static readonly DependencyProperty ActuatorOrderingSettingsProperty =
            DependencyProperty.Register(nameof(ActuatorOrderingSettings), typeof(ActuatorOrderingSettings), typeof(ActuatorsAssignation));

        public ActuatorsAssignation()
        {
            InitializeComponent();
        }

        public ActuatorOrderingSettings ActuatorOrderingSettings
        {
            get => (ActuatorOrderingSettings)GetValue(ActuatorOrderingSettingsProperty);
            set => SetValue(ActuatorOrderingSettingsProperty, value);
        }
    }
}
