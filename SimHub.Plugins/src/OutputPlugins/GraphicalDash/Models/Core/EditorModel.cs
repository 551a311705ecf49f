using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.IO;
using System.Runtime.CompilerServices;
using Newtonsoft.Json;
using SimHub.Plugins.OutputPlugins.GraphicalDash.Models;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash
{
    /// <summary>
    /// A dashboard opened from its file, in the editor or to run: the dashboard, its file and folders,
    /// and whether it is being edited.
    /// </summary>
    public partial class EditorModel : INotifyPropertyChanged
    {
        private bool modified;

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public EditorModel()
        {
            Commands = new EditorModelCommands(this);
        }

        public Dashboard Dashboard { get; private set; }

        public EditorModelCommands Commands { get; }

        public string FileName { get; set; }

        /// <summary>
        /// Opened in the editor (items can be moved and selected; bindings show their design values).
        /// </summary>
        public bool IsEditMode { get; set; }

        /// <summary>
        /// Shown as a design preview (no live data).
        /// </summary>
        public bool IsDesignMode { get; set; }

        public bool Modified
        {
            get => modified;
            set
            {
                if (modified == value)
                    return;
                modified = value;
                OnPropertyChanged();
            }
        }

        private string DashboardFolder => FileName == null ? null : Path.GetDirectoryName(FileName);

        public string GifsFolder => DashboardFolder == null ? null : Path.Combine(DashboardFolder, "Gifs");

        public string VideosFolder => DashboardFolder == null ? null : Path.Combine(DashboardFolder, "Videos");

        /// <summary>
        /// The names of the dashboard's video files (in its Videos folder) matching the pattern, e.g. "*.mp4".
        /// </summary>
        public List<string> GetVideosForTemplate(string pattern) => GetFileNames(VideosFolder, pattern);

        /// <summary>
        /// The names of the dashboard's animation files (in its Gifs folder) matching the pattern, e.g. "*.gif".
        /// </summary>
        public List<string> GetGifsForTemplate(string pattern) => GetFileNames(GifsFolder, pattern);

        /// <summary>
        /// The names of the dashboard files beside this one (in its folder), which it can hold as widgets.
        /// </summary>
        public List<string> GetWidgetsForTemplate() => GetFileNames(DashboardFolder, "*.djson").Where(i => !string.Equals(i, Path.GetFileName(FileName), System.StringComparison.OrdinalIgnoreCase)).ToList();

        private static List<string> GetFileNames(string folder, string pattern)
        {
            if (folder == null || !Directory.Exists(folder))
                return new List<string>();
            return Directory.GetFiles(folder, pattern).Select(Path.GetFileName).OrderBy(i => i).ToList();
        }

        public string JSExtensionsFolder => DashboardFolder == null ? null : Path.Combine(DashboardFolder, "JavascriptExtensions");

        /// <summary>
        /// How dashboard files are read and written: items are stored with their "$Type".
        /// </summary>
        public static JsonSerializerSettings SerializerSettings => new JsonSerializerSettings
        {
            Converters = { new AbstractIGDashItemConverter() },
            NullValueHandling = NullValueHandling.Ignore,
        };

        /// <summary>
        /// Reads a dashboard file (.djson) into its model.
        /// </summary>
        public static EditorModel LoadFromFile(string fileName, bool? isDesignMode = null, bool editMode = false)
        {
            var dashboard = JsonConvert.DeserializeObject<Dashboard>(File.ReadAllText(fileName), SerializerSettings);
            return Create(dashboard, fileName, isDesignMode ?? false, editMode);
        }

        public static EditorModel LoadFromFile(string fileName, bool editMode, string contextId)
        {
            var model = LoadFromFile(fileName, null, editMode);
            model.ContextId = contextId;
            return model;
        }

        /// <summary>
        /// A separate copy of the model's dashboard (e.g. to run it while it is being edited).
        /// </summary>
        public static EditorModel LoadFromModel(EditorModel source, bool editMode, string contextId)
        {
            var json = JsonConvert.SerializeObject(source.Dashboard, ItemTypeWriter.Settings);
            var dashboard = JsonConvert.DeserializeObject<Dashboard>(json, SerializerSettings);
            return Create(dashboard, source.FileName, false, editMode);
        }

        /// <summary>
        /// A new dashboard with one empty screen.
        /// </summary>
        public static EditorModel GetEmptyModel(string fileName, bool editMode)
        {
            var dashboard = new Dashboard();
            dashboard.Screens.Add(new Screen { Name = "Screen1" });
            return Create(dashboard, fileName, false, editMode);
        }

        private static EditorModel Create(Dashboard dashboard, string fileName, bool isDesignMode, bool editMode)
        {
            var model = new EditorModel { Dashboard = dashboard, FileName = fileName, IsDesignMode = isDesignMode, IsEditMode = editMode };
            dashboard.Init(model, editMode);
            return model;
        }

        public bool IsRunning { get; private set; }

        /// <summary>
        /// Runs the dashboard: from now on each data update of the plugin manager computes the shown
        /// screen's items (their bindings over the game data and the properties).
        /// </summary>
        public void Start()
        {
            if (IsRunning)
                return;
            IsRunning = true;
            PluginManager.SDataUpdated += PluginManager_DataUpdated;
        }

        public void Stop()
        {
            if (!IsRunning)
                return;
            IsRunning = false;
            PluginManager.SDataUpdated -= PluginManager_DataUpdated;
        }

        /// <summary>
        /// The web part's step for a remote dashboard: the dashboard's variables due before the screen
        /// roles, the game mode's screen, then the shown screen's items.
        /// </summary>
        private void PluginManager_DataUpdated(ref GameReaderCommon.GameData data, PluginManager manager)
        {
            Dashboard.FormulaEngine.PluginManager = manager;
            UpdateVariables(Dashboard, Dashboard.Variables, null, true);
            CheckGameModeScreen(data);
            Dashboard.UpdateData(data);
        }

        /// <summary>
        /// An action sent to the shown dashboard (from the plugin's actions, the window's buttons or a
        /// dashboard button): screen actions navigate, the others go to the items of the shown screen.
        /// </summary>
        public void Instance_CommandReceived(DashActions command)
        {
            switch (command)
            {
                case DashActions.NextScreen:
                    Dashboard.SelectNextScreen();
                    break;
                case DashActions.PreviousScreen:
                    Dashboard.SelectPreviousScreen();
                    break;
                case DashActions.FirstScreen:
                    Dashboard.SelectFirstActiveScreen();
                    break;
                default:
                    foreach (var item in Dashboard.SelectedScreen?.GetAllChildItemsAndSelf() ?? Enumerable.Empty<IGDashItem>())
                        item.CommandReceived(command);
                    break;
            }
        }

        /// <summary>
        /// Writes the dashboard to its file.
        /// </summary>
        public void Save()
        {
            Dashboard.IsSerializing = true;
            try
            {
                File.WriteAllText(FileName, JsonConvert.SerializeObject(Dashboard, Formatting.Indented, ItemTypeWriter.Settings));
            }
            finally
            {
                Dashboard.IsSerializing = false;
                IsSaving = false;
            }
            Modified = false;
        }
    }
}
