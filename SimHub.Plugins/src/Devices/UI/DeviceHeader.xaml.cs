using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
#if BLUETOOTH_DEVICES // namespaces that no file declares; nothing in this file uses them
using SimHub.Plugins.Devices.Bluetooth;
using SimHub.Plugins.Devices.Bluetooth.SerialOverBluetooth;
#endif
using SimHub.Plugins.Styles;
using SimHub.Plugins.UI;
using TaltaZa;
using TaltaZa.Extensions;
using TaltaZa.PngQuantitizer;
using SimHub.Plugins.OutputPlugins.EditorControls;
using SimHub.Plugins.Devices.Extensions;
using System.IO.Compression;
using System.IO;
using Microsoft.WindowsAPICodePack.Dialogs;

namespace SimHub.Plugins.Devices.UI
{
    /// <summary>
    /// Logique d'interaction pour DeviceHeader.xaml
    /// </summary>
    public partial class DeviceHeader : UserControl
    {

        public static readonly DependencyProperty DeviceInstanceProperty = DependencyProperty.Register(
nameof(DeviceInstance), typeof(DeviceInstance), typeof(DeviceHeader), new PropertyMetadata(null));

        public static readonly DependencyProperty SettingsProperty = DependencyProperty.Register(
nameof(Settings), typeof(DevicesPluginSettings), typeof(DeviceHeader), new PropertyMetadata(null));

        public static readonly DependencyProperty CanDeleteDeviceProperty = DependencyProperty.Register(
  nameof(CanDeleteDevice), typeof(bool), typeof(DeviceHeader), new PropertyMetadata(true));


        public bool CanDeleteDevice
        {
            get { return (bool)GetValue(CanDeleteDeviceProperty); }
            set { SetValue(CanDeleteDeviceProperty, value); }
        }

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

        [DllImport("shell32.dll", SetLastError = true)]
        public static extern int SHOpenFolderAndSelectItems(IntPtr pidlFolder, uint cidl, [In, MarshalAs(UnmanagedType.LPArray)] IntPtr[] apidl, uint dwFlags);

        [DllImport("shell32.dll", SetLastError = true)]
        public static extern void SHParseDisplayName([MarshalAs(UnmanagedType.LPWStr)] string name, IntPtr bindingContext, [Out] out IntPtr pidl, uint sfgaoIn, [Out] out uint psfgaoOut);

        public static void ShowInExplorer(string filePath)
        {
            // Splits a full path into folder and file name for the overload below.
            ShowInExplorer(Path.GetDirectoryName(filePath), Path.GetFileName(filePath));
        }

        /// <summary>
        /// Resolves the folder and the file to shell item IDs so Explorer opens the folder with the
        /// file selected. If the folder cannot be parsed nothing happens; if only the file fails,
        /// the folder itself is passed as the selection.
        /// </summary>
        public static void ShowInExplorer(string folderPath, string file)
        {
            SHParseDisplayName(folderPath, IntPtr.Zero, out IntPtr folder, 0, out uint _);
            if (folder == IntPtr.Zero)
            {
                return;
            }
            SHParseDisplayName(Path.Combine(folderPath, file), IntPtr.Zero, out IntPtr fileItem, 0, out uint _);
            // Falls back to selecting the folder so the array passed to the shell is never empty.
            IntPtr[] selection = (fileItem != IntPtr.Zero) ? (new IntPtr[] { fileItem }) : (new IntPtr[] { folder });
            SHOpenFolderAndSelectItems(folder, (uint)selection.Length, selection, 0);
            // Both PIDLs are allocated by the shell and must be released with the COM task
            // allocator, the file one only when it was obtained.
            Marshal.FreeCoTaskMem(folder);
            if (fileItem != IntPtr.Zero)
            {
                Marshal.FreeCoTaskMem(fileItem);
            }
        }

