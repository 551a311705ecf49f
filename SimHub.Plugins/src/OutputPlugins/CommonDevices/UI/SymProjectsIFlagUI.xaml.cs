/*
 * Code-behind for the IFlag matrix settings panel. Its buttons open the profile manager or the
 * matrix editor on the RGBMatrixDriver set as DataContext.
 */
namespace SimHub.Plugins.OutputPlugins.CommonDevices.UI
{
    using System.Windows;
    using System.Windows.Controls;

    using SimHub.Plugins.DataPlugins.RGBMatrixDriver;
    using SimHub.Plugins.DataPlugins.RGBMatrixDriver.Settings;
    using SimHub.Plugins.ProfilesCommon;
    using SimHub.Plugins.UI;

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
        /// Null when the DataContext is not an RGBMatrixDriver.
        /// </summary>
        private RGBMatrixDriver LedsDriver
        {
            get => DataContext as RGBMatrixDriver;
        }

        private void LoadProfile_Click(object sender, RoutedEventArgs e)
        {
            // The profile manager works on the driver's own Settings object.
            var profilesManager = new ProfilesManager<RGBMatrixProfile, MatrixSettings>(LedsDriver.Settings);

            profilesManager.ShowDialogWindow(this);
        }

        private void EditProfile_Click(object sender, RoutedEventArgs e)
        {
            // Opens the driver's editor with this control as owner and a fixed title.
            LedsDriver.ShowEditorWindow(this, "SymProjects IFlag");
        }
    }
}
