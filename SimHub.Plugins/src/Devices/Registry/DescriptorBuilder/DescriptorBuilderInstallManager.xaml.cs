/*
 * Dialog that manages installed device definitions. It lists installed projects and third-party
 * user device templates, and lets the user import, delete or instantiate either kind. UpdateModel
 * rebuilds both collections from disk and runs again after each import or delete, together with
 * DevicesPlugin.RefreshDescriptors, so the plugin and the dialog stay in step. OK stays disabled
 * until the picker model reports a selected project.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Ink;
using Microsoft.Win32;
using SimHub.Plugins.Devices.UI;
using SimHub.Plugins.OutputPlugins.EditorControls;
using SimHub.Plugins.UI;
using TaltaZa.Extensions;

namespace SimHub.Plugins.Devices.Registry.DescriptorBuilder
{
    using DescriptorBuilder = DeviceDefinitions.Helpers;

    /// <summary>
    /// Interaction logic for DescriptorBuilderInstallManager.xaml
    /// </summary>
    public partial class DescriptorBuilderInstallManager : SHDialogContentBase
    {
        /// <summary>
        /// Both dependency properties start as null. UpdateModel, which the constructor calls right
        /// after InitializeComponent, replaces them with fresh instances.
        /// </summary>
        public static readonly DependencyProperty
            TemplatesProperty = DependencyProperty.Register("Templates", typeof(ObservableCollection<StandardDeviceDescriptor>), typeof(DescriptorBuilderInstallManager), new PropertyMetadata(null));

        public static readonly DependencyProperty
            DescriptorBuilderProjectPickerModelProperty = DependencyProperty.Register("DescriptorBuilderProjectPickerModel", typeof(DescriptorBuilderProjectPickerModel), typeof(DescriptorBuilderInstallManager), new PropertyMetadata(null));               

        public DescriptorBuilderInstallManager()
        {
            InitializeComponent();
            Title = WelraLix.SLoc.GetValue("DeviceInstallManager_Title", "Manage installed device definitions");
            ShowCancel = true;
            UpdateModel();
        }

        /// <summary>
        /// Each call builds a new picker model instead of refreshing the old one, so any selection
        /// is lost. IsOkEnabled is cleared first to match that empty selection, and the change
        /// handler is attached only to the new model.
        /// </summary>
        private void UpdateModel()
        {
            IsOkEnabled = false;
            var projects = new ObservableCollection<DescriptorContent>();
            // Passes a different flag combination to EnumerateProjects than
            // DescriptorBuilderProjectPicker does.
            projects.AddAll(DescriptorBuilder.EnumerateProjects(false, false, false, true));
            DescriptorBuilderProjectPickerModel = new DescriptorBuilderProjectPickerModel { Projects = projects};
            DescriptorBuilderProjectPickerModel.PropertyChanged += DescriptorBuilderProjectPickerModel_PropertyChanged;

            //Updating templates collecton
            var standardTemplates = new StandardDevicesRegistryThirdParty();
            // OfType keeps only StandardDeviceDescriptor entries; any other kind of user device is
            // left out of Templates.
            var templatesActual = standardTemplates.GetAllUserDevices().OfType<StandardDeviceDescriptor>().ToList();
            Templates = new ObservableCollection<StandardDeviceDescriptor>(templatesActual);
        }

        /// <summary>
        /// Templates data
        /// </summary>
        public ObservableCollection<StandardDeviceDescriptor> Templates
        {
            get { return (ObservableCollection<StandardDeviceDescriptor>)GetValue(TemplatesProperty); }
            set { SetValue(TemplatesProperty, value); }
        }

        /// <summary>
        /// Runs on every property change of the model, not only on selection changes, and
        /// recomputes the OK state from SelectedProject each time.
        /// </summary>
        private void DescriptorBuilderProjectPickerModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            IsOkEnabled = DescriptorBuilderProjectPickerModel.SelectedProject != null;
        }

        public DescriptorBuilderProjectPickerModel DescriptorBuilderProjectPickerModel
        {
            get { return (DescriptorBuilderProjectPickerModel)GetValue(DescriptorBuilderProjectPickerModelProperty); }
            set { SetValue(DescriptorBuilderProjectPickerModelProperty, value); }
        }

        /// <summary>
        /// Imports into the installed projects directory. UpdateModel then runs whether the import
        /// succeeded, failed or was cancelled in the file dialog, because ImportProjectInternal
        /// catches its own exceptions.
        /// </summary>
        private async void ImportProject_Click(object sender, RoutedEventArgs e)
        {
            await ImportProjectInternal(DescriptorBuilder.installedProjectsDir);
            UpdateModel();
        }

        /// <summary>
        /// The extension of the chosen file picks the import path: a project archive or a device
        /// template.
        /// </summary>
        private async Task ImportProjectInternal(string targetBaseDir)
        {
            var dlg = new OpenFileDialog
            {
                Filter =
                "All definitions (*.shdp;*.shdevicetemplate)|*.shdp;*.shdevicetemplate" +
                "|Device Project (*.shdp)|*.shdp" +
                "|Device Template (*.shdevicetemplate)|*.shdevicetemplate"
            };

            bool? result = dlg.ShowDialog();
            if (result == true)
            {
                string filePath = dlg.FileName;
                // Lower-casing makes the match case-insensitive, so MyWheel.SHDP takes the project
                // branch. A name without an extension gives an empty string and lands in default.
                string ext = System.IO.Path.GetExtension(filePath)?.ToLowerInvariant();

                try
                {
                    switch (ext)
                    {
                        case ".shdp":
                            // Device Project archive
                            await DescriptorBuilder.ImportFromShdd(filePath, targetBaseDir);
                            // The list and the descriptors are refreshed only after the archive
                            // import finishes. An exception from ImportFromShdd skips both
                            // refreshes and the success message and goes to the catch below.
                            UpdateModel();
                            PluginManager.Instance.GetPlugin<DevicesPlugin>().RefreshDescriptors();

                            MessageBox.Show(
                                "Project imported successfully into:\n" +
                                System.IO.Path.GetFullPath(targetBaseDir),
                                "Import",
                                MessageBoxButton.OK,
                                MessageBoxImage.Information);
                            break;

                        case ".shdevicetemplate":
                            // Device Template
                            Window imp = new ImportDeviceTemplate(filePath, true);
                            // The template import window is modal. Descriptors and the list are
                            // refreshed only when it closes with DialogResult true.
                            imp.ShowDialog();
                            if (imp.DialogResult == true)
                            {
                                PluginManager.Instance.GetPlugin<DevicesPlugin>().RefreshDescriptors();
                                UpdateModel();
                            }                          
                            break;

                        default:
                            MessageBox.Show(
                                "Unsupported file type.",
                                "Import",
                                MessageBoxButton.OK,
                                MessageBoxImage.Warning);
                            break;
                    }
                }
                catch (Exception ex)
                {
                    // Catches failures from both import branches; it shows the message and does no
                    // refresh here.
                    MessageBox.Show(
                        "Import failed:\n" + ex.Message,
                        "Import",
                        MessageBoxButton.OK,
                        MessageBoxImage.Error);
                }
            }
        }

        /// <summary>
        /// The project comes from the DataContext of the clicked element, and the dialog closes
        /// only when InstantiateDevice reports success.
        /// </summary>
        private async void InstantiateDevice_Click(object sender, RoutedEventArgs e)
        {
            DescriptorContent content = (sender as FrameworkElement).GetDataContext<DescriptorContent>();
            if (await content.InstantiateDevice(this))
            {
                Close();
            }
        }


        /// <summary>
        /// Deletes the selected project/device descriptor folder from disk.
        /// </summary>
        private void DeleteProject_Click(object sender, RoutedEventArgs e)
        {            
            DescriptorContent content = (sender as FrameworkElement).GetDataContext<DescriptorContent>();

            if (content == null)
            {
                MessageBox.Show(
                    "Please select a project to delete.",
                    "Delete project",
                    MessageBoxButton.OK,
                    MessageBoxImage.Information);
                return;
            }

            // Make sure we know where this project lives
            if (string.IsNullOrWhiteSpace(content.Directory) || !System.IO.Directory.Exists(content.Directory))
            {
                MessageBox.Show(
                    "The selected project directory could not be found.",
                    "Delete project",
                    MessageBoxButton.OK,
                    MessageBoxImage.Warning);
                return;
            }

            // Confirm destructive action
            var confirm = MessageBox.Show(
                "Are you sure you want to delete this definition?" + "\n\n" + "The definition will be moved to the Recycle Bin.",
                "Confirm deletion",
                MessageBoxButton.YesNo,
                MessageBoxImage.Warning,
                MessageBoxResult.No);

            // No is the default button, so accepting the prompt's default keeps the folder; any
            // answer other than Yes leaves it untouched.
            if (confirm != MessageBoxResult.Yes)
                return;

            try
            {
                // Move the whole directory to the Recycle Bin, showing only error dialogs.
                 Microsoft.VisualBasic.FileIO.FileSystem.DeleteDirectory(
                    content.Directory,
                    Microsoft.VisualBasic.FileIO.UIOption.OnlyErrorDialogs,
                    Microsoft.VisualBasic.FileIO.RecycleOption.SendToRecycleBin);

                MessageBox.Show(
                    "Project moved to the Recycle Bin.",
                    "Delete project",
                    MessageBoxButton.OK,
                    MessageBoxImage.Information);

                // This line is reached only after the directory was moved. On an exception the
                // error is shown and the dialog keeps its current list without a refresh.
                PluginManager.Instance.GetPlugin<DevicesPlugin>().RefreshDescriptors();
                UpdateModel();
            }
            catch (Exception ex)
            {
                MessageBox.Show(
                    "Failed to delete project:\n" + ex.Message,
                    "Delete project",
                    MessageBoxButton.OK,
                    MessageBoxImage.Error);
            }
        }
        private void OpenWebsite_Click(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Refreshes the plugin's descriptors, then starts the add-device flow for the template's
        /// DeviceTypeID, passing this dialog in.
        /// </summary>
        private async void InstantiateTemplateDevice_Click(object sender, RoutedEventArgs e)
        {
            var descriptor = (sender as FrameworkElement).GetDataContext<StandardDeviceDescriptor>();
            var devicesPuginRef = PluginManager.Instance.GetPlugin<DevicesPlugin>();
            devicesPuginRef.RefreshDescriptors();
            var result = await devicesPuginRef.ShowAddDevice(this, descriptor.DeviceTypeID, false, true);
            if (result != null)
            {
                // This call is not awaited, so the handler returns while the dispatcher waits 500
                // ms and then shows the Devices plugin UI. It runs only when ShowAddDevice
                // returned a non-null result.
                this.Dispatcher.InvokeAsync(async () =>
                {
                    await Task.Delay(500);
                    PluginManager.Instance.ShowPluginUI<DevicesPlugin>();
                });
            }
        }

        private async void DeleteTemplate_Click(object sender, RoutedEventArgs e)
        {
            var descriptor = (sender as FrameworkElement).GetDataContext<StandardDeviceDescriptor>();
            if (descriptor != null)
            {
                var confirm = MessageBox.Show(
                              "Are you sure you want to delete this definition?" + "\n\n" + "The definition will be moved to the Recycle Bin.",
                              "Confirm deletion",
                              MessageBoxButton.YesNo,
                              MessageBoxImage.Warning,
                              MessageBoxResult.No);

                if (confirm != MessageBoxResult.Yes)
                    return;

                // Only the template file is recycled, not its folder; errors here are reported
                // to the user.
                try
                {
                    Microsoft.VisualBasic.FileIO.FileSystem.DeleteFile(
                        descriptor.Filename,
                        Microsoft.VisualBasic.FileIO.UIOption.OnlyErrorDialogs,
                        Microsoft.VisualBasic.FileIO.RecycleOption.SendToRecycleBin);

                    MessageBox.Show(
                         "Definition moved to the Recycle Bin.",
                         "Delete definition",
                         MessageBoxButton.OK,
                         MessageBoxImage.Information);
                }
                catch (Exception ex)
                {
                    MessageBox.Show(
                        "Failed to delete definition:\n" + ex.Message,
                        "Delete definition",
                        MessageBoxButton.OK,
                        MessageBoxImage.Error);
                }
            }
            // Runs after a delete attempt whether it succeeded or failed, and also when no
            // descriptor was bound, but not when the user declined. The ?. skips the refresh if
            // GetPlugin returns null.
            PluginManager.Instance.GetPlugin<DevicesPlugin>()?.RefreshDescriptors();
            UpdateModel();            
        }       
    }
}
