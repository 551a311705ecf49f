/*
 * Dialog listing device definition projects. From it the user can open a project in a
 * DescriptorBuilderWindow, create, import from a .shdd file, export, pack, delete or instantiate
 * one as a device. UpdateModel rebuilds the list and picker model from disk at construction and
 * after each import or delete. Double-click and the Open button set SelectedProject and then call
 * Dialog.SimulateOk. Ok either activates a window already editing the same directory or loads the
 * project into a new one. Every path that opens a window closes this dialog first.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using Microsoft.Win32;
using SimHub.Plugins.OutputPlugins.EditorControls;
using SimHub.Plugins.UI;

namespace SimHub.Plugins.Devices.Registry.DescriptorBuilder
{
    /// <summary>
    /// Interaction logic for DescriptorBuilderProjectPicker.xaml
    /// </summary>
    public partial class DescriptorBuilderProjectPicker : SHDialogContentBase
    {
        /// <summary>
        /// Starts as null; UpdateModel, called from the constructor, replaces it with a new model
        /// on every refresh.
        /// </summary>
        public static readonly DependencyProperty
            DescriptorBuilderProjectPickerModelProperty = DependencyProperty.Register("DescriptorBuilderProjectPickerModel", typeof(DescriptorBuilderProjectPickerModel), typeof(DescriptorBuilderProjectPicker), new PropertyMetadata(null));               

        public DescriptorBuilderProjectPicker()
        {
            InitializeComponent();
            Title = "Device definition projects";
            ShowCancel = true;
            UpdateModel(); 
        }

        /// <summary>
        /// The new model has no selection, so OK is disabled first and turned back on by the change
        /// handler once SelectedProject is set.
        /// </summary>
        private void UpdateModel()
        {
            IsOkEnabled = false;
            var projects = new ObservableCollection<DescriptorContent>();
            // The flag combination passed here differs from the one the install manager uses.
            projects.AddAll(DescriptorBuilder.EnumerateProjects(true,false,false,false));
            DescriptorBuilderProjectPickerModel = new DescriptorBuilderProjectPickerModel { Projects = projects };
            DescriptorBuilderProjectPickerModel.PropertyChanged += DescriptorBuilderProjectPickerModel_PropertyChanged;
        }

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
        /// The lookup for an open window compares Directory with case-sensitive string equality, so
        /// paths that differ only in letter case count as different projects. A match is activated
        /// as it is, without reloading. A new window gets the project reloaded through
        /// ReLoadDescriptor.
        /// </summary>
        public override bool Ok()
        {
            DescriptorContent content = DescriptorBuilderProjectPickerModel.SelectedProject;
            DescriptorBuilderWindow alreadyOpenedProject = Application.Current.Windows.OfType<DescriptorBuilderWindow>().FirstOrDefault(i => i.DescriptorContent.Directory.Equals(content.Directory));
            if (alreadyOpenedProject != null)
            {
                // This dialog closes before the other window is activated, and both branches
                // return true.
                Close();
                alreadyOpenedProject.Activate();
                return true;
            }

            DescriptorBuilderWindow window = new DescriptorBuilderWindow();            
            window.DescriptorContent = DescriptorBuilder.ReLoadDescriptor(content);
            Close();
            window.Show();
            return true;
        }

        private void NewProject_Click(object sender, RoutedEventArgs e)
        {
            // New projects are placed under the user projects directory.
            CreateNewProject(DescriptorBuilder.userProjectsDir, "New device project");
        }

        private void NewLocalProject_Click(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// The body runs in the callback after the name dialog closes, and only an OK result
        /// proceeds. The trimmed name becomes both the folder name and the product name, so baseDir
        /// plus "  My Wheel " gives a Directory ending in "My Wheel". This method itself writes
        /// nothing to disk; it only hands the new content to the window.
        /// </summary>
        private void CreateNewProject(string baseDir, string dialogTitle)
        {
            var textBox = new SimpleNameInput(dialogTitle) { AllowEmptyName = false };
            textBox.ShowDialogWindow(this, () =>
            {
                if (textBox.DialogResult == System.Windows.Forms.DialogResult.OK)
                {
                    string name = textBox.Value.Trim();
                    string projectDir = System.IO.Path.Combine(baseDir, name);

                    var newContent = new DescriptorContent
                    {
                        Directory = projectDir
                    };

                    // Optional: set ProductName from user input
                    newContent.DeviceDescription.ProductName = name;

                    var newWindow = new DescriptorBuilderWindow();
                    newWindow.DescriptorContent = newContent;
                    Close();                    
                    newWindow.Show();
                }
            });
        }

        private async void ImportProject_Click(object sender, RoutedEventArgs e)
        {
            // Imports into the user projects directory, then rebuilds the list whether the import
            // succeeded, failed or was cancelled.
            await ImportProjectInternal(DescriptorBuilder.userProjectsDir);
            UpdateModel();
        }

        private async void ImportLocalProject_Click(object sender, RoutedEventArgs e)
        {
        }

        private async Task ImportProjectInternal(string targetBaseDir)
        {
            // Only .shdd files are offered here; the install manager's dialog accepts other file
            // types.
            var dlg = new OpenFileDialog
            {
                Title = "Import device project",
                Filter = "SimHub Device Definition (*.shdd)|*.shdd"
            };

            bool? result = dlg.ShowDialog();
            if (result == true)
            {
                try
                {
                    // targetBaseDir is already the parent folder (Common / UserProjects)
                    await DescriptorBuilder.ImportFromShdd(dlg.FileName, targetBaseDir);

                    // On success the list and the plugin's descriptors are refreshed before the
                    // confirmation. An exception from ImportFromShdd skips both refreshes and
                    // shows its message instead.
                    UpdateModel();
                    PluginManager.Instance.GetPlugin<DevicesPlugin>().RefreshDescriptors();

                    MessageBox.Show(
                        "Project imported successfully into:\n" +
                        System.IO.Path.GetFullPath(targetBaseDir),
                        "Import",
                        MessageBoxButton.OK,
                        MessageBoxImage.Information);
                }
                catch (Exception ex)
                {
                    MessageBox.Show(
                        "Import failed:\n" + ex.Message,
                        "Import",
                        MessageBoxButton.OK,
                        MessageBoxImage.Error);
                }
            }
        }

        /// <summary>
        /// Checks that a project is bound and that its directory exists, then calls
        /// ExportDescriptor with false. PackProject_Click and ExportPack_Click run the same checks
        /// but pass true.
        /// </summary>
        private void ExportProject_Click(object sender, RoutedEventArgs e)
        {
            var content = (sender as FrameworkElement).GetDataContext<DescriptorContent>();

            if (content == null)
            {
                MessageBox.Show(
                    "Please select a project to export.",
                    "Export",
                    MessageBoxButton.OK,
                    MessageBoxImage.Information);
                return;
            }

            if (string.IsNullOrWhiteSpace(content.Directory) || !System.IO.Directory.Exists(content.Directory))
            {
                MessageBox.Show(
                    "The selected project directory could not be found.",
                    "Export",
                    MessageBoxButton.OK,
                    MessageBoxImage.Warning);
                return;
            }

            DescriptorBuilder.ExportDescriptor(content, false);
        }

        /// <summary>
        /// The selection must be set before SimulateOk, because Ok reads SelectedProject to decide
        /// which project to open.
        /// </summary>
        private void SHListBox_ItemMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            var desc = (sender as FrameworkElement).GetDataContext<DescriptorContent>();
            this.DescriptorBuilderProjectPickerModel.SelectedProject = desc;
            Dialog.SimulateOk();
        }


        /// <summary>
        /// Deletes the selected project/device descriptor folder from disk.
        /// </summary>
        private void DeleteProject_Click(object sender, RoutedEventArgs e)
        {
            // Unlike the install manager's version, the confirmation here includes the project's
            // directory path.
            var content = (sender as FrameworkElement).GetDataContext<DescriptorContent>();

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
                "Are you sure you want to delete this project?" +
                "\n\nProject: " + content.Directory +
                "\n\nThe project will be moved to the Recycle Bin.",
                "Confirm deletion",
                MessageBoxButton.YesNo,
                MessageBoxImage.Warning,
                MessageBoxResult.No);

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

                // Descriptors and the list are refreshed only after the directory was moved; a
                // failure shows its message and leaves the list as it was.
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

        /// <summary>
        /// Works like a double-click: it sets the selection that Ok reads, then simulates OK.
        /// </summary>
        private void OpenProject_Click(object sender, RoutedEventArgs e)
        {
            var desc = (sender as FrameworkElement).GetDataContext<DescriptorContent>();
            this.DescriptorBuilderProjectPickerModel.SelectedProject = desc;
            Dialog.SimulateOk();
        }

        /// <summary>
        /// Closes this dialog only when InstantiateDevice reports success; otherwise the list stays
        /// open.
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
        /// Runs the same checks as ExportProject_Click but passes true to ExportDescriptor.
        /// </summary>
        private void PackProject_Click(object sender, RoutedEventArgs e)
        {            
            DescriptorContent content = (sender as FrameworkElement).GetDataContext<DescriptorContent>();
            
            if (content == null)
            {
                MessageBox.Show(
                    "Please select a project to export.",
                    "Export",
                    MessageBoxButton.OK,
                    MessageBoxImage.Information);
                return;
            }

            if (string.IsNullOrWhiteSpace(content.Directory) || !System.IO.Directory.Exists(content.Directory))
            {
                MessageBox.Show(
                    "The selected project directory could not be found.",
                    "Export",
                    MessageBoxButton.OK,
                    MessageBoxImage.Warning);
                return;
            }

            DescriptorBuilder.ExportDescriptor(content, true);

        }

        /// <summary>
        /// Does the same as PackProject_Click: the same checks and the same
        /// ExportDescriptor(content, true) call.
        /// </summary>
        private void ExportPack_Click(object sender, RoutedEventArgs e)
        {
            DescriptorContent content = (sender as FrameworkElement).GetDataContext<DescriptorContent>();

            if (content == null)
            {
                MessageBox.Show(
                    "Please select a project to export.",
                    "Export",
                    MessageBoxButton.OK,
                    MessageBoxImage.Information);
                return;
            }

            if (string.IsNullOrWhiteSpace(content.Directory) || !System.IO.Directory.Exists(content.Directory))
            {
                MessageBox.Show(
                    "The selected project directory could not be found.",
                    "Export",
                    MessageBoxButton.OK,
                    MessageBoxImage.Warning);
                return;
            }

            DescriptorBuilder.ExportDescriptor(content, true);
        }
    }
}
