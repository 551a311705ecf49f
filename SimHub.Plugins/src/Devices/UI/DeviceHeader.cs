/*
 * Header control for one configured device instance, whose buttons let the user rename it, change
 * or reset its picture, open its power settings, delete it, export its settings, save them as
 * defaults for new instances, or export it as a zipped device template. Handlers read the
 * DeviceInstance and Settings dependency properties, so these must be set before a button is used.
 * Template export first runs UpdateTemplateMetadata, which stores the edited preset on the
 * instance, and ExportDeviceTemplate then packs that preset, default settings and a picture into a
 * zip. ShowInExplorer calls shell32 to open a folder with the exported file selected.
 */
namespace SimHub.Plugins.Devices.UI;

using Microsoft.WindowsAPICodePack.Dialogs;
using Microsoft.Win32;
using SimHub.Plugins.Devices.Extensions;
using SimHub.Plugins.OutputPlugins.EditorControls;
using SimHub.Plugins.OutputPlugins.GraphicalDash.BitmapDisplay;
using SimHub.Plugins.Styles;
using SimHub.Plugins.UI;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using TaltaZa;
using TaltaZa.Extensions;
using TaltaZa.PngQuantitizer;

/// <summary>
/// Logique d'interaction pour DeviceHeader.xaml
/// </summary>
public partial class DeviceHeader : UserControl
{
    public static readonly DependencyProperty DeviceInstanceProperty = DependencyProperty.Register("DeviceInstance", typeof(DeviceInstance), typeof(DeviceHeader), new PropertyMetadata(null));
    public static readonly DependencyProperty SettingsProperty = DependencyProperty.Register("Settings", typeof(DevicesPluginSettings), typeof(DeviceHeader), new PropertyMetadata(null));
    public static readonly DependencyProperty CanDeleteDeviceProperty = DependencyProperty.Register("CanDeleteDevice", typeof(bool), typeof(DeviceHeader), new PropertyMetadata(true));
    public bool CanDeleteDevice
    {
        get { return (bool)GetValue(CanDeleteDeviceProperty); }
        set { SetValue(CanDeleteDeviceProperty, value); }
    }
    /// <summary>
    /// Raised only after the user confirmed and the device was removed from the settings and ended,
    /// passing the click's routed event args on.
    /// </summary>
    public event RoutedEventHandler DeviceDeleted;

    public DeviceHeader()
    {
        InitializeComponent();
    }

    public DeviceInstance DeviceInstance
    {
        get { return (DeviceInstance)GetValue(DeviceInstanceProperty); }
        set { SetValue(DeviceInstanceProperty, value); }
    }
    public DevicesPluginSettings Settings
    {
        get { return (DevicesPluginSettings)GetValue(SettingsProperty); }
        set { SetValue(SettingsProperty, value); }
    }

    /// <summary>
    /// Splits the path for the two-argument overload, e.g. "C:\Exports\a.shdevicetemplate" gives
    /// folder "C:\Exports" and file "a.shdevicetemplate".
    /// </summary>
    public static void ShowInExplorer(string filePath)
    {
        ShowInExplorer(Path.GetDirectoryName(filePath), Path.GetFileName(filePath));
    }

    /// <summary>
    /// Both names are turned into shell item ID lists; when the folder cannot be parsed nothing
    /// opens, and when only the file cannot be parsed the folder opens with the folder itself as
    /// the selected item.
    /// </summary>
    public static void ShowInExplorer(string folderPath, string file)
    {
        // The return value is ignored; a failed parse is detected by the ID list staying zero.
        SHParseDisplayName(folderPath, IntPtr.Zero, out IntPtr pidlFolder, 0, out var attributes);
        if (pidlFolder == IntPtr.Zero)
            return;

        SHParseDisplayName(Path.Combine(folderPath, file), IntPtr.Zero, out IntPtr pidlFile, 0, out attributes);

        // Open the folder with the files selected
        IntPtr[] folderItem;
        if (pidlFile == IntPtr.Zero)
        {
            folderItem = [pidlFolder];
        }
        else
        {
            folderItem = [pidlFile];
        }
        // The count passed must match the array length, here always 1.
        SHOpenFolderAndSelectItems(pidlFolder, (uint)folderItem.Length, folderItem, 0);

        // The shell allocates these ID lists with the COM task allocator, so FreeCoTaskMem is the
        // matching release; the file list is freed only when it was created.
        Marshal.FreeCoTaskMem(pidlFolder);
        if (pidlFile != IntPtr.Zero)
            Marshal.FreeCoTaskMem(pidlFile);
    }

