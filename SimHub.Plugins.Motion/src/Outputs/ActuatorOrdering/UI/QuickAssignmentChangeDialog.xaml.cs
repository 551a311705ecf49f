/*
 * Supplies the body of a WPF dialog for editing one actuator's role assignment, with both OK and
 * Cancel shown. The ordering settings and the edited assignment are dependency properties, so
 * bindings can target them.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using SimHub.Plugins.UI;

namespace SimHub.Plugins.Motion.Outputs.ActuatorOrdering.UI
{
	/// <summary>
	/// Interaction logic for QuickAssignmentChangeDialog.xaml
	/// </summary>
	public partial class QuickAssignmentChangeDialog : SHDialogContentBase
	{
		public QuickAssignmentChangeDialog()
		{
			InitializeComponent();

			ShowOk=true;
			ShowCancel=true;
		}

		/// <summary>
		/// Defaults to null and must be assigned before any dropdown opens.
		/// </summary>
		public static readonly DependencyProperty SettingsProperty = DependencyProperty.Register("Settings", typeof(ActuatorOrderingSettings), typeof(QuickAssignmentChangeDialog), new PropertyMetadata(null));
		public ActuatorOrderingSettings Settings
		{
			get
			{
				return (ActuatorOrderingSettings)GetValue(SettingsProperty);
			}
			set
			{
				SetValue(SettingsProperty, value);
			}
		}

		public static readonly DependencyProperty EditedActuatorProperty = DependencyProperty.Register("EditedActuator", typeof(ActuatorRoleAssignment), typeof(QuickAssignmentChangeDialog), new PropertyMetadata(null));
		public ActuatorRoleAssignment EditedActuator
		{
			get
			{
				return (ActuatorRoleAssignment)GetValue(EditedActuatorProperty);
			}
			set
			{
				SetValue(EditedActuatorProperty, value);
			}
		}

		/// <summary>
		/// Asks the settings to recompute the available roles each time the list opens, so choices
		/// are current; a null Settings throws here.
		/// </summary>
		private void ComboBox_DropDownOpened(object sender, EventArgs e)
		{
			Settings.UpdateAvailableRoles();
		}
	}
}
