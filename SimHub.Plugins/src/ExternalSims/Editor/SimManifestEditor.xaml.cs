/*
 * Backs the editor window that creates, opens, edits and saves simulator definition (.simdef)
 * manifests. File commands run through routed commands and key bindings, and New, Open and window
 * close first pass through EnsureChangesHandled, which can trigger a save. Editing the current
 * manifest raises OnDefinitionChanged, which sets IsDirty. While New and Open swap in a manifest,
 * _suppressDirty stays set so a freshly loaded definition does not show as modified. FileName and
 * IsDirty drive the window title, and ManifestRegistered mirrors the manifest's registration state
 * so the register and unregister controls can bind to it.
 */
using GameReaderCommon;
using Microsoft.Win32;
using SimHub.Plugins.ExternalSims;
using SimHub.Plugins.ExternalSims.CodeGen;
using SimHub.Plugins.ExternalSims.Fields;
using SimHub.Plugins.ExternalSims.Fields.CustomFields;
using SimHub.Plugins.ExternalSims.Fields.StandardFields;
using SimHub.Plugins.ExternalSims.Runtime;
using SimHub.Plugins.Styles;
using System;
using System.Drawing.Drawing2D;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Imaging;

namespace SimHub.Plugins.ExternalSims.Editor
{
    /// <summary>
    /// Interaction logic for SimManifestEditor.xaml
    /// </summary>
    public partial class SimManifestEditor
    {

        /// <summary>
        /// Holds the last known result of Manifest.IsRegistered(), or false when there is no
        /// manifest. It is refreshed when the manifest is replaced, after register or unregister
        /// clicks, and whenever the poll observer reports a change.
        /// </summary>
        public static readonly DependencyProperty ManifestRegisteredProperty =
          DependencyProperty.Register(
              nameof(ManifestRegistered),
              typeof(bool),
              typeof(SimManifestEditor),
              new PropertyMetadata(false));

        /// <summary>
        /// The full path of the current definition, or null while untitled. Changing it rebuilds
        /// the title, and the relative logo and extractor paths are based on its directory.
        /// </summary>
        public static readonly DependencyProperty FileNameProperty =
            DependencyProperty.Register(
                nameof(FileName),
                typeof(string),
                typeof(SimManifestEditor),
                new PropertyMetadata(null, (d, _) => ((SimManifestEditor)d).UpdateWindowTitle()));

        /// <summary>
        /// The change callback moves the definition-change subscription from the old manifest to
        /// the new one.
        /// </summary>
        public static readonly DependencyProperty ManifestProperty =
        DependencyProperty.Register(
            nameof(Manifest),
            typeof(ExternalSimManifest),
            typeof(SimManifestEditor),
            new PropertyMetadata(null, OnManifestChanged));

        /// <summary>
        /// The change callback rebuilds the title so the "* " prefix always follows this flag.
        /// </summary>
        public static readonly DependencyProperty IsDirtyProperty =
        DependencyProperty.Register(
            nameof(IsDirty),
            typeof(bool),
            typeof(SimManifestEditor),
            new PropertyMetadata(false, (d, _) => ((SimManifestEditor)d).UpdateWindowTitle()));

        /// <summary>
        /// Set only around the Manifest assignments in New and Open, so that OnManifestChanged and
        /// definition events raised during the swap leave IsDirty false.
        /// </summary>
        bool _suppressDirty;
        /// <summary>
        /// When true, the Closing handler lets the window close without asking about unsaved
        /// changes.
        /// </summary>
        bool _closingFromCode = false;