    [DllImport("shell32.dll", SetLastError = true)]
    public static extern int SHOpenFolderAndSelectItems(
        IntPtr pidlFolder, uint cidl,
        [In, MarshalAs(UnmanagedType.LPArray)] IntPtr[] apidl, uint dwFlags);

    [DllImport("shell32.dll", SetLastError = true)]
    public static extern void SHParseDisplayName(
        [MarshalAs(UnmanagedType.LPWStr)] string name,
        IntPtr bindingContext, out IntPtr pidl, uint sfgaoIn, out uint psfgaoOut);

    /// <summary>
    /// Adds a new zip entry named fileName holding the raw bytes; the entry stream is disposed
    /// before the archive closes, which commits the entry.
    /// </summary>
    private static void AddBytesToZip(ZipArchive archive, byte[] content, string fileName)
    {
        using (var entryStream = archive.CreateEntry(fileName).Open())
        using (var contentStream = new MemoryStream(content))
        {
            contentStream.CopyTo(entryStream);
        }
    }

    /// <summary>
    /// Same as AddBytesToZip but serializes the object to a JSON string first and stores it UTF-8
    /// encoded.
    /// </summary>
    private static void AddJsonToZip(ZipArchive archive, object content, string fileName)
    {
        using (var entryStream = archive.CreateEntry(fileName).Open())
        using (var contentStream = new MemoryStream(Encoding.UTF8.GetBytes(JsonExtensions.ToJsonString(content, false))))
        {
            contentStream.CopyTo(entryStream);
        }
    }

    private async void changePicture_Click(object sender, RoutedEventArgs e)
    {
        // The instance is read before the dialog and the awaits, so the picture lands on the
        // device that was shown when the button was clicked.
        var device = DeviceInstance;
        var openFileDialog = new OpenFileDialog();
        openFileDialog.DefaultExt = ".*";
        openFileDialog.Filter = "All files|*.*";
        if (openFileDialog.ShowDialog() == true)
        {
            string fileName = openFileDialog.FileName;
            try
            {
                using (var fs = File.OpenRead(fileName))
                {
                    // The chosen file is fitted into a 512 by 512 box with transparent fill before
                    // being stored.
                    var res = Images.FitImage(512, 512, fs, System.Drawing.Color.Transparent);
                    try
                    {
                        // PNG quantization is tried first; if it throws, the user is told and the
                        // unquantized fitted image is stored instead, so the picture is still
                        // changed.
                        device.CustomPicture = WuQuantizer.OptimizetoPng(Images.ImageToByte(res));
                    }
                    catch (Exception optimizeException)
                    {
                        await SHMessageBox.Show("Cound not optimize picture." + optimizeException.ToString());
                        device.CustomPicture = Images.ImageToByte(res);
                    }
                }
            }
            catch (Exception ex)
            {
                // Reached when the file cannot be opened or fitted; the device picture is left
                // unchanged and the error is logged.
                await SHMessageBox.Show("Could not import the selected image, please try again with another image.");
                Logging.Current.Error(ex);
            }
        }
    }

    /// <summary>
    /// Removes the device from the saved list before ending its extensions and then the device
    /// itself; the log line still reads the descriptor after End.
    /// </summary>
    private void DeleteDevice(DeviceInstance device)
    {
        Settings.Devices.Remove(device);
        device.EndExtensions(PluginManager.Instance);
        device.End();
        Logging.Current.Info("Deleted device : " + device.MainDisplayName + " (" + device.DeviceDescriptor.Name + ", " + device.DeviceDescriptor.DeviceTypeID + ")");
    }

    private async void deleteDevice_Click(object sender, RoutedEventArgs e)
    {
        var device = DeviceInstance;
        if (device != null)
        {
            // Only OK deletes; Cancel or closing the box leaves the device and raises no event.
            if (await SHMessageBox.Show("Are you sure to want to delete this device ? All settings would be lost.", "Device delete", MessageBoxButton.OKCancel, MessageBoxImage.Question) == System.Windows.Forms.DialogResult.OK)
            {
                DeleteDevice(device);
                DeviceDeleted?.Invoke(this, e);
            }
        }
    }