        private async void changePicture_Click(object sender, RoutedEventArgs e)
        {

            var device = DeviceInstance;

            var dlg = new Microsoft.Win32.OpenFileDialog();
            dlg.DefaultExt = ".*";
            dlg.Filter = "All files|*.*";


            var result = dlg.ShowDialog();
            if (result == true)
            {
                string filename = dlg.FileName;

                try
                {
                   
                    using (var fs = File.OpenRead(filename))
                    {
                        // Scales the image to fit within 512x512 with a transparent background
                        // before storing it.
                        var imageScaled = Images.FitImage(512, 512, fs, System.Drawing.Color.Transparent);

                        try
                        {
                            // If PNG optimization fails, the scaled image is kept unoptimized so
                            // the import still succeeds.
                            device.CustomPicture = WuQuantizer.OptimizetoPng(imageScaled.ImageToByte());
                        }
                        catch (Exception ex)
                        {
                            await Styles.SHMessageBox.Show("Cound not optimize picture." + ex.ToString());
                            device.CustomPicture = imageScaled.ImageToByte();
                        }
                    }
                }
                catch (Exception ex)
                {
                    await Styles.SHMessageBox.Show("Could not import the selected image, please try again with another image.");
                    Logging.Current.Error(ex);
                }
            
            }
        }

        /// <summary>
        /// The device is removed from settings before its extensions and the device itself are
        /// ended.
        /// </summary>
        private void DeleteDevice(DeviceInstance device)
        {
            Settings.Devices.Remove(device);
            device.EndExtensions(PluginManager.Instance);
            device.End();
            Logging.Current.Info($"Deleted device : {device.MainDisplayName} ({device.DeviceDescriptor.Name}, {device.DeviceDescriptor.DeviceTypeID})");
        }

        private async void deleteDevice_Click(object sender, RoutedEventArgs e)
        {
            var device = DeviceInstance;
            if (device == null)
            {
                return;
            }
            if (await Styles.SHMessageBox.Show("Are you sure to want to delete this device ? All settings would be lost.", "Device delete", MessageBoxButton.OKCancel, MessageBoxImage.Question) == System.Windows.Forms.DialogResult.OK)
            {
                DeleteDevice(device);
                DeviceDeleted?.Invoke(this, e);
            }
        }

        private void exportDevices_Click(object sender, RoutedEventArgs e)
        {
            var inst = DeviceInstance;

            var dlg = new Microsoft.Win32.SaveFileDialog();
            dlg.Filter = "SimHub device settings (*.shdevice)|*.shdevice";

            var result = dlg.ShowDialog();
            if (result == true)
            {
                try
                {
                    inst.ToDeviceSaveSettings(false, false)
                        .ToJsonFile(dlg.FileName, false);
                }
                catch (Exception ex)
                {
                    Logging.Current.Error(ex);
                    System.Windows.MessageBox.Show("Could not export device settings.");
                }
            }
        }

        private void ExportDeviceTemplate(DeviceInstance device, string filename)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(filename));

