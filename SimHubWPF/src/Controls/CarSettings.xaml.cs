/*
 * Code-behind for a car settings panel whose DataContext is a CarManager. One handler asks for
 * confirmation and then removes every stored car customization. Another writes the cars that have
 * redline customizations as JSON files into a per-game folder and opens that folder.
 */
using GameReaderCommon.GameSettings.Car;
using SimHub.Plugins;
using SimHub.Plugins.Styles;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using TaltaZa;

namespace SimHubWPF.Controls
{

    public partial class CarSettings : UserControl
    {
        public CarSettings()
        {
            InitializeComponent();

        }



        private void SHLinkButton_Click(object sender, RoutedEventArgs e)
        {
        }

        private async void buttonForgetAllCars_Click(object sender, RoutedEventArgs e)
        {
            if (await SHMessageBox.Show("Are you sure you want to delete all your customizations ? This operation can't be reverted.", "Confirm delete", System.Windows.MessageBoxButton.OKCancel, System.Windows.MessageBoxImage.Question) == System.Windows.Forms.DialogResult.OK)
            {
                // ToList takes a snapshot, so the loop does not walk the live collection while
                // RemoveCar is being called on its entries.
                foreach (var c in (DataContext as CarManager).GameSettings.CarSettings.ToList())
                {
                    (DataContext as CarManager).RemoveCar(c);
                }
            }
        }

        private void buttonExportAsDefaults_click(object sender, RoutedEventArgs e)
        {
            var cm = (DataContext as CarManager);
            // For example, the folder is Documents\SimHub\DefaultCarSettings\<GameName>;
            // CreateDirectory does nothing if the folder already exists.
            var folder = Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal), "SimHub", "DefaultCarSettings", cm.GameName);
            System.IO.Directory.CreateDirectory(folder);

            foreach (var c in cm.GameSettings.CarSettings.ToList())
            {
                // Only cars with a per-gear redline or an overridden redline are exported; all
                // others are skipped.
                if (c.EnablePerGearRedline || c.OverrideRedline)
                {                                    
                    var filename = GameReaderCommon.GameSettings.Car.CarSettings.CarFileName(c.CarId, c.CarModel);
                    GameReaderCommon.GameSettings.Car.CarSettings clone = c.JsonClone();
                    // MaxGears is set to 0 on the JsonClone result, so every exported file carries
                    // a gear count of 0.
                    clone.MaxGears = 0;
                    clone.ToJsonFile(Path.Combine(folder, filename), false);
                }
            }

            // Passing a folder path to Process.Start opens the folder in the shell's file browser.
            Process.Start(folder);
        }


    }
}
