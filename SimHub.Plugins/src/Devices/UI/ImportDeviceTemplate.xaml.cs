using System.IO;
using System.Windows;
using SimHub.Plugins.Devices.Registry;

namespace SimHub.Plugins.Devices.UI
{
    /// <summary>
    /// Shows the device template of a .shdevicetemplate file and, on Import, installs it (when asked) into the user
    /// templates folder, as the device header's template export does.
    /// </summary>
    public partial class ImportDeviceTemplate : Window
    {
        private readonly string filePath;
        private readonly bool installPreset;

        public ImportDeviceTemplate(string filePath, bool installPreset)
        {
            InitializeComponent();
            this.filePath = filePath;
            this.installPreset = installPreset;
            // Reading the header fails here on a file that is no template, before anything is copied.
            templateName.Text = new StandardDeviceDescriptor(filePath, true).Name;
        }

        private void Import_Click(object sender, RoutedEventArgs e)
        {
            if (installPreset)
            {
                Directory.CreateDirectory(StandardDevicesRegistryThirdParty.UserTemplatesDir);
                File.Copy(filePath, Path.Combine(StandardDevicesRegistryThirdParty.UserTemplatesDir, Path.GetFileName(filePath)), true);
            }
            DialogResult = true;
        }
    }
}
