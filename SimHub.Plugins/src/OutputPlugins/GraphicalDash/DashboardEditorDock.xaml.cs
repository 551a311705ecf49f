/*
 * Hosts the docked dashboard editor window around the shared Workspace.This singleton, which
 * becomes its data context after its settings are loaded. On first load the AvalonDock layout is
 * restored from a config file, and on close it is written back unless a reset was requested.
 * Keyboard shortcuts and menu handlers forward to the active document's EditorModel or open
 * workspace tool panels, so most actions depend on Workspace.This.ActiveDocument. Closing first
 * closes every open file; if one refuses, the window stays open and neither layout nor settings
 * are saved.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using System.Windows.Input;
using AvalonDock.Layout.Serialization;
using AvalonDock.Themes;
using SimHub.Plugins.OutputPlugins.GraphicalDash.Dock;
using SimHub.Plugins.OutputPlugins.GraphicalDash.Models;
using SimHub.Plugins.OutputPlugins.GraphicalDash.UI;
using SimHub.Plugins.UI;
using SimHub.Plugins.UI.Scaling;
using TaltaZa;
using TaltaZa.WPF;
using TaltaZa.WPF.MaximizerFix;
using TaltaZa.WPF.WindowPlacementStore;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash
{
    public partial class DashboardEditorDock : SHMetroWindow, IDockableWindowHost
    {
        /// <summary>
        /// Created in the constructor with this window and kept for the window's lifetime.
        /// </summary>
        private FakeMaximizer fakeMaximizer;

        /// <summary>
        /// Supplies a FakeWindowsPeer in place of WPF's default window peer, so UI automation
        /// queries on this window reach that peer type.
        /// </summary>
        protected override AutomationPeer OnCreateAutomationPeer()
        {
            return new FakeWindowsPeer(this);
        }

        protected override void OnGotFocus(RoutedEventArgs e)
        {
            base.OnGotFocus(e);
            // Base focus handling runs first, then automation clients are dropped; OnClosing and
            // the Closing handler repeat the same call.
            AutomationHelper.RemoveAutomationClients(this);
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            AutomationHelper.RemoveAutomationClients(this);
            base.OnClosing(e);
        }

        /// <summary>
        /// InitializeComponent must run first because LoadTheme and the layout code use the
        /// XAML-created dockManager. Workspace settings are loaded before the workspace becomes the
        /// DataContext, and restoring the layout is deferred to Loaded.
        /// </summary>
        public DashboardEditorDock()
        {
            InitializeComponent();

            this.fakeMaximizer = new FakeMaximizer(this);

            new JsonPlacementPersister().Attach(this);

            Workspace.This.LoadWorkspaceSettings();
            this.DataContext = Workspace.This;

            Loaded += MainWindow_Loaded;
            Closed += DashboardEditorDock_Closed;
            Closing += DashboardEditorDock_Closing;

            LoadTheme();

            RegisterShortcuts();
        }

        /// <summary>
        /// Each shortcut is a new RoutedCommand with one KeyGesture, bound through this window's
        /// CommandBindings, so a key bubbling up from any focused element triggers it unless that
        /// element handles the key first. Editing shortcuts go through null-conditional chains and
        /// do nothing without an active document, while the function-key shortcuts show workspace
        /// panels directly.
        /// </summary>
        private void RegisterShortcuts()
        {
            var cmdSave = new RoutedCommand();
            cmdSave.InputGestures.Add(new KeyGesture(Key.S, ModifierKeys.Control));
            this.CommandBindings.Add(new CommandBinding(cmdSave, MenuSave_Click));

            var cmdFocus = new RoutedCommand();
            cmdFocus.InputGestures.Add(new KeyGesture(Key.F7, ModifierKeys.None));
            this.CommandBindings.Add(new CommandBinding(cmdFocus, MenuFocus_Click));

            var cmdUndo = new RoutedCommand();
            cmdUndo.InputGestures.Add(new KeyGesture(Key.Z, ModifierKeys.Control));
            this.CommandBindings.Add(new CommandBinding(cmdUndo, MenuUndo_Click));

            var cmdCut = new RoutedCommand();
            cmdCut.InputGestures.Add(new KeyGesture(Key.X, ModifierKeys.Control));
            this.CommandBindings.Add(new CommandBinding(cmdCut, (o, ke) => { Workspace.ActiveDocument?.Model?.Commands?.Cut(false); }));

            var cmdCopy = new RoutedCommand();
            cmdCopy.InputGestures.Add(new KeyGesture(Key.C, ModifierKeys.Control));
            this.CommandBindings.Add(new CommandBinding(cmdCopy, (o, k) => { Workspace.ActiveDocument?.Model?.Commands?.Copy(false); }));

            var cmdPaste = new RoutedCommand();
            cmdPaste.InputGestures.Add(new KeyGesture(Key.V, ModifierKeys.Control));
            this.CommandBindings.Add(new CommandBinding(cmdPaste, (o, k) => { Workspace.ActiveDocument?.Model?.Commands?.Paste(false); }));

            var cmdGroupLayer = new RoutedCommand();
            cmdGroupLayer.InputGestures.Add(new KeyGesture(Key.G, ModifierKeys.Control));
            this.CommandBindings.Add(new CommandBinding(cmdGroupLayer, (o, k) => { Workspace.ActiveDocument?.Model?.Commands?.CreateLayerFromSelection(); }));

            var cmdGroupGroup = new RoutedCommand();
            // KeyGesture matches modifiers exactly, so Ctrl+Shift+G does not also fire the Ctrl+G
            // layer grouping above.
            cmdGroupGroup.InputGestures.Add(new KeyGesture(Key.G, ModifierKeys.Control | ModifierKeys.Shift));
            this.CommandBindings.Add(new CommandBinding(cmdGroupGroup, (o, k) => { Workspace.ActiveDocument?.Model?.Commands?.CreateGroupFromSelection(); }));

            var cmdEsc = new RoutedCommand();
            cmdEsc.InputGestures.Add(new KeyGesture(Key.Escape, ModifierKeys.None));
            this.CommandBindings.Add(new CommandBinding(cmdEsc, (o, ek) => { Workspace.ActiveDocument?.Model?.Commands?.DismissOpenedGroup(); }));

            var cmdProperties = new RoutedCommand();
            cmdProperties.InputGestures.Add(new KeyGesture(Key.F4, ModifierKeys.None));
            this.CommandBindings.Add(new CommandBinding(cmdProperties, (o, ek) => { Workspace.This.ControlProperties.Show(); }));

            var cmdOverview = new RoutedCommand();
            cmdOverview.InputGestures.Add(new KeyGesture(Key.F3, ModifierKeys.None));
            this.CommandBindings.Add(new CommandBinding(cmdOverview, (o, ek) => { Workspace.This.ScreensOverview.Show(); }));

            var cmdHierarchy = new RoutedCommand();
            cmdHierarchy.InputGestures.Add(new KeyGesture(Key.F2, ModifierKeys.None));
            this.CommandBindings.Add(new CommandBinding(cmdHierarchy, (o, ek) => { Workspace.This.DashboardScreenHierarchy.Show(); }));

            var cmdToolBox = new RoutedCommand();
            cmdToolBox.InputGestures.Add(new KeyGesture(Key.F1, ModifierKeys.None));
            this.CommandBindings.Add(new CommandBinding(cmdToolBox, (o, ek) => { Workspace.This.DashboardEditorToolBox.Show(); }));

            var cmdRun = new RoutedCommand();
            cmdRun.InputGestures.Add(new KeyGesture(Key.F5, ModifierKeys.None));
            // ToggleRun reads Model without null checks, so the shortcut only calls it when an
            // active document with a model exists.
            this.CommandBindings.Add(new CommandBinding(cmdRun, (o, ek) => { if (Workspace.ActiveDocument?.Model != null) ToggleRun(); }));

            var cmdSelItemPrev = new RoutedCommand();
            cmdSelItemPrev.InputGestures.Add(new KeyGesture(Key.F6, ModifierKeys.None));
            this.CommandBindings.Add(new CommandBinding(cmdSelItemPrev, (o, ek) => { Workspace.This.DashboardEditorSelectedItemPreview.Show(); }));

            var cmdConnectors = new RoutedCommand();
            cmdConnectors.InputGestures.Add(new KeyGesture(Key.F8, ModifierKeys.None));
            this.CommandBindings.Add(new CommandBinding(cmdConnectors, (o, ek) => { Workspace.This.DashboardScreenProperties.Show(); }));

            var cmdErrors = new RoutedCommand();
            cmdErrors.InputGestures.Add(new KeyGesture(Key.F9, ModifierKeys.None));
            this.CommandBindings.Add(new CommandBinding(cmdErrors, (o, ek) => { Workspace.This.ErrorsViewer.Show(); }));

            var cmdDashboardImages = new RoutedCommand();
            cmdDashboardImages.InputGestures.Add(new KeyGesture(Key.F10, ModifierKeys.None));
            this.CommandBindings.Add(new CommandBinding(cmdDashboardImages, (o, ek) => { Workspace.This.DashboardImages.Show(); }));

            var cmdVariables = new RoutedCommand();
            cmdVariables.InputGestures.Add(new KeyGesture(Key.F11, ModifierKeys.None));
            this.CommandBindings.Add(new CommandBinding(cmdVariables, (o, ek) => { Workspace.This.DashboardVariablesViewModel.Show(); }));
        }

        private void LoadTheme()
        {
            dockManager.Theme = new Vs2013DarkTheme();
        }

        private void DashboardEditorDock_Closed(object sender, EventArgs e)
        {
            // Workspace.This is shared static state; clearing DataContext detaches this closed
            // window's bindings from it.
            DataContext = null;
        }

        private void MenuUndo_Click(object sender, ExecutedRoutedEventArgs e)
        {
            Workspace.ActiveDocument?.Model?.Commands?.Undo();
        }
        private void MenuFocus_Click(object sender, ExecutedRoutedEventArgs e)
        {
            Workspace.ActiveDocument?.Model?.EditorHost?.FocusEditor();
        }
        private void MenuSave_Click(object sender, ExecutedRoutedEventArgs e)
        {
            // Saving starts only when a document is active and its model is not already saving;
            // setting IsSaving before calling Save keeps a repeated Ctrl+S from starting a second
            // save.
            if (Workspace.ActiveDocument != null && !Workspace.ActiveDocument.Model.IsSaving == true)
            {
                Workspace.ActiveDocument.Model.IsSaving = true;
                Workspace.ActiveDocument.Model?.Save(false);
            }
        }

        /// <summary>
        /// Shorthand so handlers can write Workspace.X; it reads the singleton on every access.
        /// </summary>
        private Workspace Workspace => Workspace.This;

        private void DashboardEditorDock_Closing(object sender, CancelEventArgs e)
        {
            AutomationHelper.RemoveAutomationClients(this);
            // If any file refuses to close, cancelling here keeps the window open and skips the
            // layout and settings writes below; files closed before the refusal stay closed.
            if (!CloseAllFiles())
            {
                e.Cancel = true;
                return;
            }

            // ResetLayout is set by the reset-layout menu, which has already deleted the layout
            // file; skipping the write here leaves no file, so the next load keeps the default
            // layout. The flag is then cleared so later closes save the layout again.
            if (Workspace.WorkspaceSettings.ResetLayout == false)
            {
                var ser = new XmlLayoutSerializer(dockManager);

                // Relative path, resolved against the process's current working directory;
                // MainWindow_Loaded creates the folder it sits in.
                ser.Serialize(@"PluginsData\Common\DashStudioLayout.config");
            }
            Workspace.WorkspaceSettings.ResetLayout = false;

            Workspace.This.SaveWorkspaceSettings();
        }

        private void CreateNewWidget_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The new widget goes in the same directory as the active document's file. With no
                // active document, reading Model throws, and the catch below shows the exception
                // text.
                EditorModel.CreateNewDashBoard(this, "New widget", false, System.IO.Path.GetDirectoryName(Model.FileName), m =>
                {
                    m.Dashboard.BaseHeight = 400;
                    m.Dashboard.BaseWidth = 400;

                    m.Save(true);
                    // The new widget is saved first, then opened and made the active document.
                    Workspace.This.ActiveDocument = Workspace.This.Open(m);
                });
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString());
            }
        }

        /// <summary>
        /// No null checks: throws when there is no active document, so callers rely on one being
        /// open.
        /// </summary>
        private EditorModel Model => Workspace.This.ActiveDocument.Model;
        private void Menu_Edit_Copy_Click(object sender, RoutedEventArgs e)
        {
            Model.Commands.Copy(false);
        }

        private void Menu_Edit_Cut_Click(object sender, RoutedEventArgs e)
        {
            Model.Commands.Cut(false);
        }

        private void Menu_Edit_Paste_Click(object sender, RoutedEventArgs e)
        {
            Model.Commands.Paste(false);
        }

        public AvalonDock.DockingManager DockingManager => dockManager;

        private void CreateNewWidgetFromSelection_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                EditorModel.CreateNewDashBoard(this, "New widget", false, System.IO.Path.GetDirectoryName(Model.FileName), m =>
                {
                    // Model still refers to the source document here, because ActiveDocument is
                    // switched only at the end of this callback.
                    var selected = Model.Dashboard.SelectedScreen.GetSelectedItems(true);

                    if (selected.Count > 0)
                    {
                        // The new widget's size is the bounding box of the selection. Example:
                        // items at (Left 10, Top 20, 30×40) and (Left 50, Top 5, 10×10) give
                        // minLeft 10, minTop 5, maxRight 60, maxBottom 60, so BaseWidth 50 and
                        // BaseHeight 55. The int casts truncate fractional sizes.
                        var minTop = selected.Min(i => i.Top);
                        var minLeft = selected.Min(i => i.Left);

                        var maxRight = selected.Max(i => i.Left + i.Width);
                        var maxBottom = selected.Max(i => i.Top + i.Height);

                        m.Dashboard.BaseHeight = (int)(maxBottom - minTop);
                        m.Dashboard.BaseWidth = (int)(maxRight - minLeft);
                        var screen = m.Dashboard.Screens.First();

                        foreach (var i in selected)
                        {
                            // Each clone is shifted so the bounding box starts at 0,0 in the new
                            // widget; in the example the items land at (0,15) and (40,0). The
                            // original is then removed from the source screen through its
                            // Commands.
                            var ci = i.JsonClone();
                            ci.Left -= minLeft;
                            ci.Top -= minTop;

                            screen.AddItem(ci);
                            Model.Commands.RemoveItem(i);
                        }

                        // The widget is saved before the source screen gets a WidgetItem whose
                        // FileName is built from m.Name plus ".djson".
                        m.Save(true);

                        // The widget item sits at the selection's old top-left, so the moved
                        // content stays where it was on the source screen.
                        Model.Dashboard.SelectedScreen.AddItem(new WidgetItem() { Name = m.Name, Left = minLeft, Top = minTop, AutoSize = true, FileName = m.Name + ".djson" });
                    }
                    else
                    {
                        // With nothing selected this falls back to the same empty 400×400 widget
                        // as CreateNewWidget_Click.
                        m.Dashboard.BaseHeight = 400;
                        m.Dashboard.BaseWidth = 400;
                    }

                    m.Save(true);
                    Workspace.This.ActiveDocument = Workspace.This.Open(m);
                });
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString());
            }
        }

        /// <summary>
        /// Iterates a snapshot of Files and returns true at the first file with unsaved work; with
        /// no open files it returns false.
        /// </summary>
        public bool HasUnsavedWork()
        {
            foreach (var f in Workspace.This.Files.ToList())
            {
                if (Workspace.This.HasUnsavedWork(f))
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Iterates a copy so the loop is unaffected if Close changes Files. Stops at the first
        /// file Close refuses, passing this window to Close; an empty workspace returns true.
        /// </summary>
        public bool CloseAllFiles()
        {
            foreach (var f in Workspace.This.Files.ToList())
            {
                if (!Workspace.This.Close(f, this))
                    return false;
            }

            return true;
        }

        private void MainWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // Loaded can fire more than once for a window; unsubscribing restores the layout only
            // on the first load.
            Loaded -= MainWindow_Loaded;

            XmlLayoutSerializer serializer = new XmlLayoutSerializer(dockManager);
            serializer.LayoutSerializationCallback += (s, args) =>
            {
                // Each serialized content entry is kept as the serializer supplied it.
                args.Content = args.Content;
            };

            // The folders are created here so the layout write in the Closing handler has a
            // directory to write into; CreateDirectory does nothing when they already exist.
            Directory.CreateDirectory("PluginsData");
            Directory.CreateDirectory("PluginsData\\Common");

            // Without a saved layout file, the layout defined in XAML stays in place.
            if (File.Exists(@"PluginsData\Common\DashStudioLayout.config"))
            {
                serializer.Deserialize(@"PluginsData\Common\DashStudioLayout.config");
            }
        }

        private void MenuItemManageScreens_Click(object sender, RoutedEventArgs e)
        {
            Workspace.ActiveDocument.Model.ShowScreenEditor(this, null);
        }

        private void MenuItemManageImages_Click(object sender, RoutedEventArgs e)
        {
            // The same model is given as both DataContext and Model, and the dialog is modal with
            // this window as owner.
            new DashboardImages() { DataContext = Workspace.This.ActiveDocument.Model, Model = Workspace.This.ActiveDocument.Model }.ShowDialogWindow(this);
        }

        private void MenuDashboardProperties_Click(object sender, RoutedEventArgs e)
        {
            new DashboardProperties() { DataContext = Workspace.This.ActiveDocument.Model }.ShowDialogWindow(this);
        }

        private void MenuCarClassColors_Click(object sender, RoutedEventArgs e)
        {
            new DashboardCarClassOverridesEditorDialog() { CarClasses = Workspace.This.ActiveDocument.Model.Dashboard.CarClassColorsOverrides }.ShowDialogWindow(this);
        }

        private void MenuCrop_Click(object sender, RoutedEventArgs e)
        {
            Workspace.This.ActiveDocument.Model.CropDashboard();
        }

        private void MenuResetPosition_Click(object sender, RoutedEventArgs e)
        {
            Workspace.This.ActiveDocument.Model.Dashboard.DashboardDebugManager.ResetPosition();
        }

        private void MenuDashboardRun_Click(object sender, RoutedEventArgs e)
        {
            ToggleRun();
        }

        /// <summary>
        /// Run receives this window; Stop takes no arguments, so each call flips the active
        /// dashboard between running and stopped.
        /// </summary>
        private void ToggleRun()
        {
            if (Model.Dashboard.DashboardDebugManager.IsRunning)
            {
                Model.Dashboard.DashboardDebugManager.Stop();
            }
            else
            {
                Model.Dashboard.DashboardDebugManager.Run(this);
            }
        }

        private void EditorSettings_Click(object sender, RoutedEventArgs e)
        {
            var dlg = new DashboardEditorSettings();
            dlg.ShowDialogWindow(this, () =>
            {
                // CurrentTopToBottomLayers holds the layer order in effect, and TopToBottomLayers
                // holds the setting just saved in the dialog. Only a change triggers the refresh
                // below.
                if (Workspace.WorkspaceSettings.CurrentTopToBottomLayers != Workspace.WorkspaceSettings.TopToBottomLayers)
                {
                    Workspace.WorkspaceSettings.CurrentTopToBottomLayers = Workspace.WorkspaceSettings.TopToBottomLayers;

                    var screen = Model.Dashboard.SelectedScreen;
                    // Setting SelectedScreen to null and then back changes the property twice, so
                    // anything reacting to SelectedScreen runs again for the same screen and picks
                    // up the new layer order.
                    Model.Dashboard.SelectedScreen = null;
                    Model.Dashboard.SelectedScreen = screen;
                }
            });
        }

        private void WindowDrop(object sender, DragEventArgs e)
        {
            string[] filenames = null;

            if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                // Dropped data that is not a file list leaves filenames null, and the method
                // returns without opening anything.
                filenames = e.Data.GetData(DataFormats.FileDrop, true) as string[];
            }

            if (filenames == null || !filenames.Any())
                return;

            foreach (var filename in filenames)
            {
                // Every dropped file is loaded and opened as a document, but ActiveDocument is not
                // changed.
                Workspace.This.Open(EditorModel.LoadFromFile(filename));
            }
        }

        private void MenuOpenDashboardfolder_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Starting a process with a folder path opens that folder with the shell. Failures
                // are only written to the log.
                System.Diagnostics.Process.Start(new FileInfo(Workspace.This.ActiveDocument.Model.FileName).DirectoryName);
            }
            catch (Exception ex)
            {
                Logging.Current.Error(ex.ToString());
            }
        }

        /// <summary>
        /// Deleting the layout file and setting ResetLayout together make the next close skip
        /// saving the current layout, so the next start uses the default layout.
        /// </summary>
        private void ResetLayoutClick_Click(object sender, RoutedEventArgs e)
        {
            if (File.Exists(@"PluginsData\Common\DashStudioLayout.config"))
            {
                File.Delete(@"PluginsData\Common\DashStudioLayout.config");
            }
            Workspace.WorkspaceSettings.ResetLayout = true;
            Workspace.SaveWorkspaceSettings();
            MessageBox.Show($"Layout will be resetted at the next dash studio editor startup.");
        }

        private void MenuAlwaysOnTop_CLick(object sender, RoutedEventArgs e)
        {
            // Each click flips Topmost, keeping the editor above other windows or releasing it.
            this.Topmost = !this.Topmost;
        }

        private void MenuOpenDashboardJSfolder_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The folder is created first so that Process.Start has an existing folder to
                // open.
                Directory.CreateDirectory(Workspace.This.ActiveDocument.Model.JSExtensionsFolder);
                System.Diagnostics.Process.Start(new DirectoryInfo(Workspace.This.ActiveDocument.Model.JSExtensionsFolder).FullName);
            }
            catch (Exception ex)
            {
                Logging.Current.Error(ex.ToString());
            }
        }

        private void MenuOpenDashboardGifsfolder_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Same pattern as the JS extensions folder: the folder is created if missing,
                // opened in the shell, and errors are logged.
                Directory.CreateDirectory(Workspace.This.ActiveDocument.Model.GifsFolder);
                System.Diagnostics.Process.Start(
                    new DirectoryInfo(Workspace.This.ActiveDocument.Model.GifsFolder).FullName);
            }
            catch (Exception ex)
            {
                Logging.Current.Error(ex.ToString());
            }
        }

        private void MenuOpenDashboardVideofolder_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Same pattern for the videos folder: it is created before opening, and any
                // failure goes only to the log.
                Directory.CreateDirectory(Workspace.This.ActiveDocument.Model.VideosFolder);
                System.Diagnostics.Process.Start(
                    new DirectoryInfo(Workspace.This.ActiveDocument.Model.VideosFolder).FullName);
            }
            catch (Exception ex)
            {
                Logging.Current.Error(ex.ToString());
            }
        }
    }
}
