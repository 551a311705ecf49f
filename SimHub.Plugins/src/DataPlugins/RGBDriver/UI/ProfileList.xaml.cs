/*
 * Handles the profile toolbar of a control whose DataContext is expected to be a LedsSettings.
 * Loading opens the profile manager as a child window. Editing works on a JSON clone of the
 * current profile and copies back only name, game code and description on OK. The test-data button
 * keeps a single tool window open, and test mode is on only while that window lives.
 */
using MahApps.Metro.SimpleChildWindow;
using SimHub.Plugins.DataPlugins.RGBDriver.Settings;
using SimHub.Plugins.DataPlugins.RGBDriver.UI.Profiles;
using SimHub.Plugins.DataPlugins.RGBDriverCommon.UI;
using SimHub.Plugins.UI.Scaling;
using System;
using System.Windows;
using System.Windows.Controls;
using TaltaZa;

namespace SimHub.Plugins.DataPlugins.RGBDriver.UI
{
    /// <summary>
    /// Logique d'interaction pour ProfileList.xaml
    /// </summary>
    public partial class ProfileList : UserControl
    {
        /// <summary>
        /// Static, so it is shared by every ProfileList instance and at most one test window exists
        /// at a time.
        /// </summary>
        static ScaledMetroWindow testWindow;

        public ProfileList()
        {
            InitializeComponent();
        }

        #region Toolbar profiles

        private void LoadProfile_Click(object sender, RoutedEventArgs e)
        {
            ProfilesManager p = new ProfilesManager((this.DataContext) as LedsSettings);
            Configuration.ShowChildWindowEx(this, p);
        }

        private void EditProfile_Click(object sender, RoutedEventArgs e)
        {
            var settings = this.DataContext as LedsSettings;
            // A clone is edited so that cancelling leaves the current profile untouched; the three
            // fields are copied back only in the OK callback.
            var p = (this.DataContext as LedsSettings).CurrentProfile.JsonClone();

            ProfileProperties w = new ProfileProperties(p, settings);
            w.OK = () =>
            {
                settings.CurrentProfile.Name = p.Name;
                settings.CurrentProfile.GameCode = p.GameCode;
                settings.CurrentProfile.Description = p.Description;
            };
            Configuration.ShowChildWindowEx(this, w);
        }

        private void TestData_Click(object sender, RoutedEventArgs e)
        {
            // Closing raises Closed, which runs W_Closed and switches test mode off, before the
            // new window below switches it back on.
            if (testWindow != null)
                testWindow.Close();

            testWindow = new ScaledMetroWindow();
            testWindow.Owner = Application.Current.MainWindow;
            testWindow.Closed += W_Closed;
            testWindow.Width = 240;
            testWindow.Height = 500;
            testWindow.WindowStyle = WindowStyle.ToolWindow;
            testWindow.Title = "Led test data editor";
            (DataContext as LedsSettings).TestModeEnabled = true;
            testWindow.Content = new TestDataEditor() { DataContext = DataContext };

            testWindow.Show();
        }

        private void W_Closed(object sender, EventArgs e)
        {
            // Clearing the static reference lets the next click create a fresh window instead of
            // closing one that is already gone.
            testWindow = null;
            (DataContext as LedsSettings).TestModeEnabled = false;
        }

        #endregion
    }
}