    private void exportDevices_Click(object sender, RoutedEventArgs e)
    {
        var device = DeviceInstance;
        var saveFileDialog = new SaveFileDialog();
        saveFileDialog.Filter = "SimHub device settings (*.shdevice)|*.shdevice";
        if (saveFileDialog.ShowDialog() == true)
        {
            try
            {
                // Writes this single device's settings as one JSON .shdevice file; any failure is
                // logged and reported with a message box.
                JsonExtensions.ToJsonFile(ConverterExtensions.ToDeviceSaveSettings(device, false, false, null), saveFileDialog.FileName, false);
            }
            catch (Exception ex)
            {
                Logging.Current.Error(ex);
                MessageBox.Show("Could not export the device settings.");
            }
        }
    }

    /// <summary>
    /// Creates the target folder, then creates or overwrites the file as a zip with three entries:
    /// device.json (the last preset, cloned and stamped with the current time), defaults.json and
    /// picture.png. The stamped clone replaces the device's last preset, so each call restamps it.
    /// </summary>
    private void ExportDeviceTemplate(DeviceInstance device, string filename)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(filename));
        using (var fileStream = File.Open(filename, FileMode.Create))
        using (var archive = new ZipArchive(fileStream, ZipArchiveMode.Create, false))
        {
            StandardDevicePreset preset = device.LastStandardDevicePreset == null ? null : JsonExtensions.JsonClone<StandardDevicePreset>(device.LastStandardDevicePreset);
            preset.GeneratedAt = DateTime.Now;
            DeviceSaveSettings defaults = ConverterExtensions.ToDeviceSaveSettings(device, true, false, null);
            // The instance's own picture and name are cleared from the defaults; the picture
            // travels separately as picture.png.
            defaults.CustomPicture = null;
            defaults.CustomName = null;
            AddJsonToZip(archive, preset, "device.json");
            AddJsonToZip(archive, defaults, "defaults.json");
            // Standard descriptors supply their own icon; other devices fall back to the custom
            // picture checked by the click handler.
            AddBytesToZip(archive, (device.DeviceDescriptor as StandardDeviceDescriptor)?.GetIcon() ?? device.CustomPicture, "picture.png");
            device.LastStandardDevicePreset = preset;
        }
    }

    private async void exportDeviceTemplate_Click(object sender, RoutedEventArgs e)
    {
        var device = DeviceInstance;
        // Non-standard devices have no descriptor icon, so the custom picture becomes the template
        // picture and must exist and be large enough.
        if (!(device.DeviceDescriptor is StandardDeviceDescriptor))
        {
            if (device.CustomPicture == null)
            {
                MessageBox.Show("Custom picture is required, please set one first");
                return;
            }
            var picture = Images.ByteToImage(device.CustomPicture);
            // Rejected only when both sides are under 512, e.g. 600x300 passes while 511x511 is
            // refused.
            if (picture.PixelWidth < 512 && picture.PixelHeight < 512)
            {
                await SHMessageBox.Show("Custom picture must have at least one side (width or height) superior to 512px");
                return;
            }
        }

        bool? installPreset = await UpdateTemplateMetadata(device);
        // A null result means the metadata dialog was not confirmed, so nothing is exported.
        if (installPreset.HasValue)
        {
            var folderDialog = new CommonOpenFileDialog();
            folderDialog.IsFolderPicker = true;
            if (folderDialog.ShowDialog() == CommonFileDialogResult.Ok)
            {
                try
                {
                    // The file name comes from the preset that UpdateTemplateMetadata just stored
                    // on the device.
                    string fileName = device.LastStandardDevicePreset.GeneratedFileNameWithoutExtension + ".shdevicetemplate";
                    string exportPath = Path.Combine(folderDialog.FileName, fileName);
                    ExportDeviceTemplate(device, exportPath);
                    if (installPreset.Value)
                    {
                        // Installing writes a second copy under the relative user templates folder
                        // and refreshes descriptors so the new template is picked up; the refresh
                        // is skipped when no DevicesPlugin is returned.
                        ExportDeviceTemplate(device, "DevicesDefaults\\StandardDevicesTemplatesUser\\" + fileName);
                        PluginManager.Instance.GetPlugin<DevicesPlugin>()?.RefreshDescriptors();
                    }
                    try
                    {
                        // A failure to open Explorer is ignored because the file has already been
                        // written.
                        ShowInExplorer(exportPath);
                    }
                    catch
                    {
                    }
                }
                catch (Exception ex)
                {
                    // Export failures are only logged; the user gets no message.
                    Logging.Current.Error(ex.ToString());
                }
            }
        }
    }

    private void powerSettings_Click(object sender, RoutedEventArgs e)
    {
        var device = DeviceInstance;
        new GenericDeviceSettings { DeviceInstance = device }.ShowDialogWindow(this, null, DialogOptions.None);
    }

    private void renameDevices_Click(object sender, RoutedEventArgs e)
    {
        var device = DeviceInstance;
        // Empty names are allowed; the value is trimmed on OK, so input of only spaces becomes an
        // empty string.
        var nameInput = new SimpleNameInput("Device name") { Value = device.MainDisplayName, AllowEmptyName = true };
        nameInput.ShowDialogWindow(this, () =>
        {
            if (nameInput.DialogResult == System.Windows.Forms.DialogResult.OK)
            {
                // Applied in the callback once the dialog closes, and only when it closed with OK.
                device.CustomName = nameInput.Value.Trim();
            }
        }, DialogOptions.None);
    }

    private async void resetPicture_Click(object sender, RoutedEventArgs e)
    {
        if (await SHMessageBox.Show("Are you sure to want to reset this device picture ?", "Reset picture", MessageBoxButton.OKCancel, MessageBoxImage.Question) == System.Windows.Forms.DialogResult.OK)
        {
            // Setting null removes the stored custom picture of the instance shown at that moment.
            DeviceInstance.CustomPicture = null;
        }
    }

    /// <summary>
    /// Saves the current settings, with the dashboard options picked in the dialog, as defaults for
    /// new instances of this device type.
    /// </summary>
    private async void setAsDefaultSettings_Click(object sender, RoutedEventArgs e)
    {
        var device = DeviceInstance;
        var dialog = new DefaultSettingsExportDialog(device);
        if (await dialog.ShowDialogWindowAsync(this, DialogOptions.None, null, null) != System.Windows.Forms.DialogResult.OK)
        {
            return;
        }

        try
        {
            List<string> defaultSettingsPaths = device.DeviceDescriptor.GetDefaultSettingsPaths();
            // A null or empty path list both take the fallback branch, which names the file after
            // DeviceTypeID under the relative DevicesDefaults folder.
            if (defaultSettingsPaths != null && defaultSettingsPaths.Any())
            {
                foreach (string path in defaultSettingsPaths)
                {
                    JsonExtensions.ToJsonFile(ConverterExtensions.ToDeviceSaveSettings(device, false, true, dialog.ExportOptions), path, false);
                }
            }
            else
            {
                JsonExtensions.ToJsonFile(ConverterExtensions.ToDeviceSaveSettings(device, false, true, dialog.ExportOptions), "DevicesDefaults\\" + device.DeviceDescriptor.DeviceTypeID + ".shdevice", false);
                // The second copy is written only when that relative folder exists next to the
                // working directory.
                if (Directory.Exists("..\\..\\SimHubWPF\\DevicesDefaults"))
                {
                    JsonExtensions.ToJsonFile(ConverterExtensions.ToDeviceSaveSettings(device, false, true, dialog.ExportOptions), "..\\..\\SimHubWPF\\DevicesDefaults\\" + device.DeviceDescriptor.DeviceTypeID + ".shdevice", false);
                }
            }
            await SHMessageBox.Show("Default settings saved.");
        }
        catch (Exception ex)
        {
            // A failure stops any remaining writes, so paths written before it keep the new
            // defaults.
            Logging.Current.Error(ex);
            await SHMessageBox.Show("Could not save the default settings.");
        }
    }

    /// <summary>
    /// Builds the preset to edit: a clone of the descriptor's preset for standard devices,
    /// otherwise a clone of the last preset, otherwise a new "Generic" preset named after the
    /// device. It then stamps version, detection and inheritance data, shows ExportTemplateDialog,
    /// and returns its InstallPreset choice on OK or null otherwise.
    /// </summary>
    private async Task<bool?> UpdateTemplateMetadata(DeviceInstance device)
    {
        var standardDescriptor = device.DeviceDescriptor as StandardDeviceDescriptor;
        StandardDevicePreset devicePreset;
        if (standardDescriptor != null)
        {
            // Cloned so edits in the dialog do not change the descriptor's own preset.
            devicePreset = JsonExtensions.JsonClone<StandardDevicePreset>(standardDescriptor.StandardDevicePreset);
        }
        else
        {
            devicePreset = device.LastStandardDevicePreset == null ? null : JsonExtensions.JsonClone<StandardDevicePreset>(device.LastStandardDevicePreset);
            if (devicePreset == null)
            {
                devicePreset = new StandardDevicePreset();
                devicePreset.Brand = "Generic";
                devicePreset.MaximumInstances = device.DeviceDescriptor.MaximumInstances;
                devicePreset.Name = device.MainDisplayName;
            }
        }

        devicePreset.MinimumSimHubVersion = Configuration.SimHubVersion.GetVersionAsString();
        // The instance's own detection descriptor wins; the descriptor's first one is used only
        // when the instance returns null.
        devicePreset.DetectionDescriptor = device.GetDetectionDescriptor() ?? device.DeviceDescriptor.DetectionDescriptors.FirstOrDefault();
        // Keeps the root type across re-exports: a standard preset passes on its InheritedFrom,
        // and only when none is set does the current DeviceTypeID become the parent.
        devicePreset.InheritedFrom = (device.DeviceDescriptor as StandardDeviceDescriptor)?.StandardDevicePreset?.InheritedFrom ?? device.DeviceDescriptor.DeviceTypeID;

        var metadataDialog = new ExportTemplateDialog { StandardDevicePreset = devicePreset };
        var result = await metadataDialog.ShowDialogWindowAsync(this, DialogOptions.None, null, null);
        if (result == System.Windows.Forms.DialogResult.OK)
        {
            // Name and Brand are trimmed only when the dialog closed with OK.
            devicePreset.Name = devicePreset.Name.Trim();
            devicePreset.Brand = devicePreset.Brand.Trim();
        }
        // Stored even when the dialog was cancelled, so the next export starts from these edits.
        device.LastStandardDevicePreset = devicePreset;

        if (result == System.Windows.Forms.DialogResult.OK)
        {
            return metadataDialog.InstallPreset;
        }
        return null;
    }

    /// <summary>
    /// Code-built dialog content for the default-settings export; the dashboard checkboxes exist
    /// only for devices with a bitmap display instance.
    /// </summary>
    private sealed class DefaultSettingsExportDialog : SHDialogContentBase
    {
        private readonly CheckBox includeDashboardSettings;
        private readonly CheckBox includeDashboardPlaylists;

        public DefaultSettingsExportDialog(DeviceInstance device)
        {
            Title = "Save default settings";
            ShowOk = true;
            ShowCancel = true;

            var panel = new StackPanel { Width = 520, Margin = new Thickness(8) };
            panel.Children.Add(new TextBlock
            {
                Text = "The current device settings will be saved as the defaults for new instances.",
                TextWrapping = TextWrapping.Wrap,
                Margin = new Thickness(0, 0, 0, 12)
            });

            // The dashboard options are offered only if at least one of the device's instances is
            // a bitmap display device; otherwise both checkbox fields stay null.
            if (device.GetInstances().OfType<IBitmapDisplayDevice>().Any())
            {
                panel.Children.Add(new TextBlock
                {
                    Text = "Optional dashboard data",
                    FontWeight = FontWeights.DemiBold,
                    Margin = new Thickness(0, 0, 0, 4)
                });

                includeDashboardSettings = new CheckBox
                {
                    Content = "Include dashboard settings and profiles",
                    Margin = new Thickness(4),
                    IsChecked = false
                };
                panel.Children.Add(includeDashboardSettings);

                includeDashboardPlaylists = new CheckBox
                {
                    Content = "Include dashboard playlists, game/car assignments and shortcuts",
                    Margin = new Thickness(4),
                    IsChecked = false
                };
                panel.Children.Add(includeDashboardPlaylists);

                panel.Children.Add(new TextBlock
                {
                    Text = "Leave these options unchecked to keep the historical default export behavior.",
                    TextWrapping = TextWrapping.Wrap,
                    Opacity = 0.65,
                    Margin = new Thickness(4, 8, 4, 0)
                });
            }

            Content = panel;
        }

        public DeviceDefaultSettingsExportOptions ExportOptions
        {
            get
            {
                var options = new DeviceDefaultSettingsExportOptions();
                // When the checkboxes were not created, the null-conditional yields null and null
                // == true is false, so both options come back false.
                options.IncludeDashboardSettings = includeDashboardSettings?.IsChecked == true;
                options.IncludeDashboardPlaylists = includeDashboardPlaylists?.IsChecked == true;
                return options;
            }
        }
    }
}
