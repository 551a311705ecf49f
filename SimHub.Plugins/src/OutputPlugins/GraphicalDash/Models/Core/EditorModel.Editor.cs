using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using ErrorEventArgs = SimHub.Plugins.OutputPlugins.Dash.TemplatingCommon.ErrorEventArgs;
using SimHub.Plugins.OutputPlugins.GraphicalDash.Models;
using SimHub.Plugins.OutputPlugins.GraphicalDash.UI;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash
{
    /// <summary>
    /// What the dashboard editor (Dash studio) needs of the model it edits: its name, save state,
    /// item search, its screens dialog, new dashboards, cropping and the errors of a debug run.
    /// </summary>
    public partial class EditorModel
    {
        private string searchText;
        private bool imagesModified;
        private GraphicalDashPluginParameters loadedParameters;

        /// <summary>The dashboard's name (its file name without extension).</summary>
        public string Name => Code;

        /// <summary>A save is in progress (a second save request is ignored meanwhile).</summary>
        public bool IsSaving { get; set; }

        /// <summary>The last save was made without the thumbnails (Save(false)).</summary>
        public bool lastSaveIsLight;

        /// <summary>The dashboard's images were changed since the last save.</summary>
        public bool ImagesModified
        {
            get => imagesModified;
            set
            {
                if (imagesModified == value)
                    return;
                imagesModified = value;
                OnPropertyChanged();
            }
        }

        /// <summary>A formula of a running copy of this dashboard failed.</summary>
        public event EventHandler<ErrorEventArgs> OnError;

        internal void ReportError(string message)
        {
            OnError?.Invoke(this, new ErrorEventArgs(message));
        }

        /// <summary>
        /// The items of the shown screen whose name contains the text; setting it searches again.
        /// </summary>
        public string SearchText
        {
            get => searchText;
            set
            {
                if (searchText == value)
                    return;
                searchText = value;
                SearchResults = string.IsNullOrWhiteSpace(value) ? null : Dashboard.SelectedScreen?.GetAllChildItemsAndSelf()
                    .Where(i => i.Name?.IndexOf(value, StringComparison.OrdinalIgnoreCase) >= 0).ToList();
                OnPropertyChanged();
                OnPropertyChanged(nameof(SearchResults));
            }
        }

        public List<IGDashItem> SearchResults { get; private set; }

        public IDisposable UndoGroup() => Commands.UndoGroup();

        /// <summary>
        /// Reads the dashboard's parameters (render mode, actions) from the plugin's settings for a
        /// run; a dashboard the plugin doesn't know gets default ones.
        /// </summary>
        public void LoadDashboardParameters()
        {
            loadedParameters = GraphicalDashPlugin.GetSettings()?.GetParameters(Code) ?? new GraphicalDashPluginParameters();
        }

        /// <summary>
        /// A dashboard can run only with at least one screen; otherwise the user is told why.
        /// </summary>
        public bool ValidityChecks(Dashboard dashboard)
        {
            if (dashboard.Screens.Count > 0)
                return true;
            MessageBox.Show("The dashboard has no screen.", "Dash studio");
            return false;
        }

        public void ShowScreenEditor(FrameworkElement owner, Screen screen)
        {
            new DashboardScreensEditor { DataContext = this, SelectedScreen = screen ?? Dashboard.SelectedScreen }.ShowDialogWindow(owner);
        }

        /// <summary>
        /// Fits the dashboard's size to its items: every screen's items move by the empty margin
        /// left and top, and the size becomes the items' extent.
        /// </summary>
        public void CropDashboard()
        {
            var items = Dashboard.Screens.SelectMany(s => s.Items).OfType<DrawableItem>().ToList();
            if (items.Count == 0)
                return;
            double left = items.Min(i => i.Left), top = items.Min(i => i.Top);
            double right = items.Max(i => i.Left + i.Width), bottom = items.Max(i => i.Top + i.Height);
            using (UndoGroup())
            {
                foreach (var item in items)
                {
                    Commands.ItemChangePropertyValue(x => item.Left = (double)x, item.Left, item.Left - left);
                    Commands.ItemChangePropertyValue(x => item.Top = (double)x, item.Top, item.Top - top);
                }
                Commands.ItemChangePropertyValue(x => Dashboard.BaseWidth = (double)x, Dashboard.BaseWidth, Math.Ceiling(right - left));
                Commands.ItemChangePropertyValue(x => Dashboard.BaseHeight = (double)x, Dashboard.BaseHeight, Math.Ceiling(bottom - top));
            }
        }

        /// <summary>
        /// Creates an empty dashboard (or overlay) named after name (numbered when taken), in folder
        /// (beside the dashboard for a widget) or in its own folder of the plugin's dashboards, saves it
        /// and gives it to onCreated.
        /// </summary>
        public static void CreateNewDashBoard(FrameworkElement owner, string name, bool overlay, string folder, Action<EditorModel> onCreated)
        {
            var root = folder ?? GraphicalDashPlugin.GetSettings()?.DashboardsFolder ?? "DashTemplates";
            Directory.CreateDirectory(root);
            var taken = folder != null
                ? Directory.GetFiles(root, "*.djson").Select(Path.GetFileNameWithoutExtension)
                : Directory.GetDirectories(root).Select(Path.GetFileName);
            name = Dashboard.GetNewName(null, taken, n => n, name);
            var dir = folder ?? Path.Combine(root, name);
            Directory.CreateDirectory(dir);
            var model = GetEmptyModel(Path.Combine(dir, name + ".djson"), true);
            model.Dashboard.Metadata.IsOverlay = overlay;
            model.Save();
            if (folder == null)
                GraphicalDashPlugin.GetSettings()?.Refresh();
            onCreated?.Invoke(model);
        }
    }
}
