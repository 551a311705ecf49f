/*
 * Dialog content for editing the dashboard editor settings. It shows an OK button and exposes the
 * shared Workspace.This.WorkspaceSettings object for its XAML to bind to.
 */
using System.Windows;
using System.Windows.Controls;
using SimHub.Plugins.OutputPlugins.GraphicalDash.Dock;
using SimHub.Plugins.UI;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.UI
{
    /// <summary>
    /// Logique d'interaction pour DashboardEditorSettings.xaml
    /// </summary>
    public partial class DashboardEditorSettings : SHDialogContentBase
    {
        public static readonly DependencyProperty WorkspaceSettingsProperty = DependencyProperty.Register(
            "WorkspaceSettings", typeof(WorkspaceSettings), typeof(DashboardEditorSettings));
        /// <summary>
        /// Localized by key, with the English text used as the fallback.
        /// </summary>
        public override string Title => WelraLix.SLoc.GetValue("DashboardEditorSettings_Title", "Dashboard editor settings");


        public WorkspaceSettings WorkspaceSettings
        {
            get { return (WorkspaceSettings)GetValue(WorkspaceSettingsProperty); }
            set { SetValue(WorkspaceSettingsProperty, value); }
        }

        public DashboardEditorSettings()
        {
            InitializeComponent();
            ShowOk = true;
            // Assigned after InitializeComponent; because this is a dependency property, bindings
            // built by the XAML pick up the new value when it is set.
            WorkspaceSettings = Workspace.This.WorkspaceSettings;
        }
    }
}