        public SimManifestEditor()
        {
            InitializeComponent();

            // Save is enabled only through CanSave and Save As only through CanSaveAs, while New
            // and Open are always allowed.
            CommandBindings.Add(new CommandBinding(ApplicationCommands.New, OnNew, CanAlways));
            CommandBindings.Add(new CommandBinding(ApplicationCommands.Open, OnOpen, CanAlways));
            CommandBindings.Add(new CommandBinding(ApplicationCommands.Save, OnSave, CanSave));
            CommandBindings.Add(new CommandBinding(ApplicationCommands.SaveAs, OnSaveAs, CanSaveAs));

            InputBindings.Add(new KeyBinding(ApplicationCommands.New, Key.N, ModifierKeys.Control));
            InputBindings.Add(new KeyBinding(ApplicationCommands.Open, Key.O, ModifierKeys.Control));
            InputBindings.Add(new KeyBinding(ApplicationCommands.Save, Key.S, ModifierKeys.Control));
            // Ctrl+Shift+S maps to Save As, alongside the plain Ctrl+S binding for Save.
            InputBindings.Add(new KeyBinding(ApplicationCommands.SaveAs, Key.S, ModifierKeys.Control | ModifierKeys.Shift));

            // The window starts untitled with no manifest and no unsaved changes.
            FileName = null;
            Manifest = null;
            IsDirty = false;

            Closing += SimManifestEditor_Closing;
            UpdateWindowTitle();

            // The static ManifestsChanged event is subscribed only while the window is loaded.
            // Because the static event keeps a reference to its handler, the Unloaded handler must
            // remove the subscription.
            Loaded += SimManifestEditor_Loaded;
            Unloaded += SimManifestEditor_Unloaded;
        }

        private void SimManifestEditor_Unloaded(object sender, RoutedEventArgs e)
        {
            ExternalSimManifestPollObserver.ManifestsChanged -= ExternalSimManifestPollObserver_ManifestsChanged;
        }

        private void SimManifestEditor_Loaded(object sender, RoutedEventArgs e)
        {
            ExternalSimManifestPollObserver.ManifestsChanged += ExternalSimManifestPollObserver_ManifestsChanged;
        }

        private void ExternalSimManifestPollObserver_ManifestsChanged(object sender, ExternalSimManifestPollObserver.ManifestsChangedEventArgs e)
        {
            // Always takes the queued path, so the registration check runs on the window's
            // dispatcher rather than inside the event.
            UpdateRegistration(false);
        }

        /// <summary>
        /// With sync true, the registration state is read and stored immediately on the calling
        /// thread. Otherwise the read and store are queued with Dispatcher.InvokeAsync. In both
        /// cases a null Manifest yields false.
        /// </summary>
        public void UpdateRegistration(bool sync = false) {
            
            if (sync)
            {
                ManifestRegistered = Manifest?.IsRegistered() ?? false;
            }
            else
            {
                Dispatcher.InvokeAsync(() =>
                {
                    var registered = Manifest?.IsRegistered() ?? false;
                    this.ManifestRegistered = registered;
                    return registered;
                });
            }
        }
        public bool ManifestRegistered
        {
            get => (bool)GetValue(ManifestRegisteredProperty);
            set => SetValue(ManifestRegisteredProperty, value);
        }

        public string FileName
        {
            get => (string)GetValue(FileNameProperty);
            set => SetValue(FileNameProperty, value);
        }

        public ExternalSimManifest Manifest
        {
            get => (ExternalSimManifest)GetValue(ManifestProperty);
            set => SetValue(ManifestProperty, value);
        }

        public bool IsDirty
        {
            get => (bool)GetValue(IsDirtyProperty);
            set => SetValue(IsDirtyProperty, value);
        }

        /// <summary>
        /// Runs for every Manifest assignment. It detaches the handler from the old manifest, so
        /// edits to a manifest that has been replaced no longer set IsDirty, and attaches it to the
        /// new one. Replacing the manifest then counts as a change unless suppressed, which happens
        /// only inside New and Open.
        /// </summary>
        private static void OnManifestChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var w = (SimManifestEditor)d;

            if (e.OldValue is ExternalSimManifest oldM)
            {
                oldM.OnDefinitionChanged -= w.ManifestChanged;
            }

            if (e.NewValue is ExternalSimManifest newM)
            {
                newM.OnDefinitionChanged += w.ManifestChanged;

                w.ManifestRegistered = newM?.IsRegistered() ?? false;
            }

            w.MarkDirtyUnlessSuppressed();
            w.UpdateWindowTitle();
        }

        private void ManifestChanged(object sender, EventArgs e)
        {
            MarkDirtyUnlessSuppressed();
        }

