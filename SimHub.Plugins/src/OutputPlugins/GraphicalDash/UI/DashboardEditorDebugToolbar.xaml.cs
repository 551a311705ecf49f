/*
 * Toolbar whose buttons start and stop the debug manager of the dashboard held by its EditorModel
 * data context; by default it uses the application's ToolBar style.
 */
using System.Windows;
using System.Windows.Controls;
using SimHub.Plugins.OutputPlugins.GraphicalDash.Behaviors;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.UI
{
	public partial class DashboardEditorDebugToolbar
	{
		#region Constructors

		static DashboardEditorDebugToolbar()
		{
			// Looked up once, when the type is first used; if no ToolBar resource is found, the
			// default style is null.
			FrameworkElement.StyleProperty.OverrideMetadata(typeof(DashboardEditorDebugToolbar),
				new FrameworkPropertyMetadata(Application.Current.TryFindResource(typeof(ToolBar))));
		}

		public DashboardEditorDebugToolbar()
		{
			InitializeComponent();
		}

		#endregion

		private EditorModel Model
		{
			get { return this.GetDataContext<EditorModel>(); }
		}

		private void btnRunDashboard_Click(object sender, RoutedEventArgs e)
		{
			// Run receives the window that hosts this toolbar.
			Model.Dashboard.DashboardDebugManager.Run(Window.GetWindow(this));
		}

		private void btnStopDashboard_Click(object sender, RoutedEventArgs e)
		{
			Model.Dashboard.DashboardDebugManager.Stop();
		}
	}
}
