/*
 * A WPF dialog for editing a motion device's controller output and geometry, bound to the device
 * through the MotionDevice dependency property. Most button handlers hand the work to MotionDevice
 * or its Output. The rest export or import JSON files: a .shmotionoutput file holds geometry and
 * output together, and a .shmotiongeometry file holds geometry only. Imports and resets replace
 * nothing until the user answers Yes. Every handler reads MotionDevice without a null check, so
 * the host must set it before the dialog is used.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using Microsoft.Win32;
using Simhub.Plugins.Motion.Settings;
using SimHub.Plugins.FileDialogs;
using SimHub.Plugins.Motion.Geometry;
using SimHub.Plugins.Motion.Outputs.ControllersAggregator;
using SimHub.Plugins.Styles;
using SimHub.Plugins.Motion.Contracts;
using SimHub.Plugins.UI;
using TaltaZa;

namespace SimHub.Plugins.Motion.UI
{
    public partial class OutputSettingsDialog : SHDialogContentBase
    {
        public OutputSettingsDialog()
        {
            InitializeComponent();
            // Turns on the base dialog's OK button, whose result comes from OkAsync below.
            ShowOk = true;
        }

        /// <summary>
        /// Registered as a dependency property so XAML bindings can reach the device. It defaults
        /// to null until the host assigns it.
        /// </summary>
        public static readonly DependencyProperty MotionDeviceProperty = DependencyProperty.Register(
          "MotionDevice",
          typeof(MotionDevice),
          typeof(OutputSettingsDialog),
          new PropertyMetadata(null));

        public MotionDevice MotionDevice
        {
            get => (MotionDevice)GetValue(MotionDeviceProperty);
            set => SetValue(MotionDeviceProperty, value);
        }

        private async void disableOutput_Click(object sender, RoutedEventArgs e)
        {
            await MotionDevice.Disable(this);
        }

        private async void configureBasics_Click(object sender, RoutedEventArgs e)
        {
            await MotionDevice.ConfigureKinds(this);
        }

        private void exportSettings_Click(object sender, RoutedEventArgs e)
        {
            var dlg = new SHSaveFileDialog("MotionOutputSettingExport", Environment.SpecialFolder.Personal, new string[] { "SimHub" })
            {
                Filter = "Motion Output Setting (*.shmotionoutput)|*.shmotionoutput"
            };
            // ShowDialog returns a nullable bool, so comparing it to true treats both false and
            // null as a cancel.
            if (dlg.ShowDialog() == true)
            {
                // Captures the device's current Geometry and Output objects as they are at the
                // moment of export.
                var settings = new MotionOutputSettings { Geometry = MotionDevice.Geometry, Output = MotionDevice.Output };
                settings.ToJsonFile(dlg.FileName, false);
            }
        }

        private async void importSettings_Click(object sender, RoutedEventArgs e)
        {
            var dlg = new SHOpenFileDialog("MotionOutputSettingExport", Environment.SpecialFolder.Personal, new string[] { "SimHub" })
            {
                Filter = "Motion Output Setting (*.shmotionoutput)|*.shmotionoutput"
            };
            if (dlg.ShowDialog() == true)
            {
                // The null checks below cover a file that is unreadable or lacks a part. In that
                // case the handler returns with no change and no message.
                var settings = JsonExtensions.FromJsonFileOrDefault<MotionOutputSettings>(dlg.FileName);
                if (settings != null && settings.Output != null && settings.Geometry != null)
                {
                    if (await SHMessageBox.Show(
                      "Do you want to replace your existing geometry and controller settings ? (motion effects profiles won't be changed)",
                      "Import output settings", MessageBoxButton.YesNo, MessageBoxImage.Question) == System.Windows.Forms.DialogResult.Yes)
                    {
                        MotionDevice.Geometry = settings.Geometry;
                        // The import only accepts an aggregator output. Any other output type in
                        // the file makes this cast throw an InvalidCastException.
                        MotionDevice.Output = (ControllersAggregatorOutput)settings.Output;
                    }
                }
            }
        }

        private async void ResetOutputSettings_Click(object sender, RoutedEventArgs e)
        {
            if (await SHMessageBox.Show("Do you want to reset your existing output settings ? (motion effects profiles and geometry won't be changed)",
              "Reset output settings", MessageBoxButton.YesNo, MessageBoxImage.Question) == System.Windows.Forms.DialogResult.Yes)
            {
                MotionDevice.ResetOutputSettings();
            }
        }

        private async void ResetGeometrySettings_Click(object sender, RoutedEventArgs e)
        {
            if (await SHMessageBox.Show("Do you want to reset your existing geometry settings ? (motion effects profiles and output won't be changed)",
              "Reset geometry settings", MessageBoxButton.YesNo, MessageBoxImage.Question) == System.Windows.Forms.DialogResult.Yes)
            {
                MotionDevice.ResetGeometrySettings();
            }
        }

        private async void ChangeGeometry_Click(object sender, RoutedEventArgs e)
        {
            // Hides this dialog while the geometry editor runs. The finally block shows it again
            // even if ConfigureGeometry throws.
            Dialog.Visibility = Visibility.Hidden;
            try
            {
                await MotionDevice.ConfigureGeometry(this);
            }
            finally
            {
                Dialog.Visibility = Visibility.Visible;
            }
        }

        private void ExportGeometry_Click(object sender, RoutedEventArgs e)
        {
            var dlg = new SHSaveFileDialog("MotionOutputSettingExport", Environment.SpecialFolder.Personal, new string[] { "SimHub" })
            {
                // This uses the same remembered-location key as the output export, but the filter
                // limits files to the geometry extension.
                Filter = "Motion Output Setting (*.shmotiongeometry)|*.shmotiongeometry"
            };
            if (dlg.ShowDialog() == true)
            {
                var settings = new MotionGeometrySettings { Geometry = MotionDevice.Geometry };
                settings.ToJsonFile(dlg.FileName, false);
            }
        }

        private async void ImportGeometry_Click(object sender, RoutedEventArgs e)
        {
            var dlg = new SHOpenFileDialog("MotionOutputSettingExport", Environment.SpecialFolder.Personal, new string[] { "SimHub" })
            {
                Filter = "Motion Output Setting (*.shmotiongeometry)|*.shmotiongeometry"
            };
            if (dlg.ShowDialog() == true)
            {
                var settings = JsonExtensions.FromJsonFileOrDefault<MotionGeometrySettings>(dlg.FileName);
                if (settings != null && settings.Geometry != null)
                {
                    if (await SHMessageBox.Show("Do you want to replace your existing geometry settings ? (motion effects profiles won't be changed)",
                          "Import geometry settings", MessageBoxButton.YesNo, MessageBoxImage.Question) == System.Windows.Forms.DialogResult.Yes)
                    {
                        // ResetSetupWarnings is called after the assignment, so it acts on the
                        // imported geometry, not the one it replaced.
                        MotionDevice.Geometry = settings.Geometry;
                        (MotionDevice.Geometry).ResetSetupWarnings();
                    }
                }
            }
        }

        /// <summary>
        /// Wraps the current output in a new aggregator. If AddController returns false, the device
        /// is left untouched. If it returns true, the aggregator becomes the device output, and the
        /// previous output is inserted at index 0 of AggregatedOutputs, enabled. For example, a
        /// device driving controller A ends up with an aggregator whose first entry is A.
        /// </summary>
        private async void AddOutput_Click(object sender, RoutedEventArgs e)
        {
            var aggregator = new ControllersAggregatorOutput();
            if (await aggregator.AddController(this))
            {
                var output = MotionDevice.Output;
                MotionDevice.Output = aggregator;
                aggregator.AggregatedOutputs.Insert(0, new AggregatedOutput { Output = output, IsEnabled = true });
            }
        }

        /// <summary>
        /// Returns the result of the output's own configuration check, so a false check keeps the
        /// dialog from accepting OK.
        /// </summary>
        public override async Task<bool> OkAsync()
        {
            return await MotionDevice.Output.CheckConfiguration(this);
        }

        private void ExportOutputSettings_Click(object sender, RoutedEventArgs e)
        {
            // Exports only the output's own settings through its ExportToFile. In contrast,
            // exportSettings_Click also bundles the geometry.
            MotionDevice.Output.ExportToFile();
        }

        private async void ImportOutputSettings_Click(object sender, RoutedEventArgs e)
        {
            await MotionDevice.ImportControllers(this);
        }

        private async void RenameOutput_Click(object sender, RoutedEventArgs e)
        {
            await MotionDevice.Output.Rename(this);
        }
    }
}
