/*
 * Runs a manual position test for one actuator role assignment. The constructor that takes an
 * assignment sets its ManualPosition to 0 before the dialog is shown, and Closed clears its
 * Identify flag. This dialog offers Cancel rather than OK.
 */
using SimHub.Plugins.Styles;
using SimHub.Plugins.UI;
using System.Windows;
using System.Windows.Controls;

namespace SimHub.Plugins.Motion.Outputs.ActuatorOrdering.UI
{
    /// <summary>
    /// Logique d'interaction pour AxisPositionTestDialog.xaml
    /// </summary>
    public partial class AxisPositionTestDialog : SHDialogContentBase
    {

        public AxisPositionTestDialog()
        {
            InitializeComponent();
            ShowCancel = true;
        }


        /// <summary>
        /// Dependency property that lets the XAML bind to the assignment under test.
        /// </summary>
        public static readonly DependencyProperty ActuatorRoleAssignementProperty = DependencyProperty.Register(
      nameof(ActuatorRoleAssignement), typeof(ActuatorRoleAssignment), typeof(AxisPositionTestDialog), new PropertyMetadata(default(ActuatorRoleAssignment)));
        public override void Closed()
        {
            base.Closed();
            // Turns Identify off on the assignment passed in, so it does not stay in
            // identification after the dialog closes.
            ActuatorRoleAssignement.Identify = false;
        }
        public AxisPositionTestDialog(ActuatorRoleAssignment actuatorRoleAssignment)
        {
            InitializeComponent();
            ActuatorRoleAssignement = actuatorRoleAssignment;
            ActuatorRoleAssignement.ManualPosition = 0;
            ShowCancel = true;
            Title = "Manual position test";
        }

        public ActuatorRoleAssignment ActuatorRoleAssignement
        {
            get { return (ActuatorRoleAssignment)GetValue(ActuatorRoleAssignementProperty); }
            set { SetValue(ActuatorRoleAssignementProperty, value); }
        }
    }
}
