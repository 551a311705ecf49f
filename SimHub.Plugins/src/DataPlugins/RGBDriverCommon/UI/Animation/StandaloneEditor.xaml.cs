/*
 * A window that edits one animation file on its own: LoadFile builds an Animation from the file if
 * it exists and makes it the DataContext, and on closing the user is asked whether to export it
 * back to the same path.
 */
using SimHub.Plugins.DataPlugins.RGBDriverCommon.Settings;
using System.Windows;
using System.Windows.Controls;

namespace SimHub.Plugins.DataPlugins.RGBDriverCommon.UI.Animation
{
    /// <summary>
    /// Logique d'interaction pour StandaloneEditor.xaml
    /// </summary>
    public partial class StandaloneEditor : Window
    {
        /// <summary>
        /// Path used both to load and, on closing, to save.
        /// </summary>
        private string filename;

        public StandaloneEditor()
        {
            InitializeComponent();
        }

        public SimHub.Plugins.DataPlugins.RGBDriverCommon.Settings.Animation Animation { get; private set; }

        public void LoadFile(string filename)
        {
            Animation = new Settings.Animation();
            Animation.ImportIfExists(filename);

            this.filename = filename;
            DataContext = Animation;

            // The save prompt is hooked up only here, so a window that never called LoadFile
            // closes without asking.
            Closing += StandaloneEditor_Closing;
        }

        private void StandaloneEditor_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Yes exports to the loaded path; No closes without saving.
            if (MessageBox.Show("Do you want to save changes to " + filename, "Save", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                Animation.Export(filename);
        }
    }
}
