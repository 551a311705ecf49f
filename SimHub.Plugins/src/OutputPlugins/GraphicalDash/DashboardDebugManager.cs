/*
 * Runs the dashboard being edited as a live preview window and exposes its state to bound UI. Run
 * validates the dashboard, saves it when needed, loads a model from the editor, applies workspace
 * overrides, and opens a window with screen switching cancelled and F5 bound to Stop. Model errors
 * collect in Errors. When the window closes, a changed window position is stored and the editor is
 * marked modified. ResetPosition drops the stored position and reopens the preview if it was
 * running.
 */
#region

using System;
using System.Collections.Concurrent;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Input;

using GameReaderCommon;

using Newtonsoft.Json;

using SimHub.Plugins.OutputPlugins.Dash.TemplatingCommon;
using SimHub.Plugins.OutputPlugins.GraphicalDash.Dock;

#endregion

namespace SimHub.Plugins.OutputPlugins.GraphicalDash;

public class DashboardDebugManager : INotifyPropertyChanged
{
    private DashWindowController dashWindowController;
    private EditorModel         editor;
    private bool                isRunning;
    private WindowPositionSettings windowPositionSettings;

    /// <summary>
    /// Serialized to JSON. The key is the dashboard file name without extension, lower-cased, as
    /// built in GetDashSettingsStore.
    /// </summary>
    [JsonProperty] private ConcurrentDictionary<string, Plugins.SettingsBuilderModule.ExternalSettingsValuesStore>
        _dashSettingsStores = new();

    public event PropertyChangedEventHandler PropertyChanged;

    [JsonIgnore] public EditorModel Editor { get => editor; set => SetField(ref editor, value); }

    [JsonIgnore] public bool IsRunning { get => isRunning; set => SetField(ref isRunning, value); }

    [JsonIgnore] public ObservableCollection<ErrorEventArgs> Errors { get; } = new();

    public WindowPositionSettings WindowPositionSettings
    {
        get => windowPositionSettings;
        set => SetField(ref windowPositionSettings, value);
    }

    public Plugins.SettingsBuilderModule.ExternalSettingsValuesStore GetDashSettingsStore(string dashCode,
                                                                                          string contextId)
    {
        // For example, "C:\Dashes\MyDash.djson" and "mydash" both map to the key "mydash" and so
        // share one store. GetOrAdd creates an empty store the first time a key is requested.
        return _dashSettingsStores.GetOrAdd(System.IO.Path.GetFileNameWithoutExtension(dashCode).ToLowerInvariant(),
                                            code => new Plugins.SettingsBuilderModule.
                                                ExternalSettingsValuesStore());
    }

    public void Run(Window ownerWindow)
    {
        // A failed check returns early, so Errors and IsRunning stay as they were.
        if(!Editor.ValidityChecks(Editor.Dashboard))
        {
            return;
        }

        Errors.Clear();

        Editor.LoadDashboardParameters();

        // WebView2 rendering forces a save even when SaveOnRun is off.
        if(Workspace.This.WorkspaceSettings.SaveOnRun ||
           Editor.DashParameters.GetRenderMode() == RenderMode.HTMLWebView2)
        {
            Editor.Save(false);
        }

        // The overrides below are set on this returned model, not on Editor.Dashboard.
        var model = EditorModel.LoadFromModel(Editor, false, null);

        if(Workspace.This.WorkspaceSettings.UnlockAllScreens)
        {
            model.Dashboard.UnlockAllScreens = true;
        }

        if(Workspace.This.WorkspaceSettings.StartActiveEditorScreen)
        {
            // Finds the preview's screen by the ScreenId of the screen selected in the editor.
            model.Dashboard.SelectedScreen = model.Dashboard.GetScreenById(Editor.Dashboard.SelectedScreen.ScreenId);
        }

        model.OnError += Model_OnError;

        // The window gets an owner only when UseEditorChildWindow is set. A null
        // WindowPositionSettings falls back to a default instance.
        dashWindowController =
            EditorModel.CreateDashboardWindow(model,
                                              new DashboardRunParameters
                                              {
                                                  OwnerWindow =
                                                      Workspace.This.WorkspaceSettings.UseEditorChildWindow
                                                          ? ownerWindow
                                                          : null,
                                                  WindowPositionSettings =
                                                      WindowPositionSettings ?? new WindowPositionSettings(),
                                                  NoWindowActivate = false, ShowTopMostButton = true
                                              });
        // Cancelling both switch events keeps the preview on its current screen.
        dashWindowController.OnSwitchNext +=
            (DashWindowController s, DashSwitchEventArgs e) => { e.Cancel = true; };

        dashWindowController.OnSwitchPrevious +=
            (DashWindowController s, DashSwitchEventArgs e) => { e.Cancel = true; };

        dashWindowController.AddCommandBinding(new KeyGesture(Key.F5),
                                               (s, e) => { Stop(); });

        dashWindowController.Closed += CurrentWindow_Closed;
        dashWindowController.Show();

        // Set after Show; CurrentWindow_Closed resets it to false.
        IsRunning = true;
    }

    private void Model_OnError(object sender, ErrorEventArgs e)
    {
        Errors.Add(e);
    }


    private void CurrentWindow_Closed(DashWindowController controller, CloseReason reason)
    {
        // The editor is marked modified only when the position really changed, so just opening and
        // closing the preview leaves it unmodified.
        var newWindowPositionSettings = controller.GetWindowPositionSettings();
        if(!newWindowPositionSettings.Equals(WindowPositionSettings))
        {
            WindowPositionSettings = newWindowPositionSettings;
            Editor.Modified        = true;
        }

        IsRunning = false;

        // Focus goes back to the owner before the controller reference is cleared.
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
        // The flag and owner are read before Close, because the Closed handler clears IsRunning
        // and the controller.
        var wasRunning = IsRunning;
        var owner      = dashWindowController?.OwnerWindow;
        dashWindowController?.Close();
        // With null, Run falls back to default position settings.
        WindowPositionSettings = null;
        if(wasRunning)
        {
            Run(owner);
        }
    }

    protected void OnPropertyChanged(PropertyChangedEventArgs eventArgs)
    {
        PropertyChanged?.Invoke(this, eventArgs);
    }

    private void SetField<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
    {
        // Equal values raise no PropertyChanged. CallerMemberName fills in the name of the calling
        // property.
        if(Equals(field, value))
        {
            return;
        }

        field = value;
        OnPropertyChanged(new PropertyChangedEventArgs(propertyName));
    }
}
