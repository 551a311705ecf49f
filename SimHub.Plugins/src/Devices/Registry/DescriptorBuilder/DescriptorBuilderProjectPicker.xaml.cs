/*
 * Lets the user pick, create, import, export, rename, duplicate, delete and open device definition
 * projects, then opens the chosen one in a DescriptorBuilderWindow. UpdateModel rebuilds the
 * project list from DescriptorBuilderStore into a new model exposed through a dependency property,
 * and ApplyProjectFilter puts a text filter on that list's default collection view. Most per-item
 * actions take their project from the clicked element's data context and first check that its
 * directory still exists. Actions that change files then refresh the devices plugin's descriptors
 * and call UpdateModel so the list shows the change. OK is enabled only while the model has a
 * selected project, and Ok() reuses an already open window for the same directory.
 */
using Microsoft.VisualBasic.FileIO;
using Microsoft.Win32;
using SimHub.Plugins.Devices.Registry.DescriptorBuilder.UI;
using SimHub.Plugins.OutputPlugins.EditorControls;
using SimHub.Plugins.UI;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using TaltaZa.Extensions;

namespace SimHub.Plugins.Devices.Registry.DescriptorBuilder
{
    public partial class DescriptorBuilderProjectPicker : SimHub.Plugins.UI.SHDialogContentBase
    {
        /// <summary>
        /// Holds the picker model so XAML bindings follow it when UpdateModel swaps in a new
        /// instance; it stays null until the constructor calls UpdateModel.
        /// </summary>
        public static readonly DependencyProperty DescriptorBuilderProjectPickerModelProperty
            = DependencyProperty.Register("DescriptorBuilderProjectPickerModel",
                typeof(DescriptorBuilderProjectPickerModel), typeof(DescriptorBuilderProjectPicker),
                new PropertyMetadata(null));

        public DescriptorBuilderProjectPickerModel DescriptorBuilderProjectPickerModel
        {
            get => (DescriptorBuilderProjectPickerModel)GetValue(DescriptorBuilderProjectPickerModelProperty);
            set => SetValue(DescriptorBuilderProjectPickerModelProperty, value);
        }

        private string projectFilter = string.Empty;
        private int projectOriginFilter;
        private int projectPublicationFilter;
        private int projectDeprecatedFilter;

        /// <summary>
        /// InitializeComponent runs first so that named controls such as ClearProjectFiltersButton
        /// exist before the button visibility and list are set up.
        /// </summary>
        public DescriptorBuilderProjectPicker()
        {
            InitializeComponent();

            Title = "Device definition projects";

            ShowCancel = true;

            UpdateClearProjectFiltersButton();
            UpdateModel();
        }

        /// <summary>
        /// Rebuilds the whole list from the store into a fresh model, so the selection is lost and
        /// OK starts disabled until a project is picked again.
        /// </summary>
        private void UpdateModel()
        {
            IsOkEnabled = false;

            var projectList = new ObservableCollection<DescriptorContent>();

            projectList.AddAll(DescriptorBuilderStore.EnumerateProjects(true, false, false, false));

            DescriptorBuilderProjectPickerModel = new DescriptorBuilderProjectPickerModel
            {
                Projects = projectList
            };

            // Subscribes on each new model, because the old model and its subscription are
            // replaced on every reload.
            DescriptorBuilderProjectPickerModel.PropertyChanged += DescriptorBuilderProjectPickerModel_PropertyChanged;
            // A new collection gets its own default view with no filter, so the current search
            // text is applied again here to survive reloads such as those after import, rename or
            // delete.
            ApplyProjectFilter();
        }

        private void ProjectFilter_FilterChanged(object sender, string filter)
        {
            // Null input becomes empty and spaces are trimmed, so "  gt " filters the same as
            // "gt".
            projectFilter = filter?.Trim() ?? string.Empty;
            UpdateClearProjectFiltersButton();
            ApplyProjectFilter();
        }

        private void ProjectOriginFilter_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            projectOriginFilter = 0;
            ApplyProjectFilter();
        }

