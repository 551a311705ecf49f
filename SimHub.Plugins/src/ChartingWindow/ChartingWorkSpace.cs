/*
 * Holds the open charting tools and the file commands of the charting window. Tools is the live
 * list the window's timer updates; a tool whose IsVisible turns false raises Hidden, and the
 * handler here removes it from the list. Save, Save As and Open go through SavedWorkspace, which
 * pairs the AvalonDock layout bytes with the user-added tools. FileName tracks the file last
 * opened or saved, so Save can write there without a dialog.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.IO;
using System.Windows;
using System.Windows.Input;
using AvalonDock;
using AvalonDock.Layout.Serialization;
using GameReaderCommon;
using Microsoft.Win32;
using Newtonsoft.Json;
using PropertyChanged;
using SimHub.Plugins.OutputPlugins.Dash.GLCDTemplating;
using SimHub.Plugins.OutputPlugins.Dash.TemplatingCommon;
using SimHub.Plugins.OutputPlugins.GraphicalDash.Render;
using SimHub.Plugins.SettingsBuilderModule;
using SimHub.Plugins.UI;
using TaltaZa;
using TaltaZa.Extensions;

namespace SimHub.Plugins.ChartingWindow {
	public class ChartingWorkSpace : INotifyPropertyChanged {
		private RelayCommand _openCommand;
		private RelayCommand _saveAsCommand;
		private RelayCommand _saveCommand;
		private RelayCommand _newChartCommand;
		string fileName;

		public event PropertyChangedEventHandler PropertyChanged;

		protected void OnPropertyChanged(string propertyName) {
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}

		public string FileName {
			get => fileName;
			set {
				if (string.Equals(fileName, value, StringComparison.Ordinal)) {
					return;
				}
				fileName = value;
				// FileTitle is derived from FileName, so it is notified here; SaveCommand is
				// notified as well so bindings re-read it.
				OnPropertyChanged(nameof(FileTitle));
				OnPropertyChanged(nameof(SaveCommand));
				OnPropertyChanged(nameof(FileName));
			}
		}

		public string FileTitle {
			get {
				// A null or empty name shows "Unsaved"; otherwise only the last path part is
				// shown, e.g. C:\Docs\laps.shgraphws becomes laps.shgraphws.
				if (string.IsNullOrEmpty(FileName)) return "Unsaved";
				return Path.GetFileName(FileName);
			}
		}

		public void LoadWorkspaceSettings() {
		}

		public void SaveWorkspaceSettings() {
		}


		/// <summary>
		/// One engine is shared by all tools; the window's timer passes it to each tool's Update on
		/// every tick.
		/// </summary>
		public IFormulaEngine engine = new NCalcEngineBase();

		public ObservableCollection<ToolViewModel> Tools { get; } = new ObservableCollection<ToolViewModel>();

		internal ChartingWorkSpace(DockingManager dockingManager) {
			// Subscribing in the constructor means every tool added later gets its Hidden event
			// wired through the handler below.
			Tools.CollectionChanged += Tools_CollectionChanged;
			DockingManager = dockingManager;
		}

		private void Tools_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e) {
			
			foreach (var item in Tools) {
				item.Hidden += Item_Hidden;
			}
		}

		private void Item_Hidden(object sender, EventArgs e) {
			// The sender is the tool that was hidden; removing it drops it from the docking view,
			// from future saves and from timer ticks.
			Tools.Remove(sender as ToolViewModel);
		}

		/// <summary>
		/// Each command is created on first access and cached in its backing field.
		/// </summary>
		public ICommand OpenCommand =>
			_openCommand ?? (_openCommand = new RelayCommand(p => OnOpen(p), p => CanOpen(p)));

		public ICommand SaveAsCommand =>
			_saveAsCommand ?? (_saveAsCommand = new RelayCommand(p => OnSaveAs(p), p => CanOpen(p)));

		public ICommand SaveCommand =>
			_saveCommand ?? (_saveCommand = new RelayCommand(p => OnSave(p), p => CanOpen(p)));

		private void OnSave(object p) {
			// With no file yet, Save falls back to the Save As dialog instead of writing.
			if (string.IsNullOrEmpty(FileName)) {
				OnSaveAs(null);
				return;
			}

			SaveTo(FileName);
		}

		DockingManager dockingManager;

		public DockingManager DockingManager {
			get => dockingManager;
			set {
				if (Equals(dockingManager, value)) {
					return;
				}

				dockingManager = value;
				OnPropertyChanged(nameof(OpenCommand));
				OnPropertyChanged(nameof(SaveAsCommand));
				OnPropertyChanged(nameof(SaveCommand));
				OnPropertyChanged(nameof(DockingManager));
			}
		}

		private void OnSaveAs(object p) {
			var saveFileDialog = new SHSaveFileDialog(
				"ChartWorkspace",
				Environment.SpecialFolder.Personal,
				new[] {"SimHub"}
			) {
				Filter = "Graph Workspace (*.shgraphws)|*.shgraphws"
			};
			if (saveFileDialog.ShowDialog() == true) {
				// SaveTo reports its own errors in a message box instead of throwing, so FileName
				// is set once the dialog is confirmed.
				SaveTo(saveFileDialog.FileName);
				FileName = saveFileDialog.FileName;
			}
		}

		public void SaveTo(string fileName) {
			try {
				var savedWorkspace = SavedWorkspace.ToSavedWorkspace(this, DockingManager);
				savedWorkspace.ToJsonFile(fileName);
			}
			catch (Exception e) {
				MessageBox.Show(e.ToString());
			}
		}

		public ICommand NewChartCommand =>
			_newChartCommand ?? (_newChartCommand = new RelayCommand(p => OnNewChart(p, true, p as FrameworkElement),
				p => CanNew(p)));

		private bool CanOpen(object parameter) {
			return true;
		}

		private void OnOpen(object parameter) {
			var openFileDialog = new SHOpenFileDialog(
				"ChartWorkspace",
				Environment.SpecialFolder.Personal,
				new[] {"SimHub"}
			) {
				Filter = "Graph Workspace (*.shgraphws)|*.shgraphws"
			};
			if (openFileDialog.ShowDialog() == true) {
				try {
					// FileName is set only after LoadWorkspace returns, so a failed load keeps the
					// previous name and shows the error.
					LoadWorkspace(openFileDialog.FileName);
					FileName = openFileDialog.FileName;
				}
				catch (Exception e) {
					MessageBox.Show(e.ToString());
				}
			}
		}

		internal void LoadWorkspace(string fileName) {
			var workspace = fileName.FromJsonFile<SavedWorkspace>();
			workspace.Load(this, DockingManager);
		}

		private bool CanNew(object parameter) {
			return true;
		}

		private void OnNewChart(object parameter, bool overlay, FrameworkElement caller) {
			try {
				// The new plot gets a fresh GUID ContentId from the ToolViewModel constructor and
				// is sampled from the next timer tick.
				Tools.Add(
					new SimplePlotViewModel("test")
				);
			}
			catch (Exception e) {
				MessageBox.Show(e.ToString());
			}
		}
	}
}
