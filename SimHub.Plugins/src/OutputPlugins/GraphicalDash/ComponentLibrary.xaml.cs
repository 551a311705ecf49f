/*
 * Code-behind for a user control that lists dashboard templates from a library folder, grouped by
 * subfolder, and passes chosen models to whoever listens on OpenModel. The constructor and the
 * refresh button build the same model: each immediate subfolder of the library path becomes one
 * category. The whole model then replaces the DataContext so bindings show the new list. The new
 * and open buttons produce an EditorModel and raise OpenModel; with no subscriber, nothing
 * happens.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash
{
    /// <summary>
    /// Logique d'interaction pour ComponentLibrary.xaml
    /// </summary>
    public partial class ComponentLibrary : UserControl
    {
        /// <summary>
        /// This path is relative, so it resolves against the process's current directory.
        /// </summary>
        const string Path = "DashTemplates\\_Library";
        public ComponentLibrary()
        {
            InitializeComponent();
            // Ensures the folder exists so GetDirectories does not throw on first run. An existing
            // folder is left as is.
            Directory.CreateDirectory(Path);
            var model = new ComponentLibraryModel();

            foreach (var folder in Directory.GetDirectories(Path))
            {

                model.Categories.Add(new ComponentLibraryCategory(folder));
            }

            this.DataContext = model;
        }

        public event EventHandler<EditorModel> OpenModel;

        private void NewModel_Click(object sender, RoutedEventArgs e)
        {

                
            var model = (EditorModel.GetEmptyModel(null,true));
                // Expects the empty model to have at least one screen; the first screen gets a
                // transparent background.
                model.Dashboard.Screens[0].BackgroundColor = Colors.Transparent;
            OpenModel?.Invoke(this, model);

        }

        private void OpenModel_Click(object sender, RoutedEventArgs e)
        {
            // With nothing selected, the click does nothing.
            if (lstModel.SelectedItem != null)
            {
                OpenModel?.Invoke(this, EditorModel.LoadFromFile((lstModel.SelectedItem as GraphicalDashItem).Path, null,true));
            }
        }

        private void Refresh_Click(object sender, RoutedEventArgs e)
        {
            var model = new ComponentLibraryModel();

            foreach (var folder in Directory.GetDirectories(Path))
            {

                model.Categories.Add(new ComponentLibraryCategory(folder));
            }

            this.DataContext = model;
        }
    }
}
