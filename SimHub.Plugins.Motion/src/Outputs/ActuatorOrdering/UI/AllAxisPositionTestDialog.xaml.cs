/*
 * Lets the user drive every actuator role in an ActuatorOrderingSettings to a manual position and
 * edit each role's assignment. The constructor that takes settings sets each role's ManualPosition
 * to 0 and its IdentificationMode to None. Per-row buttons recenter or edit a single role, and
 * Closed turns Identify off for every role. Edits are made on a JSON clone, which is copied back
 * only when the edit dialog returns OK.
 */
using TaltaZa;
using SimHub.Plugins.Styles;
using SimHub.Plugins.UI;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;

namespace SimHub.Plugins.Motion.Outputs.ActuatorOrdering.UI
{
    /// <summary>
    /// Logique d'interaction pour AllAxisPositionTestDialog.xaml
    /// </summary>
    public partial class AllAxisPositionTestDialog : SHDialogContentBase
    {
        public AllAxisPositionTestDialog()
        {
            this.InitializeComponent();
            ShowOk = true;
        }


        /// <summary>
        /// Backs ActuatorOrderingSettings so the XAML can bind to the settings and their roles.
        /// </summary>
        public static readonly DependencyProperty ActuatorOrderingSettingsProperty = DependencyProperty.Register(
      nameof(ActuatorOrderingSettings), typeof(ActuatorOrderingSettings), typeof(AllAxisPositionTestDialog), new PropertyMetadata(default(ActuatorOrderingSettings)));
        public override void Closed()
        {
            // Walks the same CurrentRoles collection that the constructor reset, so no role keeps
            // Identify set after the dialog closes.
            base.Closed();
            foreach (var axisAssignment in ActuatorOrderingSettings.CurrentRoles)
            {
                axisAssignment.Identify = false;
            }
        }
        public AllAxisPositionTestDialog(ActuatorOrderingSettings actuatorOrderingSettings)
        {
            this.InitializeComponent();
            this.ActuatorOrderingSettings = actuatorOrderingSettings;

            // Every role starts at manual position 0 with no identification mode, so the test
            // begins from a known state.
            foreach (var axisAssignment in ActuatorOrderingSettings.CurrentRoles)
            {
                axisAssignment.ManualPosition = 0;
                axisAssignment.IdentificationMode = IdentificationMode.None;
            }
            ShowOk = true;
            Title = "Manual position test";
        }

        public ActuatorOrderingSettings ActuatorOrderingSettings
        {
            get { return (ActuatorOrderingSettings)GetValue(ActuatorOrderingSettingsProperty); }
            set { SetValue(ActuatorOrderingSettingsProperty, value); }
        }

        private void ReturntoCenter_Click(object sender, RoutedEventArgs e)
        {
            // The clicked button's data context is the role assignment for its row, so only that
            // role is recentered.
            var data = (sender as FrameworkElement).GetDataContext<ActuatorRoleAssignment>();
            data.ManualPosition = 0;
        }

        private async void EditActuator_click(object sender, RoutedEventArgs e)
        {
            var assignment = (sender as FrameworkElement).GetDataContext<ActuatorRoleAssignment>();

            // The edit dialog works on a copy, so a cancelled edit leaves the live assignment
            // unchanged.
            var clone = assignment.JsonCloneSimple();
            var dialog = new QuickAssignmentChangeDialog()
            {
                Settings = ActuatorOrderingSettings,
                EditedActuator = clone,
                Title = "Edit axis #" + assignment.OutputNumber,
            };
            if (await dialog.ShowDialogWindowAsync(this, DialogOptions.None) == System.Windows.Forms.DialogResult.OK)
            {
                assignment.CopyFrom(clone);
            }
        }
    }
}
