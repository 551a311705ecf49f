/*
 * Dialog content for the dashboard editor workspace settings, showing an OK button and titled
 * through WelraLix.SLoc. Its WorkspaceSettings property takes the settings object from
 * Workspace.This when the dialog is built.
 */
using SimHub.Plugins.OutputPlugins.GraphicalDash.Dock;
using SimHub.Plugins.UI;
using System.Windows;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.UI
{
	#region Dashboard Editor Settings

	public partial class DashboardEditorSettings : SHDialogContentBase
	{
		public DashboardEditorSettings()
		{
			this.InitializeComponent();

			ShowOk = true;
			// Read from Workspace.This once, at construction; the property can still be set
			// afterwards.
			WorkspaceSettings = OutputPlugins.GraphicalDash.Dock.Workspace.This.WorkspaceSettings;
		}

		public override string Title
		{
			// Looked up through WelraLix.SLoc by passing a key and an English text.
			get { return WelraLix.SLoc.GetValue("DashboardEditorSettings_Title", "Dashboard editor settings"); }
		}

		#region WorkspaceSettings Dependency Property

		public static readonly DependencyProperty WorkspaceSettingsProperty =
			DependencyProperty.Register("WorkspaceSettings", typeof(WorkspaceSettings), typeof(DashboardEditorSettings),
			new PropertyMetadata(null));

		public WorkspaceSettings WorkspaceSettings
		{
			get { return (WorkspaceSettings)GetValue(WorkspaceSettingsProperty); }
			set { SetValue(WorkspaceSettingsProperty, value); }
		}

		#endregion
	}

	#endregion
}