            using (var fs = File.Open(filename, FileMode.Create))
            using (var archive = new ZipArchive(fs, ZipArchiveMode.Create, false))
            {
                // Works on a clone so the stored preset is replaced only after the archive entries
                // are written; it is assigned back with the fresh GeneratedAt at the end.
                StandardDevicePreset newPreset = device.LastStandardDevicePreset?.JsonClone();
                newPreset.GeneratedAt = DateTime.Now;
                
                // The per-device picture and name are cleared so the template only carries shared
                // defaults.
                DeviceSaveSettings settings = device.ToDeviceSaveSettings(true, false);
                settings.CustomPicture = null;
                settings.CustomName = null;
                
                AddJsonToZip(archive, newPreset, "device.json");
                AddJsonToZip(archive, settings, "defaults.json");
                // The descriptor icon wins over the custom picture; for other devices the export
                // handler has already required a custom picture.
                AddBytesToZip(archive, ((device.DeviceDescriptor as StandardDeviceDescriptor)?.GetIcon() ?? device.CustomPicture), "picture.png");

                device.LastStandardDevicePreset = newPreset;
            }
        }
        
        private static void AddBytesToZip(ZipArchive archive, byte[] content, string fileName)
        {
            using (var entryStream = archive.CreateEntry(fileName).Open())
            using (var stream = new MemoryStream(content))
            {
                stream.CopyTo(entryStream);
            }
        }

        private static void AddJsonToZip(ZipArchive archive, object content, string fileName)
        {
            using (var entryStream = archive.CreateEntry(fileName).Open())
            using (var stream = new MemoryStream(Encoding.UTF8.GetBytes(content.ToJson(false))))
            {
                stream.CopyTo(entryStream);
            }
        }

        private async void exportDeviceTemplate_Click(object sender, RoutedEventArgs e)
        {
            var device = DeviceInstance;
            // Devices without a standard descriptor have no built-in icon, so their custom picture
            // becomes the template picture and must exist. At least one side must reach 512 px: a
            // 600x300 picture passes, 400x400 is rejected.
            if (!(device.DeviceDescriptor is StandardDeviceDescriptor))
            {
                if (device.CustomPicture == null)
                {
                    System.Windows.MessageBox.Show("Custom picture is required, please set one first");
                    return;
                }

                var image = device.CustomPicture.ByteToImage();
                if (image.PixelWidth < 512 && image.PixelHeight < 512)
                {
                    await Styles.SHMessageBox.Show(
                        "Custom picture must have at least one side (width or height) superior to 512px");
                    return;
                }
            }

            // null means the metadata dialog was cancelled; true also installs the template
            // locally.
            var installAsPreset = await UpdateTemplateMetadata(device);
            if (!installAsPreset.HasValue)
            {
                return;
            }

            var directoryPicker = new CommonOpenFileDialog();

            directoryPicker.IsFolderPicker = true;

            var dialogResult = directoryPicker.ShowDialog();

            if (dialogResult == CommonFileDialogResult.Ok)
            {
                try
                {
                    // The file name comes from the preset that UpdateTemplateMetadata has just
                    // stored on the device, so this must run after that call.
                    var filename = device.LastStandardDevicePreset.GeneratedFileNameWithoutExtension + ".shdevicetemplate";
                    var fullName = Path.Combine(directoryPicker.FileName, filename);

                    ExportDeviceTemplate(device, fullName);

                    if (installAsPreset == true)
                    {
                        // Writing a second copy into the user templates folder and then refreshing
                        // descriptors makes the new template show up as an installable device.
                        ExportDeviceTemplate(device, "DevicesDefaults\\StandardDevicesTemplatesUser\\" + filename);
                        PluginManager.Instance.GetPlugin<DevicesPlugin>()?.RefreshDescriptors();
                    }

                    // Failing to open Explorer must not be reported as a failed export, so its
                    // errors are swallowed separately.
                    try
                    {
                        ShowInExplorer(fullName);
                    }
                    catch { }
                    
                }
                catch (Exception ex)
                {
                    Logging.Current.Error(ex.ToString());
                }
            }
            
        }

        private void powerSettings_Click(object sender, RoutedEventArgs e)
        {
            var device = DeviceInstance;

            new GenericDeviceSettings()
            {
                DeviceInstance = device
            }.ShowDialogWindow(this);
        }

        private void renameDevices_Click(object sender, RoutedEventArgs e)
        {
            var sdn = DeviceInstance;

            var dn = new SimpleNameInput("Device name")
            {
                Value = sdn.MainDisplayName,
                AllowEmptyName = true, 
            };

            dn.ShowDialogWindow(this, () =>
            {
                if (dn.DialogResult == System.Windows.Forms.DialogResult.OK)
                {
                    // Empty names are allowed, and the value is trimmed before being stored.
                    sdn.CustomName = dn.Value.Trim();
                }
            });
        }

        private async void resetPicture_Click(object sender, RoutedEventArgs e)
        {
            if (await Styles.SHMessageBox.Show("Are you sure to want to reset this device picture ?", "Reset picture", MessageBoxButton.OKCancel, MessageBoxImage.Question) == System.Windows.Forms.DialogResult.OK)
            {
                DeviceInstance.CustomPicture = null;
            }
        }

        private async void setAsDefaultSettings_Click(object sender, RoutedEventArgs e)
        {
            if (await Styles.SHMessageBox.Show("Do you want to save the default settings for this device ?", "Save default settings", MessageBoxButton.YesNo, MessageBoxImage.Question) == System.Windows.Forms.DialogResult.Yes)
            {
                try
                {
                    var device = DeviceInstance;

                    // Descriptors that give explicit default paths get settings written to each of
                    // them; otherwise settings go to DevicesDefaults named by the device type ID.
                    var deviceDefaultSettingsPaths = device.DeviceDescriptor.GetDefaultSettingsPaths();
                    if (deviceDefaultSettingsPaths != null && deviceDefaultSettingsPaths.Any())
                    {
                        foreach (var deviceDefaultSettingsPath in deviceDefaultSettingsPaths)
                        {
                            device.ToDeviceSaveSettings(false, true)
                                .ToJsonFile(deviceDefaultSettingsPath, false);
                        }
                    }
                    else
                    {
                        device.ToDeviceSaveSettings(false, false)
                            .ToJsonFile("DevicesDefaults\\" + device.DeviceDescriptor.DeviceTypeID + ".shdevice", false);
                        // Also written to the relative SimHubWPF folder whenever that directory
                        // exists.
                        if (Directory.Exists("..\\..\\SimHubWPF\\DevicesDefaults"))
                        {
                            device.ToDeviceSaveSettings(false, true)
                                .ToJsonFile("..\\..\\SimHubWPF\\DevicesDefaults\\" + device.DeviceDescriptor.DeviceTypeID + ".shdevice", false);
                        }
                    }
                    await Styles.SHMessageBox.Show("Default settings saved.");
                }
                catch (Exception ex)
                {
                    Logging.Current.Error(ex);
                    await Styles.SHMessageBox.Show("Could not save default settings.");
                }
            }
        }

        private async Task<bool?> UpdateTemplateMetadata(DeviceInstance device)
        {
            // Preset source order: the standard descriptor's own preset, then the last preset used
            // for this device, then a new generic preset built from the device's name and instance
            // limit. Each is cloned so the dialog edits never touch the source.
            var devicePreset = ((device.DeviceDescriptor as StandardDeviceDescriptor)?
                                   .StandardDevicePreset
                                   .JsonClone() 
                               ?? device.LastStandardDevicePreset?.JsonClone())
                               ?? new StandardDevicePreset
                               {
                                   Brand = "Generic",
                                   MaximumInstances = device.DeviceDescriptor.MaximumInstances,
                                   Name = device.MainDisplayName,
                               };

            devicePreset.MinimumSimHubVersion = Configuration.SimHubVersion.GetVersionAsString();
            // The detection descriptor of the live device is preferred over the descriptor's first
            // declared one.
            devicePreset.DetectionDescriptor = device.GetDetectionDescriptor() ?? device.DeviceDescriptor.DetectionDescriptors.FirstOrDefault();
            // Keeps the root type of an already inherited preset, otherwise this device's type ID.
            devicePreset.InheritedFrom = ((device.DeviceDescriptor as StandardDeviceDescriptor)?.StandardDevicePreset
                                         ?.InheritedFrom ?? device.DeviceDescriptor.DeviceTypeID);
                
            var metadataDialog = new ExportTemplateDialog
            {
                StandardDevicePreset = devicePreset
            };

            var showDialogWindow = await metadataDialog.ShowDialogWindowAsync(this, DialogOptions.None);

            if (showDialogWindow == System.Windows.Forms.DialogResult.OK)
            {
                devicePreset.Name = devicePreset.Name.Trim();
                devicePreset.Brand = devicePreset.Brand.Trim();
            }
            // The preset is stored even when the dialog is cancelled; names are trimmed only on
            // OK.
            device.LastStandardDevicePreset = devicePreset;

            return showDialogWindow == System.Windows.Forms.DialogResult.OK ? metadataDialog.InstallPreset : null;
        }
    }
}
