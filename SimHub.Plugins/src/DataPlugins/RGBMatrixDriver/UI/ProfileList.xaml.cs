/*
 * Handles toolbar actions on the current matrix profile, reading MatrixSettings from DataContext
 * each time. Editing works on a JSON clone and copies only three fields back when the dialog's OK
 * callback runs. The test button keeps a single shared tool window open and holds TestModeEnabled
 * on while that window is open.
 */
using MahApps.Metro.SimpleChildWindow;
using SimHub.Plugins.DataPlugins.RGBMatrixDriver.Settings;
using SimHub.Plugins.DataPlugins.RGBMatrixDriver.UI.Profiles;
using SimHub.Plugins.UI.Scaling;
using System;
using System.Windows;
using System.Windows.Controls;
using SimHub.Plugins.DataPlugins.RGBDriverCommon.UI;
using TaltaZa;

namespace SimHub.Plugins.DataPlugins.RGBMatrixDriver.UI
{
    /// <summary>
    /// Logique d'interaction pour ProfileList.xaml
    /// </summary>
    public partial class ProfileList : UserControl
    {
        public ProfileList()
        {
            InitializeComponent();
        }
        private void LoadProfile_Click(object sender, RoutedEventArgs e)
        {

            var p = new ProfilesManager(DataContext as MatrixSettings);

            Configuration.ShowChildWindowEx(this, p);
        }



        private void EditProfile_Click(object sender, RoutedEventArgs e)
        {
            var settings = DataContext as MatrixSettings;
            var originalProfile = (DataContext as MatrixSettings).CurrentProfile;

            // The dialog binds to this clone, so the live profile stays untouched unless OK is
            // invoked.
            var clonedProfile = originalProfile.JsonClone();

            var profileWindow = new ProfileProperties(clonedProfile, settings);
            profileWindow.OK = () =>
            {
                // Only the name, game code and description are copied back, and any other change
                // made to the clone is discarded.
                settings.CurrentProfile.Name = clonedProfile.Name;
                settings.CurrentProfile.GameCode = clonedProfile.GameCode;
                settings.CurrentProfile.Description = clonedProfile.Description;

            };


            Configuration.ShowChildWindowEx(this, profileWindow);
        }

        /// <summary>
        /// The field is static, so at most one test window exists across all ProfileList instances.
        /// </summary>
        private static ScaledMetroWindow testWindow;

        private void TestData_Click(object sender, RoutedEventArgs e)
        {
            // Closing the old window runs W_Closed, which clears the field and turns test mode
            // off. The new window is assigned and test mode is turned back on only after that.
            testWindow?.Close();
            testWindow = new ScaledMetroWindow { Owner = Application.Current.MainWindow };
            testWindow.Closed += W_Closed;
            testWindow.Width = 240;
            testWindow.Height = 500;
            testWindow.WindowStyle = WindowStyle.ToolWindow;
            testWindow.Title = "Led test data editor";
            (DataContext as MatrixSettings).TestModeEnabled = true;

            testWindow.Content = new TestDataEditor { DataContext = DataContext };
            testWindow.Show();
        }

        private void W_Closed(object sender, EventArgs e)
        {
            testWindow = null;
            (DataContext as MatrixSettings).TestModeEnabled = false;
        }
    }
}