        private void CanAlways(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        /// <summary>
        /// Save needs a manifest plus either unsaved changes or a file path. For example, a clean
        /// manifest that has a path can still be re-saved, and a dirty untitled one routes to Save
        /// As in OnSave.
        /// </summary>
        private void CanSave(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = Manifest != null && (IsDirty || !string.IsNullOrWhiteSpace(FileName));
        }

        private void CanSaveAs(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = Manifest != null;
        }


        /// <summary>
        /// Creates a definition and writes it to disk straight away, so FileName is valid for the
        /// relative logo and extractor paths. The action is abandoned if the unsaved-changes prompt
        /// is cancelled or the file dialog is dismissed.
        /// </summary>
        private void OnNew(object sender, ExecutedRoutedEventArgs e)
        {
            if (!EnsureChangesHandled("Create a new definition?"))
                return;

            if (!TryPickNewManifestFile(out var path))
                return; // user cancelled

            try
            {
                // The finally block clears the suppression even if CreateNew or SaveToFile throws.
                // Otherwise every later edit would stop marking the definition dirty.
                _suppressDirty = true;
                try
                {
                    FileName = path;
                    Manifest = ExternalSimManifest.CreateNew();
                    Manifest.SaveToFile(FileName);
                    IsDirty = false;
                }
                finally
                {
                    _suppressDirty = false;
                }

                UpdateWindowTitle();
            }
            catch (Exception ex)
            {
                MessageBox.Show(
                    this,
                    "Failed to create definition.\r\n\r\n" + ex.Message,
                    "New failed",
                    MessageBoxButton.OK,
                    MessageBoxImage.Error);
            }
        }


        /// <summary>
        /// Returns false with filePath null when the dialog is cancelled. OverwritePrompt makes the
        /// dialog ask before an existing file is chosen.
        /// </summary>
        private bool TryPickNewManifestFile(out string filePath)
        {
            var dlg = new Microsoft.Win32.SaveFileDialog
            {
                Title = "Create new definition",
                Filter = "Simulator definition (*.simdef)|*.simdef",
                AddExtension = true,
                DefaultExt = ".simdef",
                OverwritePrompt = true
            };

            filePath = null;

            var result = dlg.ShowDialog(this);
            if (result != true)
                return false;

            filePath = dlg.FileName;
            return true;
        }




        /// <summary>
        /// Prompts about unsaved changes, then lets the user choose one existing .simdef file.
        /// </summary>
        private void OnOpen(object sender, ExecutedRoutedEventArgs e)
        {
            if (!EnsureChangesHandled("Open another definition?"))
                return;

            var dlg = new OpenFileDialog
            {
                Title = "Open definition",
                Filter = "Simulator definition (*.simdef)|*.simdef",
                CheckFileExists = true,
                Multiselect = false
            };

            var result = dlg.ShowDialog(this);
            if (result != true)
                return;

            try
            {
                // The file is loaded before any editor state is touched, so a failed load leaves
                // the current manifest, file name and dirty flag unchanged.
                var loaded = ExternalSimManifest.LoadFromFile(dlg.FileName);

                // Suppression keeps OnManifestChanged from flagging the newly loaded definition as
                // modified.
                _suppressDirty = true;
                try
                {
                    Manifest = loaded;
                    FileName = dlg.FileName;
                    IsDirty = false;
                }
                finally
                {
                    _suppressDirty = false;
                }

                UpdateWindowTitle();
            }
            catch (Exception ex)
            {
                MessageBox.Show(
                    this,
                    "Failed to open definition.\r\n\r\n" + ex.Message,
                    "Open failed",
                    MessageBoxButton.OK,
                    MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// With no file path, this falls through to the Save As dialog. IsDirty is cleared only
        /// after SaveToFile returns, so a failed write keeps the definition dirty, and
        /// EnsureChangesHandled relies on that.
        /// </summary>
        private void OnSave(object sender, ExecutedRoutedEventArgs e)
        {
            if (Manifest == null)
                return;

            if (string.IsNullOrWhiteSpace(FileName))
            {
                OnSaveAs(sender, e);
                return;
            }

            try
            {
                Manifest.SaveToFile(FileName);
                IsDirty = false;
                UpdateWindowTitle();
            }
            catch (Exception ex)
            {
                MessageBox.Show(
                    this,
                    "Failed to save definition.\r\n\r\n" + ex.Message,
                    "Save failed",
                    MessageBoxButton.OK,
                    MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// FileName and IsDirty change only after the write succeeds. A cancelled dialog or a
        /// failed save leaves the editor pointing at its previous file.
        /// </summary>
        private void OnSaveAs(object sender, ExecutedRoutedEventArgs e)
        {
            if (Manifest == null)
                return;

            var dlg = new SaveFileDialog
            {
                Title = "Save definition as",
                Filter = "Simulator definition (*.simdef)|*.simdef",
                AddExtension = true,
                DefaultExt = ".simdef",
                OverwritePrompt = true
            };

            var result = dlg.ShowDialog(this);
            if (result != true)
                return;

            try
            {
                Manifest.SaveToFile(dlg.FileName);
                FileName = dlg.FileName;
                IsDirty = false;
                UpdateWindowTitle();
            }
            catch (Exception ex)
            {
                MessageBox.Show(
                    this,
                    "Failed to save definition.\r\n\r\n" + ex.Message,
                    "Save failed",
                    MessageBoxButton.OK,
                    MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Cancels the close when the user picks Cancel in the unsaved-changes prompt, or when the
        /// chosen save did not clear IsDirty.
        /// </summary>
        private void SimManifestEditor_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (_closingFromCode) return;

            if (!EnsureChangesHandled("Close the editor?"))
            {
                e.Cancel = true;
            }
        }

        /// <summary>
        /// Returns true when the caller may go on. That happens when nothing is unsaved, when the
        /// user picks No and discards, or when Yes leads to a save that clears IsDirty. For
        /// example, if the user picks Yes on an untitled definition and then cancels Save As,
        /// IsDirty stays true and this returns false.
        /// </summary>
        private bool EnsureChangesHandled(string actionPrompt)
        {
            if (!IsDirty)
                return true;

            var r = MessageBox.Show(
                this,
                "You have unsaved changes.\r\n\r\nSave before continuing?",
                actionPrompt,
                MessageBoxButton.YesNoCancel,
                MessageBoxImage.Warning);

            if (r == MessageBoxResult.Cancel)
                return false;

            if (r == MessageBoxResult.No)
                return true;

            // r == Yes -> attempt save
            var wasDirty = IsDirty;
            // Routes through the same command as Ctrl+S, so OnSave decides between saving in place
            // and Save As.
            ApplicationCommands.Save.Execute(null, this);

            // If save failed/cancelled, IsDirty will still be true
            return !wasDirty || !IsDirty;
        }

        /// <summary>
        /// This is the single entry point used for change notifications, so suppression applies in
        /// one place.
        /// </summary>
        private void MarkDirtyUnlessSuppressed()
        {
            if (_suppressDirty)
                return;

            IsDirty = true;
        }

        /// <summary>
        /// For example, a dirty manifest whose FileName ends in mygame.simdef shows "*
        /// mygame.simdef - Game Definition Editor", and one with no file name shows "Untitled".
        /// </summary>
        private void UpdateWindowTitle()
        {
            var name = string.IsNullOrWhiteSpace(FileName) ? "Untitled" : System.IO.Path.GetFileName(FileName);
            Title = (IsDirty ? "* " : "") + name + " - Game Definition Editor";
        }

        /// <summary>
        /// Replaces UniqueId with a freshly generated Guid, but only when the user confirms with
        /// Yes.
        /// </summary>
        private async void RenewID_Click(object sender, RoutedEventArgs e)
        {
           var result = await SHMessageBox.Show("Are you sure you want to renew the definition unique ID?\r\n\r\nThis will identify this game as a new game.", "Confirm Renew ID", MessageBoxButton.YesNo, MessageBoxImage.Warning);
           if (result == System.Windows.Forms.DialogResult.Yes)
           {
               Manifest.UniqueId = Guid.NewGuid();
           }
        }

        /// <summary>
        /// The definition must have a file name because the logo is stored as a path relative to
        /// the definition's folder. The image must be exactly 460 by 215 pixels.
        /// </summary>
        private void SelectLogo_Click(object sender, RoutedEventArgs e)
        {
            if (Manifest == null)
                return;

            if (string.IsNullOrWhiteSpace(FileName))
            {
                MessageBox.Show(
                    this,
                    "Please save the definition before selecting a logo.\r\n\r\nThe logo path is stored relative to the definition file.",
                    "Definition not saved",
                    MessageBoxButton.OK,
                    MessageBoxImage.Warning);
                return;
            }

            var dlg = new OpenFileDialog
            {
                Title = "Select Logo (460x215 JPEG)",
                Filter = "JPEG Image (*.jpg;*.jpeg)|*.jpg;*.jpeg",
                CheckFileExists = true,
                Multiselect = false
            };

            var result = dlg.ShowDialog(this);
            if (result != true)
                return;

            try
            {
                // Validate dimensions
                var bmp = new BitmapImage();
                bmp.BeginInit();
                // With OnLoad caching, the whole image is decoded during EndInit, so PixelWidth
                // and PixelHeight can be read right away. Freeze then makes the bitmap read-only.
                bmp.CacheOption = BitmapCacheOption.OnLoad;
                bmp.CreateOptions = BitmapCreateOptions.DelayCreation;
                bmp.UriSource = new Uri(dlg.FileName);
                bmp.EndInit();
                bmp.Freeze();

                // Any other size is rejected with the actual dimensions shown. For example, a 920
                // by 430 image fails even though it has the same aspect ratio.
                if (bmp.PixelWidth != 460 || bmp.PixelHeight != 215)
                {
                    MessageBox.Show(
                        this,
                        $"Invalid image size.\r\n\r\nExpected: 460 x 215\r\nActual: {bmp.PixelWidth} x {bmp.PixelHeight}",
                        "Invalid dimensions",
                        MessageBoxButton.OK,
                        MessageBoxImage.Error);
                    return;
                }

                // The folder that contains the definition file is the base for the stored relative
                // path.
                var dir = System.IO.Path.GetDirectoryName(FileName);

                // Store relative path
                var rel = System.IO.PathNetCore.GetRelativePath(dir, dlg.FileName);
                
                Manifest.IconPath = rel;
                // Set explicitly, so the new logo path counts as an unsaved change.
                IsDirty = true;
            }
            catch (Exception ex)
            {
                MessageBox.Show(
                    this,
                    "Failed to load logo.\r\n\r\n" + ex.Message,
                    "Error",
                    MessageBoxButton.OK,
                    MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Adds a placeholder entry named "DummyProcess" for the user to rename.
        /// </summary>
        private void AddProcess_Click(object sender, RoutedEventArgs e)
        {
            Manifest.DetectionProcesses.Add(new ExternalSimProcessDetection() { ProcessName = "DummyProcess" });
        }

        private void DeleteProcess_Click(object sender, RoutedEventArgs e)
        {
            // The clicked button's data context is the detection row that the click removes.
            var item = (sender as FrameworkElement).GetDataContext<ExternalSimProcessDetection>();
            Manifest.DetectionProcesses.Remove(item);
        }

        private async void AddStandardField_Click(object sender, RoutedEventArgs e)
        {
            // The picker is given the field types that the definition already contains as standard
            // fields. If the picker returns OK, one new StandardField is added for each selected
            // type.
            var picker = new StandardFieldPicker(Manifest.TelemetryDefinition.Fields.OfType<StandardField>().Select(i => i.FieldType));
            var result = await picker.ShowDialogWindowAsync(this);
            if (result == System.Windows.Forms.DialogResult.OK)
            {
                foreach (var std in picker.GetSelected())
                {
                    Manifest.TelemetryDefinition.Fields.Add(new StandardField() { FieldType = std });
                }
            }
        }


        private void AddCustomField_Click(object sender, RoutedEventArgs e)
        {
            // Appends a custom field with the class defaults, such as a Length of 128.
            Manifest.TelemetryDefinition.Fields.Add(new CustomTelemetryField());
        }

        private async void DeleteField_Click(object sender, RoutedEventArgs e)
        {
            // The field comes from the clicked element's data context and is removed only after
            // the user confirms with OK.
            var item = (sender as FrameworkElement).GetDataContext<TelemetryField>();
            var result = await SHMessageBox.Show("Are you sure you want to delete this field ?.", "Confirm delete", MessageBoxButton.OKCancel, MessageBoxImage.Question);
            if (result == System.Windows.Forms.DialogResult.OK)
            {
                Manifest.TelemetryDefinition.Fields.Remove(item);
            }
        }

        /// <summary>
        /// Generates C# source from the current manifest and puts it on the clipboard, then shows a
        /// toast.
        /// </summary>
        private void GenerateCode_Click(object sender, RoutedEventArgs e)
        {
            var gen = new CSharpGenerator();
            var global = gen.Generate(Manifest);
            Clipboard.SetText(global);
            PluginManager.GetInstance().ToastManager.ShowInformation("Code copied to clipboard");
        }

        private async void Receiver_Click(object sender, RoutedEventArgs e)
        {
            // Opens the receiver test dialog for the current manifest and waits for it to close.
            var receiver = new ReceiverTester(Manifest);
            await receiver.ShowDialogWindowAsync(this);
        }

        /// <summary>
        /// Same flow as GenerateCode_Click, but uses the C++ Win32 generator.
        /// </summary>
        private void GenerateCodeCPP_Click(object sender, RoutedEventArgs e)
        {
            var gen = new CppWin32Generator();
            var global = gen.Generate(Manifest);
            Clipboard.SetText(global);
            PluginManager.GetInstance().ToastManager.ShowInformation("Code copied to clipboard");
        }

        /// <summary>
        /// These click handlers already run on the UI thread, so registration is re-read
        /// synchronously right after the change.
        /// </summary>
        private void RegisterManifest_Click(object sender, RoutedEventArgs e)
        {
            Manifest?.Register();
            UpdateRegistration(true);
        }

        private void UnregisterManifest_Click(object sender, RoutedEventArgs e)
        {
            Manifest?.Unregister();
            UpdateRegistration(true);
        }

        /// <summary>
        /// NormalizeOrder changes the field order, and with it the binary layout, which is why the
        /// user must confirm first.
        /// </summary>
        private async void Reorder_Click(object sender, RoutedEventArgs e)
        {
            var result = await SHMessageBox.Show("Are you sure you want to reorder the fields ?\r\n\r\nAfter reordering the binary will be changed and the sender must be updated.", "Confirm reorder", MessageBoxButton.OKCancel, MessageBoxImage.Exclamation);
            if (result == System.Windows.Forms.DialogResult.OK)
            {
                Manifest.TelemetryDefinition.NormalizeOrder();
            }
        }

        /// <summary>
        /// Follows the same rules as the logo selection but without any content check. The chosen
        /// .exe is stored as ExtractorProcessCommand, relative to the definition's folder.
        /// </summary>
        private void SelectExtractor_Click(object sender, RoutedEventArgs e)
        {
            if (Manifest == null)
                return;

            if (string.IsNullOrWhiteSpace(FileName))
            {
                MessageBox.Show(
                    this,
                    "Please save the definition before selecting a logo.\r\n\r\nThe extractor is stored relative to the definition file.",
                    "Definition not saved",
                    MessageBoxButton.OK,
                    MessageBoxImage.Warning);
                return;
            }

            var dlg = new OpenFileDialog
            {
                Title = "Select extractor",
                Filter = ".Exe (*.exe)|*.exe",
                CheckFileExists = true,
                Multiselect = false
            };

            var result = dlg.ShowDialog(this);
            if (result != true)
                return;

            try
            {
                var dir = System.IO.Path.GetDirectoryName(FileName);

                // Store relative path
                var rel = System.IO.PathNetCore.GetRelativePath(dir, dlg.FileName);

                Manifest.ExtractorProcessCommand = rel;
                IsDirty = true;
            }
            catch (Exception ex)
            {
                MessageBox.Show(
                    this,
                    "Failed to select extractor.\r\n\r\n" + ex.Message,
                    "Error",
                    MessageBoxButton.OK,
                    MessageBoxImage.Error);
            }
        }
    }
}
