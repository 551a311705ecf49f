/*
 * A button that opens a small tool window for editing LED test data, with test mode switched on
 * for as long as that window stays open.
 */
using System.Windows;
using System.Windows.Controls;

using SimHub.Plugins.DataPlugins.RGBDriverCommon.Settings;
using SimHub.Plugins.UI;

namespace SimHub.Plugins.DataPlugins.RGBDriverCommon.UI
{
    /// <summary>
    /// Logique d'interaction pour TestDataButton.xaml
    /// </summary>
    public partial class TestDataButton : UserControl
    {
        /// <summary>
        /// Static, so all instances of the button share one window and at most one is open at a
        /// time.
        /// </summary>
        private static SHMetroWindow testWindow;
        public TestDataButton()
        {
            InitializeComponent();
        }

        private void TestData_Click(object sender, RoutedEventArgs e)
        {
            // Closing the previous window first runs its Closed handler, which turns test mode
            // off. Only after that does the code below turn it back on, so the final state is on.
            testWindow?.Close();
            testWindow = new SHMetroWindow();
            testWindow.Owner = Window.GetWindow(this);
            testWindow.Width = 240;
            testWindow.Height = 500;
            testWindow.WindowStyle = WindowStyle.ToolWindow;
            testWindow.Title = "Led test data editor";
            // The DataContext must implement IRGBSettings, otherwise the next line throws a
            // NullReferenceException.
            IRGBSettings rGBSettings = DataContext as IRGBSettings;
            rGBSettings.TestModeEnabled = true;

            testWindow.Content = new TestDataEditor() { DataContext = DataContext };
            testWindow.Closed += new System.EventHandler((s, e2) =>
            {
                rGBSettings.TestModeEnabled = false;
            });

            testWindow.Show();
        }
    }
}
