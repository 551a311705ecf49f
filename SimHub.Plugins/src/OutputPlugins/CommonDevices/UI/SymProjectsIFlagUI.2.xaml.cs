/*
 * Code-behind for the LED matrix settings view. Its two buttons open a profile dialog and an
 * editor window for the RGBMatrixDriver that SymProjectsIFlagDevice sets as DataContext.
 */
using LanleLio;
using SimHub.Plugins.DataPlugins.RGBMatrixDriver;
using SimHub.Plugins.ProfilesCommon;
using SimHub.Plugins.UI;
using System.Windows;
using System.Windows.Controls;

namespace SimHub.Plugins.OutputPlugins.CommonDevices.UI
{
    /// <summary>
    /// Logique d'interaction pour SymProjectsIFlagUI.xaml
    /// </summary>
    public partial class SymProjectsIFlagUI : UserControl
    {
        public SymProjectsIFlagUI()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Yields null when DataContext is not an RGBMatrixDriver, and both click handlers would
        /// then fail.
        /// </summary>
        private DataPlugins.RGBMatrixDriver.RGBMatrixDriver LedsDriver => DataContext as DataPlugins.RGBMatrixDriver.RGBMatrixDriver;

        private void LoadProfile_Click(object sender, RoutedEventArgs e)
        {
            // Builds a profile manager over the driver's live Settings, so a loaded profile
            // changes the driver in use.
            var d = new ProfilesManager<DataPlugins.RGBMatrixDriver.Settings.RGBMatrixProfile, DataPlugins.RGBMatrixDriver.Settings.MatrixSettings>(LedsDriver.Settings);
            d.ShowDialogWindow(this, null, DialogOptions.None);
        }

        private void EditProfile_Click(object sender, RoutedEventArgs e)
        {
            // Opens the driver's editor with this view as owner and a fixed window title.
            LedsDriver.ShowEditorWindow(this, "SymProjects IFlag");
        }
    }
}
