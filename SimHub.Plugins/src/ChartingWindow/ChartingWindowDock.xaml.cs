/*
 * Hosts the charting workspace in a dockable window and drives its live updates. The constructor
 * builds a ChartingWorkSpace around the window's AvalonDock manager, makes it the DataContext and
 * starts a render-priority timer whose every tick calls Update on each tool with the workspace's
 * shared formula engine. On first load the window restores the last workspace from a fixed
 * relative JSON path, and on closing it writes the current workspace back to that same path. After
 * closing it stops the timer and clears the DataContext.
 */
using SimHub.Plugins.OutputPlugins.Dash.TemplatingCommon;
using SimHub.Plugins.UI;
using SimHub.Plugins.UI.Scaling;
using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Markup;
using System.Windows.Threading;
using TaltaZa.WPF.MaximizerFix;
using TaltaZa.WPF.WindowPlacementStore;

namespace SimHub.Plugins.ChartingWindow
{
	public partial class ChartingWindowDock : SHMetroWindow, IDockableWindowHost, IComponentConnector
	{
		private FakeMaximizer fakeMaximizer;

		private DispatcherTimer timer;

		public AvalonDock.DockingManager DockingManager => this.dockManager;

		public ChartingWorkSpace Workspace
		{
			get
			{
				return (ChartingWorkSpace)this.GetValue(ChartingWindowDock.WorkspaceProperty);
			}
			set
			{
				this.SetValue(ChartingWindowDock.WorkspaceProperty, value);
			}
		}

		public ChartingWindowDock()
		{
			this.InitializeComponent();
			this.fakeMaximizer = new FakeMaximizer(this);
			// The workspace must exist before DataContext is set and before the timer starts,
			// since both read it.
			this.Workspace = new ChartingWorkSpace(this.DockingManager);
			new JsonPlacementPersister().Attach(this);
			this.Workspace.LoadWorkspaceSettings();
			base.DataContext = this.Workspace;
			base.Loaded += new RoutedEventHandler(this.MainWindow_Loaded);
			base.Closed += new EventHandler(this.DashboardEditorDock_Closed);
			base.Closing += new CancelEventHandler(this.DashboardEditorDock_Closing);
			this.LoadTheme();
			this.RegisterShortcuts();
			this.timer = new DispatcherTimer(DispatcherPriority.Render);
			// At 16 ms the timer ticks at most 62.5 times per second, and each tick samples every
			// tool once, so this interval bounds the charts' sampling rate.
			this.timer.Interval = TimeSpan.FromMilliseconds(16.0);
			this.timer.Tick += new EventHandler(this.Timer_Tick);
			this.timer.Start();
		}

		protected override void OnClosing(CancelEventArgs e)
		{
			AutomationHelper.RemoveAutomationClients(this);
			base.OnClosing(e);
		}

		protected override AutomationPeer OnCreateAutomationPeer()
		{
			return new FakeWindowsPeer(this);
		}

		protected override void OnGotFocus(RoutedEventArgs e)
		{
			base.OnGotFocus(e);
			AutomationHelper.RemoveAutomationClients(this);
		}

		private void DashboardEditorDock_Closed(object sender, EventArgs e)
		{
			this.timer.Stop();
			this.timer.Tick -= new EventHandler(this.Timer_Tick);
			base.DataContext = null;
		}

		private void DashboardEditorDock_Closing(object sender, CancelEventArgs e)
		{
			AutomationHelper.RemoveAutomationClients(this);
			this.Workspace.SaveTo("PluginsData\\Common\\LastGraphWorkspace.json");
		}

		private void LoadTheme()
		{
			dockManager.Theme = new AvalonDock.Themes.Vs2013DarkTheme();
		}

		private void MainWindow_Loaded(object sender, RoutedEventArgs e)
		{
			// Unhooks itself so the saved workspace is restored only on the first Loaded event,
			// not each time the window is loaded again.
			base.Loaded -= new RoutedEventHandler(this.MainWindow_Loaded);
			if (File.Exists("PluginsData\\Common\\LastGraphWorkspace.json"))
			{
				try
				{
					this.Workspace.LoadWorkspace("PluginsData\\Common\\LastGraphWorkspace.json");
				}
				catch (Exception ex)
				{
					MessageBox.Show(ex.ToString());
				}
			}
		}

		private void MenuAlwaysOnTop_Click(object sender, RoutedEventArgs e)
		{
			base.Topmost = !base.Topmost;
		}


		private void RegisterShortcuts()
		{
		}

		private void Timer_Tick(object sender, EventArgs e)
		{
			// ToList takes a snapshot, so a tool removed from Tools during the loop, for example
			// by being hidden, does not break the enumeration.
			foreach (ToolViewModel tool in Workspace.Tools.ToList())
			{
				tool.Update(Workspace.engine);
			}
		}


		public static readonly DependencyProperty WorkspaceProperty = DependencyProperty.Register("Workspace", typeof(ChartingWorkSpace), typeof(ChartingWindowDock), new PropertyMetadata(null));
	}
}
