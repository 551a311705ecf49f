/*
 * Holds the dashboard editor's shared state. A single Workspace, reached through This, keeps the
 * persisted editor preferences, the open files with the active one, and a fixed set of docked tool
 * panes. Preferences are loaded from and saved to a versioned JSON file, and the runtime
 * layer-order flag is copied from the stored one at load time. Files enter through Open, which
 * reuses an entry with the same file name, and leave through Close, which prompts about unsaved
 * work, saves, cleans the dashboard and picks a new active document. ResetWorkSpace swaps in a
 * fresh instance, so callers must re-read This afterwards.
 */
using GongSolutions.Wpf.DragDrop.Utilities;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using SimHub.Plugins.ChartingWindow;
using TaltaZa;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.Dock
{
    /// <summary>
    /// Every flag setter goes through SetValue, so PropertyChanged fires only on a real change. All
    /// flags except CurrentTopToBottomLayers are written to JSON, and the field initializers below
    /// are the defaults used when loading returns null.
    /// </summary>
    public class WorkspaceSettings : INotifyPropertyChanged
    {
        private bool _saveOnRun = false;
        private bool _unlockAllScreens = true;
        private bool _startActiveEditorScreen = true;
        private bool _useEditorChildWindow = true;
        private bool _topToBottomLayers = true;
        private bool _currentTopToBottomLayers = false;
        private bool _resetLayout = false;
        private bool _alwaysHidePerformanceTip = false;

        public bool SaveOnRun { get { return _saveOnRun; } set { SetValue(ref _saveOnRun, value, "SaveOnRun"); } }
        public bool UnlockAllScreens { get { return _unlockAllScreens; } set { SetValue(ref _unlockAllScreens, value, "UnlockAllScreens"); } }
        public bool StartActiveEditorScreen { get { return _startActiveEditorScreen; } set { SetValue(ref _startActiveEditorScreen, value, "StartActiveEditorScreen"); } }
        public bool UseEditorChildWindow { get { return _useEditorChildWindow; } set { SetValue(ref _useEditorChildWindow, value, "UseEditorChildWindow"); } }
        public bool TopToBottomLayers { get { return _topToBottomLayers; } set { SetValue(ref _topToBottomLayers, value, "TopToBottomLayers"); } }
        /// <summary>
        /// Kept out of JSON; LoadWorkspaceSettings copies TopToBottomLayers into it, so the saved
        /// preference and this value can differ until the next load.
        /// </summary>
        [JsonIgnore]
        public bool CurrentTopToBottomLayers { get { return _currentTopToBottomLayers; } set { SetValue(ref _currentTopToBottomLayers, value, "CurrentTopToBottomLayers"); } }
        public bool ResetLayout { get { return _resetLayout; } set { SetValue(ref _resetLayout, value, "ResetLayout"); } }
        public bool AlwaysHidePerformanceTip { get { return _alwaysHidePerformanceTip; } set { SetValue(ref _alwaysHidePerformanceTip, value, "AlwaysHidePerformanceTip"); } }

        public event PropertyChangedEventHandler PropertyChanged;

        private void SetValue(ref bool field, bool value, string propertyName)
        {
            if (field == value)
                return;

            field = value;
            RaisePropertyChanged(propertyName);
        }

        protected void RaisePropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
    /// <summary>
    ///
    /// The model
    ///
    /// </summary>
    class Workspace : INotifyPropertyChanged
    {
        /// <summary>
        /// Built once by the Tools getter from the pane properties below; stays null until Tools is
        /// first read.
        /// </summary>
        private ToolViewModel[] _tools;

        #region Fields

        private ObservableCollection<FileViewModel> _files = new ObservableCollection<FileViewModel>();
        /// <summary>
        /// Created on the first read of Files. It is a live read-only view over _files, so changes
        /// made by Open and Close show through it, along with their change notifications.
        /// </summary>
        private ReadOnlyObservableCollection<FileViewModel> _readonyFiles;
        private WorkspaceSettings _workspaceSettings = new WorkspaceSettings();

        #endregion

        #region Commands

        private RelayCommand _openCommand;
        private RelayCommand _NewDashboardCommand;
        private RelayCommand _newOverlayCommand;

        #endregion

        public WorkspaceSettings WorkspaceSettings
        {
            get { return _workspaceSettings; }
            set
            {
                // WorkspaceSettings defines no Equals of its own, so this is a reference check:
                // assigning a different object with the same flags still raises the notification.
                if (Equals(_workspaceSettings, value))
                    return;

                _workspaceSettings = value;
                RaisePropertyChanged("WorkspaceSettings");
            }
        }

        public void LoadWorkspaceSettings()
        {
            // A null result from the JSON read falls back to a default object, so
            // WorkspaceSettings is not left null after loading.
            WorkspaceSettings = JsonExtensions.FromJsonFileWithVersionning<WorkspaceSettings>(@"PluginsData/Common/DashstudioEditorConfig.json", 5) ?? new WorkspaceSettings();
            // Must follow the assignment above, because that replaced the whole settings object
            // and the runtime flag would otherwise keep its default of false.
            WorkspaceSettings.CurrentTopToBottomLayers = WorkspaceSettings.TopToBottomLayers;
        }
        public void SaveWorkspaceSettings()
        {
            WorkspaceSettings.ToJsonFileWithVersionning(@"PluginsData/Common/DashstudioEditorConfig.json",10);
        }

        /// <summary>
        /// Replaces the shared instance with a fresh one that has no open files, default settings
        /// and new tool panes. Code still holding the old instance keeps using it, while the panes'
        /// Workspace properties read This on each access.
        /// </summary>
        public static void ResetWorkSpace()
        {
            _this = new Workspace();
        }

        /// <summary>
        /// Protected, so instances come only from the static initializer, ResetWorkSpace or
        /// subclasses.
        /// </summary>
        protected Workspace()
        {
        }

        /// <summary>
        /// Raised when the ActiveDocument property value changes.
        /// </summary>
        public event EventHandler ActiveDocumentChanged;

        public event PropertyChangedEventHandler PropertyChanged;

        protected void RaisePropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        private static Workspace _this = new Workspace();

        /// <summary>
        /// Returns the sole instance of this class.
        /// </summary>
        public static Workspace This
        {
            get { return _this; }
        }
		
		/// <summary>
        /// Returns a read-only list of all FileViewModels
        /// </summary>
        public ReadOnlyObservableCollection<FileViewModel> Files
        {
            get
            {
                if (_readonyFiles == null)
                    _readonyFiles = new ReadOnlyObservableCollection<FileViewModel>(_files);
                return _readonyFiles;
            }
        }

        /// <summary>
        /// Returns a read-only list of all ToolViewModels
        /// </summary>
        public IEnumerable<ToolViewModel> Tools
        {
            get
            {
            	// Property initializers have already run when this getter is called, so every
            	// entry is non-null. The array order is the enumeration order, and each entry is
            	// the same object its property returns.
            	if(_tools == null)
            	{
	                 _tools = new ToolViewModel[]
                    {
                        ScreensOverview, ControlProperties, DashboardScreenHierarchy, DashboardEditorToolBox, 
                        DashboardEditorSelectedItemPreview, DashboardScreenProperties , DashboardVariablesViewModel,
                        ErrorsViewer, DashboardImages
                    };
            	}
                return _tools;
            }
        }

        public ScreensOverviewViewModel ScreensOverview { get; } = new ScreensOverviewViewModel();

        public ControlsPropertyGridViewModel ControlProperties { get; } = new ControlsPropertyGridViewModel();

        public ErrorsViewerViewModel ErrorsViewer { get; } = new ErrorsViewerViewModel();

        public DashboardImagesViewModel DashboardImages { get; } = new DashboardImagesViewModel();

        public DashboardVariablesViewModel DashboardVariablesViewModel { get; } = new DashboardVariablesViewModel();

        public DashboardScreenHierarchyViewModel DashboardScreenHierarchy { get; } = new DashboardScreenHierarchyViewModel();

        public DashboardScreenPropertiesViewModel DashboardScreenProperties { get; } = new DashboardScreenPropertiesViewModel();

        public DashboardEditorToolBoxViewModel DashboardEditorToolBox { get; } = new DashboardEditorToolBoxViewModel();

        public DashboardEditorSelectedItemPreviewViewModel DashboardEditorSelectedItemPreview { get; } = new DashboardEditorSelectedItemPreviewViewModel();
		
		/// <summary>
        /// Command to open demo
        /// </summary>
        public ICommand OpenCommand
        {
            get
            {
                // Created on first access and reused afterwards; CanOpen always allows execution.
                if (_openCommand == null)
                    _openCommand = new RelayCommand(p => OnOpen(p), p => CanOpen(p));

                return _openCommand;
            }
        }

        public ICommand NewDashboardCommand
        {
            get
            {
                if (_NewDashboardCommand == null)
                    _NewDashboardCommand = new RelayCommand(p => OnNewDash(p,false, p as FrameworkElement), p => CanNew(p));

                return _NewDashboardCommand;
            }
        }

        public ICommand NewOverlayCommand
        {
            get
            {
                if (_newOverlayCommand == null)
                    _newOverlayCommand = new RelayCommand(p => OnNewDash(p,true, p as FrameworkElement), p => CanNew(p));

                return _newOverlayCommand;
            }
        }

		private FileViewModel _activeDocument;
        public FileViewModel ActiveDocument
        {
            get{ return _activeDocument; }
            set
            {
                // Same-value writes return early, so neither notification fires.
                if (_activeDocument == value)
                    return;
                    
                _activeDocument = value;
                // ActiveDocumentChanged is raised before the ActiveDocument property notification.
                OnActiveDocumentChanged();
                RaisePropertyChanged("ActiveDocument");
            }
        }
		
		public void OnActiveDocumentChanged()
        {
            // raise the event when the active document changed
            ActiveDocumentChanged?.Invoke(this, EventArgs.Empty);
            // Makes WPF re-query CanExecute on every command, since commands may depend on the
            // active document.
            CommandManager.InvalidateRequerySuggested();
        }

        /// <summary>
        /// Determine if fileToSave has unsaved work
        /// </summary>
        internal bool HasUnsavedWork(FileViewModel fileToClose)
        {
            // True when either the model or its images are marked modified.
            return fileToClose.Model.Modified || fileToClose.Model.ImagesModified;
        }

        /// <summary>
        /// Closes fileToClose and removes it from the list of opened files
        /// </summary>
        internal bool Close(FileViewModel fileToClose, Window owner)
        {
            // The debug manager is stopped before the prompt, so even a cancelled close leaves it
            // stopped.
            if(fileToClose.Model?.Dashboard?.DashboardDebugManager != null)
            {
                fileToClose.Model.Dashboard.DashboardDebugManager.Stop();
            }
        
                if (HasUnsavedWork(fileToClose))
                {
                    // Without an owner, the first open DashboardEditorDock window is used; if none
                    // is open, owner stays null.
                    if (owner == null)
                        owner = System.Windows.Application.Current.Windows.OfType<DashboardEditorDock>().FirstOrDefault();

                    // Yes saves with thumbnails and continues, No continues without saving, and
                    // Cancel returns false with the file still open.
                    var result = MessageBox.Show(owner, String.Format("Save changes for file '{0}'?", fileToClose.Model.Name), "Dash studio", MessageBoxButton.YesNoCancel);
                    if (result == MessageBoxResult.Cancel)
                        return false;

                    if (result == MessageBoxResult.Yes)
                        Save(fileToClose, true);
                }

                // When the last save was light, a full save with thumbnails runs here, unless
                // unsaved changes remain after the prompt.
                if(fileToClose.Model.lastSaveIsLight && !HasUnsavedWork(fileToClose))
                {
                    Save(fileToClose, true);
                }


                fileToClose.Model.Dashboard.Clean();

                _files.Remove(fileToClose);
                // When the closed file was active, the first remaining file takes over, or null
                // when none is left, which also raises ActiveDocumentChanged.
                if (This.ActiveDocument == fileToClose)
                    This.ActiveDocument = _files.FirstOrDefault();



            CommandManager.InvalidateRequerySuggested();

            // Collection runs on a pool thread and is not awaited; the second Collect reclaims
            // objects whose finalizers ran in between.
            Task.Run(() => 
            {
                GC.Collect();
                GC.WaitForPendingFinalizers();
                GC.Collect();
            });

            return true;
        }
		
		/// <summary>
        /// Saves fileToSave and updates it's path on success.
        /// </summary>
        internal void Save(FileViewModel fileToSave, bool savethumbnails = false)
        {
            // Thumbnails are written only when requested; both calls from Close request them.
            fileToSave.Model.Save(savethumbnails);

            CommandManager.InvalidateRequerySuggested();
        }

        /// <summary>
        /// Opens a file with the given path, or if it's already open, returns the existing instance.
        /// </summary>
        internal FileViewModel Open(EditorModel model)
        {
            // Matching ignores case, so file names "Abc" and "ABC" resolve to the same entry. The
            // existing view model is then returned and the passed model is not used.
            var file = _files.FirstOrDefault(fm => fm.Model.FileName.Equals(model.FileName, StringComparison.InvariantCultureIgnoreCase));
            if (file != null)
                return file;

            file = new FileViewModel(model);
            _files.Add(file);

            CommandManager.InvalidateRequerySuggested();
            return file;
        }

        #region Private Helpers

        private bool CanOpen(object parameter)
        {
                return true;
        }

        private void OnOpen(object parameter)
        {
        }

        /// <summary>
        /// Always true, so both new-dashboard commands are always enabled.
        /// </summary>
        private bool CanNew(object parameter)
        {
                return true;
        }

        private void OnNewDash(object parameter, bool overlay, FrameworkElement caller)
        {
            try
            {
                // The callback receives the created model, adds it through Open and makes it the
                // active document.
                EditorModel.CreateNewDashBoard(caller, overlay ? "New Overlay" : "New dashboard", overlay, null, (m) =>
                {
                    This.ActiveDocument = This.Open(m);
                    // When Open added a new entry, that entry is the last item, so this
                    // reassignment selects the same file and fires nothing.
                    ActiveDocument = _files.Last();
                });

            }
            catch (Exception ex)
            {
                // Failures from starting the creation are shown as the full exception text instead
                // of propagating.
                MessageBox.Show(ex.ToString());
            }
        }

        #endregion // Private Helpers
    }
}
