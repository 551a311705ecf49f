/*
 * Code-behind for the firmware builder window. It edits a StandardFirmwareSettings object, saves
 * and loads it as JSON, and turns it into a compiled hex file that is either uploaded through
 * FirmwareUploader or zipped for export. Build drives the whole pipeline: it saves the settings,
 * generates the sketch with FimwareBuilder, gets the Arduino IDE through GetCompiler, writes board
 * definitions with FirmwareCompiler, compiles, and then hands off the bytes. FileName is the state
 * shared by the save, save-as, open and build handlers. The shared ComportScanner is suspended
 * while the window is open.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

using Microsoft.Win32;
using SerialDash;
using TaltaZa;

using SimHub.Plugins.Devices.StandardFirmwareBuilder.Diagnostic;
using SimHub.Plugins.Styles;
using SimHub.Plugins.UI;
using SimHub.PackageManager;

namespace SimHub.Plugins.Devices.StandardFirmwareBuilder
{
    /// <summary>
    /// Logique d'interaction pour FirmwareBuilder.xaml
    /// </summary>
    public partial class FirmwareBuilder
    {
        public static readonly DependencyProperty FileNameProperty = DependencyProperty.Register("FileName", typeof(string), typeof(FirmwareBuilder), new PropertyMetadata(null, null));


        public static readonly DependencyProperty StandardFirmwareSettingsProperty = DependencyProperty.Register("StandardFirmwareSettings", typeof(StandardFirmwareSettings), typeof(FirmwareBuilder), new PropertyMetadata(null, null));
        public static readonly DependencyProperty CompilingProperty = DependencyProperty.Register("Compiling", typeof(bool), typeof(FirmwareBuilder), new PropertyMetadata(false));

        public static void ShowBuilder()
        {
            // Only one builder window is kept. If one is already open, it is restored (for example
            // from minimized) and shown again instead of creating a second.
            var builder = Application.Current.Windows.OfType<FirmwareBuilder>().FirstOrDefault();
            if (builder != null)
            {
                SystemCommands.RestoreWindow(builder);
                builder.Show();
                return;
            }

            // Making the main window the owner means the builder minimizes and closes along with
            // it.
            new FirmwareBuilder() {  Owner = Application.Current.MainWindow }.Show();
        }
        
        public FirmwareBuilder()
        {
            InitializeComponent();
            // Each new window starts with default settings until Open_Click replaces them.
            StandardFirmwareSettings = new StandardFirmwareSettings();

            Loaded += FirmwareBuilder_Loaded;
            Closed += FirmwareBuilder_Closed;
        }

        private void FirmwareBuilder_Closed(object sender, EventArgs e)
        {
            ComportScanner.Instance.Suspend = false;
        }

        private void FirmwareBuilder_Loaded(object sender, RoutedEventArgs e)
        {
            // Suspend is set on Loaded and cleared on Closed, so the scanner stays paused for as
            // long as the window is open.
            ComportScanner.Instance.Suspend = true;
        }

        public StandardFirmwareSettings StandardFirmwareSettings
        {
            get => (StandardFirmwareSettings)GetValue(StandardFirmwareSettingsProperty);
            set => SetValue(StandardFirmwareSettingsProperty, value);
        }

        public string FileName
        {
            get => (string)GetValue(FileNameProperty);
            set => SetValue(FileNameProperty, value);
        }


        private async void buildAndFlash_Click(object sender, RoutedEventArgs e)
        {
            await this.Build(sender, e, false);
        }

        public bool Compiling
        {
            get => (bool)GetValue(CompilingProperty);
            set => SetValue(CompilingProperty, value);
        }

        private async Task Build(object sender, RoutedEventArgs e, bool export)
        {
            // The user must confirm first because Build saves the settings file as a side effect.
            // Any answer other than OK stops before anything is written.
            var result = await SHMessageBox.Show("Settings will be saved before upload","Flash", System.Windows.MessageBoxButton.OKCancel, System.Windows.MessageBoxImage.Information);
            if (result != System.Windows.Forms.DialogResult.OK)
            {
                return;
            }

            // Compiling stays true until the finally block, which also runs on every early return
            // and on errors.
            Compiling = true;
            
            try
            {
                Save_Click(sender, e);

                // Save_Click falls back to the save-as dialog when no file is known. If the user
                // cancels that dialog, FileName stays null and the build stops here.
                if (FileName is null)
                {
                    return;
                }

                // Generates into a new Temp\Build<guid> folder, so each build leaves its own
                // directory holding the sketch, log and outputs.
                var firmware = new FimwareBuilder(StandardFirmwareSettings);
                    firmware.Generate();

                // Null means the Arduino IDE package could not be installed, and the build stops
                // without a message.
                var compiler = await GetCompiler();
                    if (compiler == null)
                    {
                        return;
                    }

                    // This must come before compiler.Build, which selects by FQBN the board entry
                    // written here into the IDE's boards.txt. The same entry and the settings JSON
                    // are also written into the build folder, so they end up in an exported zip.
                    compiler.WriteBoardsFile(StandardFirmwareSettings);
                    File.WriteAllText($"{firmware.TargetPath}\\boards.txt", compiler.GetBoardFile(StandardFirmwareSettings));
                
                    File.WriteAllText($"{firmware.TargetPath}\\generationSettings.json", StandardFirmwareSettings.ToJson());
                    // Build also writes buildlog.txt into the target folder. If compilation fails
                    // it throws, and the catch below handles it.
                    var data = await compiler.Build(firmware.SketchFile, firmware.TargetPath);

                    File.WriteAllBytes($"{firmware.TargetPath}\\firmware.hex", data);

                    // In export mode the build folder is zipped instead of uploaded; otherwise the
                    // uploader dialog receives the hex bytes.
                    if (export)
                    {
                        ExportBuild(firmware.TargetPath);
                    }
                    else
                    {
                        await new FirmwareUploader
                        {
                            FirmwareData = data,
                        }.ShowDialogWindowAsync(me);
                    }
                }
                catch (Exception ex)
                {
                    // A failure in saving, generating, installing or compiling is shown to the
                    // user as a message instead of escaping the async void click handlers.
                    await SHMessageBox.Show(ex.Message);
                }
                finally
                {
                    Compiling = false;
                }

                Compiling = false;
        }

        private void ExportBuild(string targetPath)
        {
            var saveFileDialog = new SHSaveFileDialog("flashsettings", Environment.SpecialFolder.Personal);
            saveFileDialog.Filter = "Firmware content (*.zip)|*.zip";

            if (saveFileDialog.ShowDialog() ?? false)
            {
                // The whole build folder is zipped, including sources, header, boards.txt,
                // settings JSON, build log and firmware.hex. An existing file at the chosen path
                // is deleted first because ZipFile.CreateFromDirectory throws when the destination
                // already exists.
                if (File.Exists(saveFileDialog.FileName))
                {
                    File.Delete(saveFileDialog.FileName);
                }

                ZipFile.CreateFromDirectory(targetPath, saveFileDialog.FileName);
            }
        }

        private static async Task<FirmwareCompiler> GetCompiler()
        {
            var pm = new SimHubPackageManager();
            // Install returning false makes this method return null, which tells Build to stop.
            if (!(await pm.Install("SimHub.ArduinoIDE", false, false))) 
            {
                return null;
            }

            // The IDE folder is given relative to the current working directory and is resolved to
            // a full path here.
            return new FirmwareCompiler(new DirectoryInfo("_Addons\\Arduino\\ArduinoIDE\\arduino-1.6.13").FullName);
        }

        private void Save_Click(object sender, RoutedEventArgs e)
        {
            // When no file is known, saving becomes save-as, which sets FileName only if the user
            // confirms a path.
            if (string.IsNullOrEmpty(FileName))
            {
                SaveAs_Click(sender, e);
                return;
            }

            this.StandardFirmwareSettings.ToJsonFile(FileName);
        }

        private void Open_Click(object sender, RoutedEventArgs e)
        {
            var openFileDialog = new SHOpenFileDialog("flashsettings");
            openFileDialog.Filter = "Definition file (*.json)|*.json";

            if (openFileDialog.ShowDialog() ?? false)
            {
                // The loaded object replaces the settings wholesale. FileName is remembered so
                // that a later Save or Build overwrites this same file.
                this.StandardFirmwareSettings = openFileDialog.FileName.FromJsonFile<StandardFirmwareSettings>();
                FileName = openFileDialog.FileName;
            }
        }

        private void SaveAs_Click(object sender, RoutedEventArgs e)
        {
            var saveFileDialog = new SHSaveFileDialog("flashsettings", Environment.SpecialFolder.Personal);
            saveFileDialog.Filter = "Definition file (*.json)|*.json";

            if (saveFileDialog.ShowDialog() ?? false)
            {
                this.StandardFirmwareSettings.ToJsonFile(saveFileDialog.FileName);
                FileName = saveFileDialog.FileName;
            }
        }

        private void Help_Click(object sender, RoutedEventArgs e)
        {
            Process.Start("https://wiki.example/standard-arduino-pro-micro-sketch-v2");
        }

        private async void Flash_Click(object sender, RoutedEventArgs e)
        {
            // Uploads an existing hex file as it is, without compiling or touching the settings.
            var openFileDialog = new SHOpenFileDialog("flash");
            openFileDialog.Filter = "Hex file (*.hex)|*.hex";
            
            if (openFileDialog.ShowDialog() ?? false)
            {
                var bytes = File.ReadAllBytes(openFileDialog.FileName);
                await new FirmwareUploader
                {
                    FirmwareData = bytes,
                }.ShowDialogWindowAsync(me);
            }
        }

        private async void Maintenance_Click(object sender, RoutedEventArgs e)
        {
            var window = new DiagnosticWindow();
            await window.ShowDialogWindowAsync(this);
        }

        private async void buildAndExportFirmware_Click(object sender, RoutedEventArgs e)
        {
            await this.Build(sender, e, true);
        }
    }
}
