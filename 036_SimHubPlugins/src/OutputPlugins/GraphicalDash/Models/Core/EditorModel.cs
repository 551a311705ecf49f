using System.ComponentModel;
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
    public class EditorModel : INotifyPropertyChanged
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
            return LoadFromFile(fileName, null, editMode);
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
            }
            Modified = false;
        }
    }
}