        private void ProjectPublicationFilter_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            projectPublicationFilter = 0;
            ApplyProjectFilter();
        }

        private void ProjectDeprecatedFilter_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            projectDeprecatedFilter = 0;
            ApplyProjectFilter();
        }

        private void ClearProjectFilters_Click(object sender, RoutedEventArgs e)
        {
            projectFilter = string.Empty;
            ProjectSearchTextBox.Text = string.Empty;

            UpdateClearProjectFiltersButton();
            ApplyProjectFilter();
        }

        /// <summary>
        /// Returns early while the named button is not yet created, as can happen if a handler
        /// fires during XAML loading.
        /// </summary>
        private void UpdateClearProjectFiltersButton()
        {
            if (ClearProjectFiltersButton == null)
            {
                return;
            }

            // Only the search text decides visibility; text made only of whitespace counts as no
            // filter, as it does in ProjectMatchesFilter.
            var hasFilter = !string.IsNullOrWhiteSpace(projectFilter);
            ClearProjectFiltersButton.Visibility = hasFilter
                ? Visibility.Visible
                : Visibility.Collapsed;
        }

        /// <summary>
        /// Returns early when there is no model or list yet.
        /// </summary>
        private void ApplyProjectFilter()
        {
            if (DescriptorBuilderProjectPickerModel?.Projects == null)
            {
                return;
            }

            // The default view is the one shared by controls bound to this collection, so setting
            // its Filter here changes what the list shows; Refresh re-runs the predicate over
            // every item.
            var viewSource = CollectionViewSource.GetDefaultView(DescriptorBuilderProjectPickerModel.Projects);
            viewSource.Filter = ProjectMatchesFilter;
            viewSource.Refresh();
        }

        /// <summary>
        /// Non-project items are hidden, and with no search text every project is shown.
        /// </summary>
        private bool ProjectMatchesFilter(object item)
        {
            if (!(item is DescriptorContent project))
            {
                return false;
            }

            if (string.IsNullOrWhiteSpace(projectFilter))
            {
                return true;
            }

            // A project matches when the text appears in its label, brand name, folder name or
            // unique id, ignoring case. Trailing separators are trimmed first because
            // Path.GetFileName of "C:\Projects\MyGT\" is empty, while of "C:\Projects\MyGT" it is
            // "MyGT", so "gt" matches it.
            return ContainsFilter(project.DeviceDescription?.Label)
                || ContainsFilter(project.DeviceDescription?.BrandName)
                || ContainsFilter(Path.GetFileName(project.Directory?.TrimEnd(
                    Path.DirectorySeparatorChar,
                    Path.AltDirectorySeparatorChar)))
                || ContainsFilter(project.DescriptorUniqueId.ToString());
        }

        private bool ContainsFilter(string value)
        {
            // A null value gives a null index, and a null compared with >= 0 is false, so missing
            // fields never match.
            return value?.IndexOf(projectFilter, StringComparison.OrdinalIgnoreCase) >= 0;
        }

        private void DescriptorBuilderProjectPickerModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Every model property change re-checks the selection, so OK follows SelectedProject
            // whichever way it is set.
            IsOkEnabled = DescriptorBuilderProjectPickerModel.SelectedProject != null;
        }

        /// <summary>
        /// Assumes a selected project, which the enabled OK button implies; both paths close the
        /// picker and return true.
        /// </summary>
        public override bool Ok()
        {
            var selectedProject = DescriptorBuilderProjectPickerModel.SelectedProject;

            // Check whether there's an existing descriptor window with same directory
            var existingWindow = Application.Current.Windows
                .OfType<DescriptorBuilderWindow>()
                .FirstOrDefault(i => i.DescriptorContent.Directory.Equals(selectedProject.Directory));

            if (existingWindow != null)
            {
                // The picker closes before the existing window is brought to the front.
                Close();
                existingWindow.Activate();
                return true;
            }

            // Otherwise open a window with the selected project
            var descriptorBuilder = new DescriptorBuilderWindow();
            // The list entry goes through DescriptorBuilderStore.ReLoadDescriptor rather than
            // being handed to the new window as it is.
            descriptorBuilder.DescriptorContent = DescriptorBuilderStore.ReLoadDescriptor(selectedProject);
            Close();

            descriptorBuilder.Show();

            return true;
        }

        private void NewProject_Click(object sender, RoutedEventArgs e)
        {
            // New projects go under the store's user projects directory.
            CreateNewProject(DescriptorBuilderStore.userProjectsDir, "New device project");
        }

        private void NewLocalProject_Click(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Writes nothing to disk: the new window gets an in-memory descriptor whose Directory is
        /// baseDir plus the trimmed name, e.g. "  Wheel X " gives "&lt;baseDir&gt;\Wheel X", with
        /// the same name as ProductName. The callback runs when the name dialog closes and acts
        /// only on OK.
        /// </summary>
        private void CreateNewProject(string baseDir, string dialogTitle)
        {
            var inputDialog = new SimpleNameInput(dialogTitle)
            {
                AllowEmptyName = false
            };

            inputDialog.ShowDialogWindow(this, () =>
            {
                if (inputDialog.DialogResult == System.Windows.Forms.DialogResult.OK)
                {
                    var deviceName = inputDialog.Value.Trim();
                    var destDir = Path.Combine(baseDir, deviceName);
                    var destFile = Path.Combine(destDir, "device.json");

                    var descriptor = new DescriptorContent {
                        Directory = destDir
                    };

                    // Relies on a new DescriptorContent already having a DeviceDescription object.
                    descriptor.DeviceDescription.ProductName = deviceName;

                    var descriptorBuilder = new DescriptorBuilderWindow();
                    descriptorBuilder.DescriptorContent = descriptor;
                    Close();

                    descriptorBuilder.Show();
                }
            });
        }

        private async void ImportProject_Click(object sender, RoutedEventArgs e)
        {
            await ImportProjectInternal(DescriptorBuilderStore.userProjectsDir);
        }

        private async void ImportLocalProject_Click(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Refuses every drag over this target and marks the event handled.
        /// </summary>
        private void ImportLocalProject_DragOver(object sender, DragEventArgs e)
        {
            e.Effects = DragDropEffects.None;
            e.Handled = true;
        }

        private async void ImportLocalProject_Drop(object sender, DragEventArgs e)
        {
            e.Handled = true;
        }

        private static IEnumerable<string> GetDroppedDeviceDefinitions(IDataObject data)
        {
            if (data == null || !data.GetDataPresent(DataFormats.FileDrop))
            {
                return Enumerable.Empty<string>();
            }

            return ((string[])data.GetData(DataFormats.FileDrop))
                .Where(file => File.Exists(file)
                    && (string.Equals(Path.GetExtension(file), ".shdd", StringComparison.OrdinalIgnoreCase)
                    || string.Equals(Path.GetExtension(file), ".shdp", StringComparison.OrdinalIgnoreCase)));
        }

        /// <summary>
        /// The flag both widens the file filter to include .shdp files and is passed on to
        /// ImportProjectsInternal as importAsEditableProject. Several files can be chosen, and
        /// cancelling the chooser does nothing.
        /// </summary>
        private async Task ImportProjectInternal(string targetBaseDir, bool acceptInstallablePackages = false)
        {
            var fileChooser = new OpenFileDialog
            {
                Title = "Import device project",
                Filter = acceptInstallablePackages
                    ? "SimHub Device Definition (*.shdd;*.shdp)|*.shdd;*.shdp"
                    : "SimHub Device Definition (*.shdd)|*.shdd",
                Multiselect = true
            };

            if (fileChooser.ShowDialog() == true)
            {
                await ImportProjectsInternal(fileChooser.FileNames, targetBaseDir, acceptInstallablePackages);
            }
        }

        /// <summary>
        /// Imports each file separately, so one failure does not stop the rest; the summary is
        /// shown only after all have been tried.
        /// </summary>
        private async Task ImportProjectsInternal(
            IEnumerable<string> files,
            string targetBaseDir,
            bool importAsEditableProject = false)
        {
            var imported = new List<DescriptorContent>();
            var failed = new List<string>();

            // Duplicate paths are dropped ignoring case, so one file picked twice is imported
            // once.
            foreach (var file in files.Distinct(StringComparer.OrdinalIgnoreCase))
            {
                try
                {
                    var descriptor = await DescriptorBuilderStore.ImportFromShdd(
                    file,
                    targetBaseDir,
                    null,
                    importAsEditableProject,
                    null,
                    false);

                    // A null descriptor counts as skipped or failed, like an exception, and only
                    // the file name goes into the summary.
                    if (descriptor != null)
                    {
                        imported.Add(descriptor);
                    }
                    else
                    {
                        failed.Add(Path.GetFileName(file));
                    }
                }
                catch (Exception ex)
                {
                    // The log gets the full path and exception, while the user sees only the file
                    // name.
                    Logging.Current.Error($"Failed to import device definition '{file}': {ex}");
                    failed.Add(Path.GetFileName(file));
                }
            }

            // The list and the plugin's descriptors are reloaded only if at least one import
            // succeeded.
            if (imported.Count > 0)
            {
                UpdateModel();
                PluginManager.Instance.GetPlugin<DevicesPlugin>().RefreshDescriptors();
            }

            // Exactly one success shows its full target path; any other count shows a number, so
            // an import where every file fails reads "0 projects imported successfully." followed
            // by the failure list, with an error icon.
            var message = imported.Count == 1
                ? "Project imported successfully into:\n" + Path.GetFullPath(imported[0].Directory)
                : $"{imported.Count} projects imported successfully.";

            if (failed.Count > 0)
            {
                // For example, with two successes and one failure the message is "2 projects
                // imported successfully." then "1 skipped or failed:" and the failed file name.
                message += $"\n\n{failed.Count} skipped or failed:\n{string.Join("\n", failed)}";
            }

            MessageBox.Show(message, "Import", MessageBoxButton.OK,
                imported.Count > 0 ? MessageBoxImage.Information : MessageBoxImage.Error);
        }

        /// <summary>
        /// Checks that a project and its folder exist and asks ExportAuthorizationDialog to
        /// confirm, passing HasDefaultSettings, before exporting with false as the second argument.
        /// </summary>
        private async void ExportProject_Click(object sender, RoutedEventArgs e)
        {
            var project = (sender as FrameworkElement)?.GetDataContext<DescriptorContent>();

            if (project == null)
            {
                MessageBox.Show("Please select a project to export.", "Export", MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }

            if (string.IsNullOrWhiteSpace(project.Directory) || !Directory.Exists(project.Directory))
            {
                MessageBox.Show("The selected project directory could not be found.", "Export", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            if (!await ExportAuthorizationDialog.ConfirmAsync(this, project.HasDefaultSettings))
            {
                return;
            }

            DescriptorBuilderStore.ExportDescriptor(project, false);
        }

        /// <summary>
        /// Selects the double-clicked project and then runs the same path as pressing OK.
        /// </summary>
        private void SHListBox_ItemMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            var project = (sender as FrameworkElement)?.GetDataContext<DescriptorContent>();
            DescriptorBuilderProjectPickerModel.SelectedProject = project;
            Dialog.SimulateOk();
        }

        /// <summary>
        /// Deletes only after a Yes/No confirmation whose default is No, and moves the folder to
        /// the Recycle Bin rather than removing it for good.
        /// </summary>
        private void DeleteProject_Click(object sender, RoutedEventArgs e)
        {
            var project = (sender as FrameworkElement)?.GetDataContext<DescriptorContent>();

            if (project == null)
            {
                MessageBox.Show("Please select a project to delete.", "Delete project", MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }

            if (string.IsNullOrWhiteSpace(project.Directory) || !Directory.Exists(project.Directory))
            {
                MessageBox.Show("The selected project directory could not be found.", "Delete project", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            const string detail = "\n\nThe project will be moved to the Recycle Bin.";

            var confirmation = MessageBox.Show(
                $"Are you sure you want to delete this project?\n\nProject: {project.Directory}{detail}",
                "Confirm deletion",
                MessageBoxButton.YesNo,
                MessageBoxImage.Warning,
                MessageBoxResult.No);

            if (confirmation != MessageBoxResult.Yes)
            {
                return;
            }

            try
            {
                // Uses the Visual Basic FileSystem helper because it can send a folder to the
                // Recycle Bin; OnlyErrorDialogs keeps the shell from showing progress or
                // confirmation dialogs of its own.
                FileSystem.DeleteDirectory(
                    project.Directory,
                    UIOption.OnlyErrorDialogs,
                    RecycleOption.SendToRecycleBin);

                MessageBox.Show("Project moved to the Recycle Bin.", "Delete project", MessageBoxButton.OK, MessageBoxImage.Information);
                // The plugin's descriptors are refreshed before the picker reloads its list.
                PluginManager.Instance.GetPlugin<DevicesPlugin>().RefreshDescriptors();
                UpdateModel();
            }
            catch (Exception ex)
            {
                // Any failure during the move is reported, and the list is left as it was.
                MessageBox.Show("Failed to delete project:\n" + ex.Message, "Delete project", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Renames the project's folder in place under the same parent, then updates the project
        /// object's Directory and reloads.
        /// </summary>
        private async void RenameProjectFolder_Click(object sender, RoutedEventArgs e)
        {
            var project = (sender as FrameworkElement)?.GetDataContext<DescriptorContent>();

            if (project == null || string.IsNullOrWhiteSpace(project.Directory) || !Directory.Exists(project.Directory))
            {
                MessageBox.Show("The selected project directory could not be found.", "Rename folder", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            // Trailing separators are trimmed so name and parent come from the folder itself, e.g.
            // "C:\P\Old\" gives folder "Old" and parent "C:\P".
            var currentDirectory = project.Directory.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
            var currentFolderName = Path.GetFileName(currentDirectory);
            var parentDirectory = Path.GetDirectoryName(currentDirectory);

            var input = new SimpleNameInput("Rename project folder")
            {
                Value = currentFolderName,
                AllowEmptyName = false,
                AllowFileNameCharacters = true
            };

            if (await input.ShowDialogWindowAsync(this) != System.Windows.Forms.DialogResult.OK)
            {
                return;
            }

            var newFolderName = input.Value.Trim();

            // An unchanged name, compared with case, ends without changes.
            if (string.Equals(currentFolderName, newFolderName, StringComparison.Ordinal))
            {
                return;
            }

            try
            {
                // Anything the store's validation throws ends in the catch below and is shown as a
                // rename failure.
                DescriptorBuilderStore.ValidateTargetFolderName(newFolderName);

                var newDirectory = Path.Combine(parentDirectory, newFolderName);

                // The existence check is skipped when only the letter case changes, since on a
                // case-insensitive file system the "new" path is the same folder and would always
                // appear to exist.
                if (!string.Equals(currentDirectory, newDirectory, StringComparison.OrdinalIgnoreCase)
                    && (Directory.Exists(newDirectory) || File.Exists(newDirectory)))
                {
                    MessageBox.Show("A file or folder named '" + newFolderName + "' already exists.", "Rename folder", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }

                // A change of case only, such as "mywheel" to "MyWheel", goes through a temporary
                // GUID-named sibling in two moves rather than one direct move.
                if (string.Equals(currentDirectory, newDirectory, StringComparison.OrdinalIgnoreCase))
                {
                    var temporaryDirectory = Path.Combine(parentDirectory, Guid.NewGuid().ToString("N"));
                    Directory.Move(currentDirectory, temporaryDirectory);

                    try
                    {
                        Directory.Move(temporaryDirectory, newDirectory);
                    }
                    catch
                    {
                        // If the second move fails, the folder is moved back to its old name
                        // before the error is rethrown and reported.
                        Directory.Move(temporaryDirectory, currentDirectory);
                        throw;
                    }
                }
                else
                {
                    Directory.Move(currentDirectory, newDirectory);
                }

                // Updates the existing object before the reload so the new path is in place for
                // code that still holds it.
                project.Directory = newDirectory;
                PluginManager.Instance.GetPlugin<DevicesPlugin>()?.RefreshDescriptors();
                UpdateModel();
            }
            catch (Exception ex)
            {
                MessageBox.Show("Failed to rename project folder:\n" + ex.Message, "Rename folder", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void OpenProjectFolder_Click(object sender, RoutedEventArgs e)
        {
            var project = (sender as FrameworkElement)?.GetDataContext<DescriptorContent>();

            if (project == null || string.IsNullOrWhiteSpace(project.Directory) || !Directory.Exists(project.Directory))
            {
                MessageBox.Show("The selected project directory could not be found.", "Open folder", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            try
            {
                // Hands the full folder path to the shell, which opens it in the file browser.
                Process.Start(Path.GetFullPath(project.Directory));
            }
            catch (Exception ex)
            {
                MessageBox.Show("Failed to open project folder:\n" + ex.Message, "Open folder", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Replaces an existing project's contents with a chosen .shdd or .shdp file, passing the
        /// project's parent folder, its own directory and its IsPublished flag to ImportFromShdd.
        /// </summary>
        private async void ImportProjectInPlace_Click(object sender, RoutedEventArgs e)
        {
            var project = (sender as FrameworkElement)?.GetDataContext<DescriptorContent>();

            if (project == null || string.IsNullOrWhiteSpace(project.Directory) || !Directory.Exists(project.Directory))
            {
                MessageBox.Show("The selected project directory could not be found.", "Import in place", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            var fileChooser = new OpenFileDialog
            {
                Title = "Replace " + (project.DeviceDescription?.Label ?? project.DirectoryName),
                Filter = "SimHub Device Definition (*.shdd;*.shdp)|*.shdd;*.shdp",
                Multiselect = false
            };

            if (fileChooser.ShowDialog() != true)
            {
                return;
            }

            // The id is captured before the import so the callback compares against the project's
            // id as it stood before the import.
            var currentDescriptorId = project.DescriptorUniqueId;

            var descriptor = await DescriptorBuilderStore.ImportFromShdd(
                fileChooser.FileName,
                Path.GetDirectoryName(project.Directory),
                async incomingDescriptor =>
                {
                    // A different incoming id opens an identity dialog; cancelling it stops the
                    // import.
                    if (incomingDescriptor.DescriptorUniqueId != currentDescriptorId)
                    {
                        var identityDialog = new DescriptorIdentityChangeDialog(project, incomingDescriptor);
                        if (await identityDialog.ShowDialogWindowAsync(this) != System.Windows.Forms.DialogResult.OK)
                        {
                            return false;
                        }

                        if (identityDialog.Model.KeepExistingIdentity)
                        {
                            // Keeping the existing identity overwrites the incoming descriptor's
                            // id with the current one, so the replaced project keeps its id.
                            incomingDescriptor.DescriptorUniqueId = currentDescriptorId;
                        }

                        return true;
                    }

                    // With a matching id only a Yes/No confirmation is asked, with No as the
                    // default.
                    return MessageBox.Show(
                        "Replace '" + (project.DeviceDescription?.Label ?? project.DirectoryName) + "' with the selected file?",
                        "Import in place",
                        MessageBoxButton.YesNo,
                        MessageBoxImage.Question,
                        MessageBoxResult.No) == MessageBoxResult.Yes;
                },
                true,
                project.Directory,
                project.IsPublished);

            // A null result means the import was declined or failed, and ends quietly with no
            // message.
            if (descriptor == null)
            {
                return;
            }

            UpdateModel();
            PluginManager.Instance.GetPlugin<DevicesPlugin>()?.RefreshDescriptors();

            MessageBox.Show("Project replaced successfully in:\n" + Path.GetFullPath(project.Directory),
                "Import in place", MessageBoxButton.OK, MessageBoxImage.Information);
        }

        private void ToggleProjectPublication_Click(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Checks the project and its folder, asks for a new folder name in the same parent folder,
        /// validates it, refuses existing names and asks for confirmation before DuplicateProject
        /// does the copy.
        /// </summary>
        private void DuplicateProject_Click(object sender, RoutedEventArgs e)
        {
            var project = (sender as FrameworkElement)?.GetDataContext<DescriptorContent>();

            if (project == null)
            {
                MessageBox.Show("Please select a project to duplicate.", "Duplicate project", MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }

            if (string.IsNullOrWhiteSpace(project.Directory) || !Directory.Exists(project.Directory))
            {
                MessageBox.Show("The selected project directory could not be found.", "Duplicate project", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            // The full path is normalised and trailing separators trimmed so GetDirectoryName
            // returns the true parent.
            var sourceDirectory = Path.GetFullPath(project.Directory)
                .TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
            var parentDirectory = Path.GetDirectoryName(sourceDirectory);

            // A root folder such as "C:\" has no parent, so it cannot be duplicated beside itself.
            if (string.IsNullOrWhiteSpace(parentDirectory))
            {
                MessageBox.Show("The selected project directory is invalid.", "Duplicate project", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            var nameInput = new SimpleNameInput("Duplicate device project")
            {
                AllowEmptyName = false
            };

            nameInput.ShowDialogWindow(this, () =>
            {
                if (nameInput.DialogResult != System.Windows.Forms.DialogResult.OK)
                {
                    return;
                }

                var folderName = nameInput.Value.Trim();

                if (!IsValidProjectFolderName(folderName))
                {
                    MessageBox.Show("Please enter a valid folder name.", "Duplicate project", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }

                // Full-path form so the later match against the reloaded list, which also uses
                // GetFullPath, compares like with like.
                var destinationDirectory = Path.GetFullPath(Path.Combine(parentDirectory, folderName));

                if (Directory.Exists(destinationDirectory) || File.Exists(destinationDirectory))
                {
                    MessageBox.Show("A project folder named '" + folderName + "' already exists.", "Duplicate project", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }

                var confirmation = MessageBox.Show(
                    "Duplicate this project as '" + folderName + "'?\n\nA new unique id will be generated.",
                    "Duplicate project",
                    MessageBoxButton.OKCancel,
                    MessageBoxImage.Warning,
                    MessageBoxResult.Cancel);

                if (confirmation != MessageBoxResult.OK)
                {
                    return;
                }

                DuplicateProject(project, sourceDirectory, destinationDirectory);
            });
        }

        /// <summary>
        /// Copies into a sibling temporary folder named
        /// "&lt;destination&gt;.duplicate-&lt;guid&gt;", edits it there, and only moves it to the
        /// final name once it is fully saved, so a failure never leaves a half-made project under
        /// that name.
        /// </summary>
        private void DuplicateProject(DescriptorContent sourceProject, string sourceDirectory, string destinationDirectory)
        {
            var temporaryDirectory = destinationDirectory + ".duplicate-" + Guid.NewGuid().ToString("N");

            try
            {
                DescriptorBuilderStore.CopyDirectoryRecursive(sourceDirectory, temporaryDirectory);

                // The copy must load as a descriptor; a null result is turned into an error so the
                // cleanup below runs.
                var duplicatedDescriptor = DescriptorBuilderStore.LoadDescriptor(temporaryDirectory, sourceProject.IsEmbeddedProject);
                if (duplicatedDescriptor == null)
                {
                    throw new InvalidDataException("The copied project does not contain a valid device.json file.");
                }

                // A new unique id keeps the copy apart from the source.
                duplicatedDescriptor.DescriptorUniqueId = Guid.NewGuid();
                // Appends " Copy " and a timestamp in the pattern yyyyMMdd__HH_mm; a null product
                // name counts as empty, and Trim removes the leading space that then remains.
                duplicatedDescriptor.DeviceDescription.ProductName =
                    (duplicatedDescriptor.DeviceDescription.ProductName + " Copy " + DateTime.Now.ToString("yyyyMMdd__HH_mm")).Trim();

                DescriptorBuilderStore.SaveDescriptor(duplicatedDescriptor);
                Directory.Move(temporaryDirectory, destinationDirectory);

                PluginManager.Instance.GetPlugin<DevicesPlugin>()?.RefreshDescriptors();
                UpdateModel();

                // Selects the new copy in the reloaded list by matching its full path, ignoring
                // case.
                DescriptorBuilderProjectPickerModel.SelectedProject = DescriptorBuilderProjectPickerModel.Projects
                    .FirstOrDefault(p => string.Equals(Path.GetFullPath(p.Directory), destinationDirectory, StringComparison.OrdinalIgnoreCase));

                MessageBox.Show("Project duplicated successfully into:\n" + destinationDirectory,
                    "Duplicate project", MessageBoxButton.OK, MessageBoxImage.Information);
            }
            catch (Exception ex)
            {
                // Cleanup is best effort: errors while deleting the temporary folder are swallowed
                // so the first error is the one the user sees.
                if (Directory.Exists(temporaryDirectory))
                {
                    try { Directory.Delete(temporaryDirectory, true); } catch { }
                }

                MessageBox.Show("Failed to duplicate project:\n" + ex.Message, "Duplicate project", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Rejects empty or whitespace names, "." and "..", names with characters invalid in file
        /// names, and any name that is not a bare file name.
        /// </summary>
        private static bool IsValidProjectFolderName(string folderName)
        {
            if (string.IsNullOrWhiteSpace(folderName) || folderName == "." || folderName == "..")
            {
                return false;
            }

            return folderName.IndexOfAny(Path.GetInvalidFileNameChars()) < 0
                && string.Equals(Path.GetFileName(folderName), folderName, StringComparison.Ordinal);
        }

        /// <summary>
        /// Works like a double-click: selects the clicked project and runs the OK path.
        /// </summary>
        private void OpenProject_Click(object sender, RoutedEventArgs e)
        {
            var project = (sender as FrameworkElement)?.GetDataContext<DescriptorContent>();
            DescriptorBuilderProjectPickerModel.SelectedProject = project;
            Dialog.SimulateOk();
        }

        /// <summary>
        /// Closes the picker only when creating the device reports success.
        /// </summary>
        private async void InstantiateDevice_Click(object sender, RoutedEventArgs e)
        {
            var project = (sender as FrameworkElement).GetDataContext<DescriptorContent>();
            if (await project.InstantiateDevice(this))
            {
                Close();
            }
        }

        /// <summary>
        /// Same checks and confirmation as ExportProject_Click, but exports with true as the second
        /// argument.
        /// </summary>
        private async void PackProject_Click(object sender, RoutedEventArgs e)
        {
            var project = (sender as FrameworkElement)?.GetDataContext<DescriptorContent>();

            if (project == null)
            {
                MessageBox.Show("Please select a project to export.", "Export", MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }

            if (string.IsNullOrWhiteSpace(project.Directory) || !Directory.Exists(project.Directory))
            {
                MessageBox.Show("The selected project directory could not be found.", "Export", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            if (!await ExportAuthorizationDialog.ConfirmAsync(this, project.HasDefaultSettings))
            {
                return;
            }

            DescriptorBuilderStore.ExportDescriptor(project, true);
        }

        /// <summary>
        /// Same flow as PackProject_Click, exporting with true as the second argument.
        /// </summary>
        private async void ExportPack_Click(object sender, RoutedEventArgs e)
        {
            var project = (sender as FrameworkElement)?.GetDataContext<DescriptorContent>();

            if (project == null)
            {
                MessageBox.Show("Please select a project to export.", "Export", MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }

            if (string.IsNullOrWhiteSpace(project.Directory) || !Directory.Exists(project.Directory))
            {
                MessageBox.Show("The selected project directory could not be found.", "Export", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            if (!await ExportAuthorizationDialog.ConfirmAsync(this, project.HasDefaultSettings))
            {
                return;
            }

            DescriptorBuilderStore.ExportDescriptor(project, true);
        }

    }
}
