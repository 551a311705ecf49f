using Newtonsoft.Json;
using PropertyChanged;
using SimHub.Plugins.OutputPlugins.Dash.TemplatingCommon;
using SimHub.Plugins.OutputPlugins.GraphicalDash.Dock;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using ErrorEventArgs = SimHub.Plugins.OutputPlugins.Dash.TemplatingCommon.ErrorEventArgs;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash
{
    [AddINotifyPropertyChangedInterface]
    public class DashboardDebugManager : INotifyPropertyChanged
    {
        private DashWindowController dashWindowController;

        public event PropertyChangedEventHandler PropertyChanged;

        [JsonIgnore]
        public ObservableCollection<ErrorEventArgs> Errors { get; } = new ObservableCollection<ErrorEventArgs>();

        [JsonIgnore]
        public EditorModel Editor { get; set; }

        [JsonIgnore]
        public bool IsRunning { get; set; }

        public WindowPositionSettings WindowPositionSettings { get; set; } = null;

        public void Run(Window ownerWindow)
        {
            // Only actual errors are hindering execution
            if (!(Editor.ValidityChecks(Editor.Dashboard)))
            {
                return;
            }

            Errors.Clear();

            // parse potential changes in model and push it in dashboard instance, in case of front commands currently set
            Editor.LoadDashboardParameters();

            // Save the editor state if required (this will save custom components)
            if (Workspace.This.WorkspaceSettings.SaveOnRun || Editor.DashParameters.GetRenderMode() == RenderMode.HTMLWebView2)
            {
                Editor.Save(false);
            }

            // Now the model to use
            var modelToUse = EditorModel.LoadFromModel(Editor, false, null);

            if (Workspace.This.WorkspaceSettings.UnlockAllScreens)
            {
                modelToUse.Dashboard.UnlockAllScreens = true;
            }

            if (Workspace.This.WorkspaceSettings.StartActiveEditorScreen)
            {
                // The screen is found by the editor screen's ScreenId inside the copy, because the
                // copy has its own screen objects.
                modelToUse.Dashboard.SelectedScreen = modelToUse.Dashboard.GetScreenById(Editor.Dashboard.SelectedScreen.ScreenId);
            }

            modelToUse.OnError += Model_OnError;
            dashWindowController = EditorModel.CreateDashboardWindow(modelToUse,
                new DashboardRunParameters()
                {
                    OwnerWindow = Workspace.This.WorkspaceSettings.UseEditorChildWindow ? ownerWindow : null,
                    WindowPositionSettings = WindowPositionSettings ?? new WindowPositionSettings(),
                    NoWindowActivate = false,
                    ShowTopMostButton = true
                });

            // Switching to the next or previous dashboard is cancelled, so the test window stays
            // on this dashboard.
            dashWindowController.OnSwitchNext += (s, e) => e.Cancel = true;
            dashWindowController.OnSwitchPrevious += (s, e) => e.Cancel = true;

            // F5 inside the test window stops the run.
            dashWindowController.AddCommandBinding(new KeyGesture(System.Windows.Input.Key.F5), (s, e) => Stop());
            dashWindowController.Closed += CurrentWindow_Closed;

            // this will also blow up in case this instance doesn't have the handle yet...
            dashWindowController.Show();
            IsRunning = true;
        }

        private void Model_OnError(object sender, ErrorEventArgs e)
        {
            Errors.Add(e);
        }

        private void CurrentWindow_Closed(DashWindowController controller, CloseReason reason)
        {
            var windowPositionSettings = controller.GetWindowPositionSettings();

            // Equals returns false for a null argument, so the first close always stores the
            // settings and marks the editor as modified.
            if (!windowPositionSettings.Equals(WindowPositionSettings))
            {
                WindowPositionSettings = windowPositionSettings;
                // Save only if window is actually opened in the debugger
                Editor.Modified = true;
            }

            IsRunning = false;

            // The owner is reactivated after the run. OwnerWindow is null when no child window was
            // used, and the null-conditional covers that.
            dashWindowController?.OwnerWindow?.Activate();
            dashWindowController?.OwnerWindow?.Focus();
            dashWindowController = null;
        }

        public void Stop()
        {
            dashWindowController?.Close();
        }

        internal void ResetPosition()
        {
            // The running state and owner are captured before Close, because the Closed handler
            // clears IsRunning and the controller.
            var running = IsRunning;
            var owner = dashWindowController?.OwnerWindow;
            dashWindowController?.Close();
            WindowPositionSettings = null;
            if (running) Run(owner);
        }
    }
}
