/*
 * Owns one dashboard window (DashWindowV2) and the loaded EditorModel it shows. A controller joins
 * a static registry when Show is called and leaves it when its window closes. Static methods send
 * file changes, plugin messages, dash cycling and actions to every registered controller, taking a
 * lock and working over a copy of the registry. Switching dashboards, restarting or changing
 * transparency reloads the model from file, and may rebuild the window while keeping its position,
 * renderer, placement layer and key bindings. The property setters raise PropertyChanged and move
 * event subscriptions between old and new models and windows.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;

using PropertyChanged;
using SimHub.Plugins.OutputPlugins.GraphicalDash.Behaviors;
using SimHub.Plugins.OutputPlugins.GraphicalDash.Models;
using SimHub.Plugins.OutputPlugins.GraphicalDash.Render;
using SimHub.Plugins.OutputPlugins.GraphicalDash.Windows;
using SimHub.Plugins.UI;
using TaltaZa;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash
{
    public class DashWindowController : INotifyPropertyChanged
    {
        /// <summary>
        /// Holds controllers that have been shown. Show adds to it and Window_Closed removes from
        /// it, in both cases under _lockObject.
        /// </summary>
        private static readonly HashSet<DashWindowController> ActiveControllers = new HashSet<DashWindowController>();
        private static object _lockObject = new object();

        /// <summary>
        /// Every binding added through AddCommandBinding is kept here so that RecreateWindow can
        /// copy it onto a replacement window.
        /// </summary>
        private readonly List<CommandBinding> commands = new List<CommandBinding>();

        private EditorModel currentModel;
        private Window OwnerWindowInternal;
        private bool AutoStartInternal;
        private ActionBindingParameters externalActionBindingParameters;
        private DashWindowV2 windowInternal;
        /// <summary>
        /// Set by Close so that Window_Closed reports CloseReason.External instead of a monitor
        /// loss or no reason.
        /// </summary>
        private bool IsExternalClosing;

        /// <summary>
        /// The window initializer sets Controller, and the Window setter then wires its events
        /// through OnWindowChanged. That setter also overwrites OwnerWindow with the window's
        /// Owner. The controller receives no broadcasts until Show is called.
        /// </summary>
        public DashWindowController(EditorModel model, DashboardRunParameters parameters)
        {
            Logging.Current.Info($"Starting dashboard {model.FileName} ({model.DashParameters.GetRenderMode()}) : " + parameters.ToString());

            this.CurrentModel = model;
            this.IsOverlay = parameters.IsOverlay;
            this.OwnerWindow = parameters.OwnerWindow;
            this.IsAutoStart = parameters.IsAutoStart;
            this.ExternalActionBindingParameters = parameters.ExternalActionBindingParameters;

            this.Window = new DashWindowV2(model.DashParameters.GetRenderMode(), model, parameters.WindowPositionSettings, parameters.OwnerWindow, parameters.IsOverlay, parameters.ShowTopMostButton, null)
            {
                Controller = this
            };
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public EditorModel CurrentModel
        {
            get => this.currentModel;
            private set
            {
                // Assigning the same model again does nothing, so subscriptions are not doubled.
                if (object.Equals(this.currentModel, value))
                {
                    return;
                }

                var oldValue = this.CurrentModel;
                this.currentModel = value;
                var newValue = this.CurrentModel;

                this.OnCurrentModelChanged(oldValue, newValue);
                this.OnPropertyChanged(nameof(this.CurrentModel));
            }
        }

        public bool IsOverlay { get; }
        /// <summary>
        /// Stored on the window itself, which is why the Window setter also raises this
        /// notification.
        /// </summary>
        public bool OverlayPlacementMode
        {
            get => this.Window.ShowOverlayPlacementLayer;
            set
            {
                if (this.OverlayPlacementMode == value)
                {
                    return;
                }

                this.Window.ShowOverlayPlacementLayer = value;
                this.OnPropertyChanged(nameof(this.OverlayPlacementMode));
            }
        }

        public Window OwnerWindow
        {
            get => this.OwnerWindowInternal;
            private set
            {
                if (object.Equals(this.OwnerWindowInternal, value))
                {
                    return;
                }

                this.OwnerWindowInternal = value;
                this.OnPropertyChanged(nameof(this.OwnerWindow));
            }
        }

        /// <summary>
        /// The private OwnerWindow setter never touches the window, so this method updates both the
        /// property and the live window's Owner.
        /// </summary>
        public void SetOwnerWindow(Window newOwnerWindow)
        {
            this.OwnerWindow = newOwnerWindow;
            if (this.Window is not null)
            {
                this.Window.Owner = newOwnerWindow;
            }
        }

        public bool IsAutoStart
        {
            get => this.AutoStartInternal;
            private set
            {
                if (this.AutoStartInternal == value)
                {
                    return;
                }

                this.AutoStartInternal = value;
                this.OnPropertyChanged(nameof(this.IsAutoStart));
            }
        }

        public ActionBindingParameters ExternalActionBindingParameters
        {
            get => this.externalActionBindingParameters; internal set
            {
                if (object.Equals(this.externalActionBindingParameters, value))
                {
                    return;
                }

                this.externalActionBindingParameters = value;
                // DisableGenericControls is derived from this value, so it is notified as well.
                this.OnPropertyChanged(nameof(this.DisableGenericControls));
                this.OnPropertyChanged(nameof(this.ExternalActionBindingParameters));
            }
        }

        /// <summary>
        /// When external action bindings are supplied, dash cycling and broadcast actions are
        /// ignored unless they are forced.
        /// </summary>
        public bool DisableGenericControls => this.ExternalActionBindingParameters is not null;

        public bool WindowVisible
        {
            get => this.Window.Visibility == Visibility.Visible;
            set
            {
                if (this.WindowVisible == value)
                {
                    return;
                }

                // False hides the window with Hidden, not Collapsed.
                var newVisibility = value ? Visibility.Visible : Visibility.Hidden;
                if (this.Window.Visibility != newVisibility)
                {
                    this.Window.Visibility = newVisibility;
                }
                this.OnPropertyChanged(nameof(this.WindowVisible));
            }
        }

        protected DashWindowV2 Window
        {
            get => this.windowInternal;
            // Raises change notifications for the properties read through the window.
            // OnWindowChanged then moves the event handlers from the old window to the new one.
            set
            {
                if (object.Equals(this.windowInternal, value))
                {
                    return;
                }

                var oldValue = this.Window;
                this.windowInternal = value;
                this.OnPropertyChanged(nameof(this.OverlayPlacementMode));
                this.OnPropertyChanged(nameof(this.WindowVisible));
                var newValue = this.Window;

                this.OnWindowChanged(oldValue, newValue);
                this.OnPropertyChanged(nameof(this.Window));
            }
        }

        public event ClosedDelegate Closed;
        public event DashSwitchDelegate OnSwitchNext;
        public event DashSwitchDelegate OnSwitchPrevious;
        public event LastPlacementChangedDelegate LastPlacementChanged;
        public event StopLayoutEditionDelegate StopLayoutEditionClicked;
        internal static void CheckChanges(string fileName)
        {
            DashWindowController.ForAllControllers((c) =>
            {
                c.CheckChangesInternal(fileName);
            });
        }

        /// <summary>
        /// Works on a snapshot taken under the lock, so Window_Closed removing each controller
        /// cannot disturb the loop.
        /// </summary>
        public static void CloseAllDashboards()
        {
            foreach (var c in DashWindowController.GetAllControllers())
            {
                c.Close();
            }
        }

        public static void MessageChanged(PluginMessageEventArgs e)
        {
            DashWindowController.ForAllControllers((c) =>
            {
                c.MessageChangedInternal(e);
            });
        }

        internal static void CycleNextDash()
        {
            DashWindowController.ForAllControllers((c) =>
            {
                c.CycleNextDashInternal();
            });
        }

        internal static void CyclePreviousDash()
        {
            DashWindowController.ForAllControllers((c) =>
            {
                c.CyclePreviousDashInternal();
            });
        }

        /// <summary>
        /// Because this is an iterator, the lock is taken on the first MoveNext and held until
        /// enumeration ends or the enumerator is disposed.
        /// </summary>
        internal static IEnumerable<DynamicButtonAction> GetDynamicButtonActions()
        {
            lock (_lockObject)
            {
                foreach (var controller in ActiveControllers.ToList())
                {
                    foreach (var a in controller.GetDynamicButtonActionsInternal())
                    {
                        yield return a;
                    }
                }
            }
        }

        internal static void TriggerAction(DashActions dashActions)
        {
            DashWindowController.ForAllControllers((c) =>
            {
                c.TriggerActionInternal(dashActions, false);
            });
        }

        internal IEnumerable<DynamicButtonAction> GetDynamicButtonActionsInternal()
        {
            if (CurrentModel?.DashParameters is not null)
            {
                return CurrentModel.DashParameters.GetDynamicActions();
            }
            // Empty after a close, because Window_Closed clears CurrentModel.
            return Enumerable.Empty<DynamicButtonAction>();
        }

        public static IEnumerable<DashWindowController> GetAllControllers()
        {
            var controllers = new List<DashWindowController>();

            DashWindowController.ForAllControllers((c) =>
            {
                controllers.Add(c);
            });

            return controllers;
        }

        /// <summary>
        /// The action runs while the lock is held. Iterating over a copy lets an action remove
        /// controllers without breaking enumeration, and the lock is re-entrant on the same thread.
        /// </summary>
        private static void ForAllControllers(Action<DashWindowController> action)
        {
            lock (_lockObject)
            {
                foreach (var controller in ActiveControllers.ToList())
                {
                    action(controller);
                }
            }
        }

        private void CheckChangesInternal(string fileName)
        {
            if (this.Window is not null)
            {
                // The second argument is true for every render mode except MonoGame. The result
                // decides between a full reload and a push to the window.
                var detection = this.CurrentModel.CheckChanges(fileName, this.Window.RenderMode != RenderMode.MonoGame);

                if (detection == ChangeDetection.Unhandled)
                {
                    // Unhandled changes reload the dashboard from its file with the same context
                    // id.
                    this.SetCurrentModel(this.CurrentModel.FileName, this.CurrentModel.ContextId);
                }

                // Non-MonoGame windows receive the model after any detected change. MonoGame
                // windows receive it only after an Unhandled reload, so a MonoGame window does not
                // get the model for a handled change.
                if (detection != ChangeDetection.None && this.Window.RenderMode != RenderMode.MonoGame)
                {
                    this.Window.UpdateCurrentModel(this.CurrentModel);
                }
                else if (detection == ChangeDetection.Unhandled && this.Window.RenderMode == RenderMode.MonoGame)
                {
                    this.Window.UpdateCurrentModel(this.CurrentModel);
                }
            }
        }

        /// <summary>
        /// Subscribers may cancel through the event args. Overlays and externally bound windows
        /// ignore cycling unless force is true.
        /// </summary>
        internal void CycleNextDashInternal(bool force = false)
        {
            var args = new DashSwitchEventArgs(force);
            this.OnSwitchNext?.Invoke(this, args);
            if (!args.Cancel)
            {
                if ((!this.IsOverlay && !this.DisableGenericControls) || force)
                {
                    var nextModel = this.CurrentModel.GetNextDash();
                    this.SwitchDash(nextModel, this.CurrentModel.ContextId);
                }
            }
        }

        internal void CyclePreviousDashInternal(bool force = false)
        {
            var args = new DashSwitchEventArgs(force);
            this.OnSwitchPrevious?.Invoke(this, args);
            if (!args.Cancel)
            {
                if ((!this.IsOverlay && !this.DisableGenericControls) || force)
                {
                    var nextModel = this.CurrentModel.GetPreviousDash();
                    this.SwitchDash(nextModel, this.CurrentModel.ContextId);
                }
            }
        }

        private void DashParameters_ActionTriggered(object sender, DashActions action)
        {
            this.Window?.TriggerAction(action);
        }

        private void MessageChangedInternal(PluginMessageEventArgs e)
        {
            this.Window?.MessageChanged(e);
        }

        /// <summary>
        /// Moves the ActionTriggered subscription so that only the current model's actions reach
        /// this window.
        /// </summary>
        private void OnCurrentModelChanged(EditorModel oldValue, EditorModel newValue)
        {
            if (oldValue is not null)
            {
                oldValue.DashParameters.ActionTriggered -= this.DashParameters_ActionTriggered;
            }
            if (newValue is not null)
            {
                newValue.DashParameters.ActionTriggered += this.DashParameters_ActionTriggered;
            }
        }

        /// <summary>
        /// Also clears Controller on the old window and passes the plugin's global window settings
        /// to the new one. Memory trimming runs in the background after every change, including a
        /// change to null.
        /// </summary>
        private void OnWindowChanged(DashWindowV2 oldValue, DashWindowV2 newValue)
        {
            if (oldValue is not null)
            {
                oldValue.Closed -= this.Window_Closed;
                oldValue.LastPlacementChanged -= this.Window_LastPlacementChanged;
                oldValue.StopLayoutEditionClicked -= this.Window_StopLayoutEditionClicked;
                oldValue.ShowSettingsClicked -= this.Window_ShowSettingsClicked;
                oldValue.Controller = null;
            }
            if (newValue is not null)
            {
                newValue.Closed += this.Window_Closed;
                newValue.LastPlacementChanged += this.Window_LastPlacementChanged;
                newValue.StopLayoutEditionClicked += this.Window_StopLayoutEditionClicked;
                newValue.ShowSettingsClicked += this.Window_ShowSettingsClicked;
                this.OwnerWindow = newValue.Owner;
                newValue.Controller = this;
                newValue.GlobalDashWindowSettings = GraphicalDashPlugin.GetSettings().GlobalDashWindowSettings;
            }
            Task.Run(() =>
            {
                MemoryHelper.MinimizeMemory();
            });

        }

        /// <summary>
        /// Takes the old window's position settings and applies the optional change to them. It
        /// then builds a new window with the same owner, overlay flag, topmost button, renderer and
        /// placement layer. The new window is assigned before the old one is closed: the Window
        /// setter unhooks Window_Closed from the old window, so closing it does not unregister or
        /// stop this controller. Nothing happens if there is no window.
        /// </summary>
        private void RecreateWindow(Action<WindowPositionSettings> windowPositionSettingsChanges = null)
        {
            if (this.Window is not null)
            {
                var oldWindow = this.Window;
                var windowPositionSettings = oldWindow.GetWindowPositionSettings();
                if (windowPositionSettingsChanges is not null)
                {
                    windowPositionSettingsChanges.Invoke(windowPositionSettings);
                }

                var window = new DashWindowV2(this.CurrentModel.DashParameters.GetRenderMode(), this.CurrentModel, windowPositionSettings, oldWindow.Owner, oldWindow.IsOverlay, oldWindow.ShowTopMostButton, oldWindow.Renderer)
                {
                    ShowOverlayPlacementLayer = oldWindow.ShowOverlayPlacementLayer,
                    Controller = this
                };
                this.Window = window;
                window.CommandBindings.AddRange(this.commands);
                window.Show();
                oldWindow.Close();
            }
        }

        public void AddCommandBinding(KeyGesture gesture, ExecutedRoutedEventHandler executed)
        {
            // Each gesture gets its own RoutedCommand. The binding goes on the current window and
            // is remembered for windows built later.
            var binding = new CommandBinding(new RoutedCommand() { InputGestures = { gesture } }, executed);
            this.Window.CommandBindings.Add(binding);
            this.commands.Add(binding);
        }

        private void SetCurrentModel(string fileName, string contextId)
        {
            // The old model is stopped before the new one is loaded from file and initialised.
            this.CurrentModel?.Stop();

            var model = EditorModel.LoadFromFile(fileName, false, contextId);
            model.Dashboard.Init(model, false);
            this.CurrentModel = model;

            // The collect, wait-for-finalizers, collect sequence also reclaims objects that only
            // become unreachable once their finalizers have run.
            Task.Run(() =>
            {
                GC.Collect();
                GC.WaitForPendingFinalizers();
                GC.Collect();
            });
        }

        public void Close()
        {
            this.IsExternalClosing = true;
            // Closing is marshalled to the UI dispatcher, and the caller waits for it.
            // Window_Closed then runs with IsExternalClosing already set.
            _ = Application.Current.Dispatcher.InvokeAsync(() => { this.Window?.Close(); }).Wait();
        }

        public WindowPositionSettings GetWindowPositionSettings()
        {
            return this.Window?.GetWindowPositionSettings();
        }

        public void RestartModel()
        {
            // Reloads from disk first, then rebuilds the window at its current position.
            this.SetCurrentModel(this.CurrentModel.FileName, this.CurrentModel.ContextId);
            this.RecreateWindow();
        }

        /// <summary>
        /// AllowsTransparency cannot change on a window that has been shown, so a change means
        /// building a new window with the flag set.
        /// </summary>
        public void SetTransparency(bool transparency)
        {
            if (this.Window is not null && this.Window.AllowsTransparency != transparency)
            {
                this.RecreateWindow(new Action<WindowPositionSettings>((windowSettings) =>
                {
                    windowSettings.AllowTransparency = transparency;
                }));
            }
        }

        public void Show()
        {
            this.Window?.Show();
            lock (_lockObject)
            {
                // Registration happens here rather than in the constructor.
                ActiveControllers.Add(this);
            }
        }

        /// <summary>
        /// Both operations are queued in order on the dispatcher. The current window's transparency
        /// is therefore saved on the old model before the new model is loaded, and only the second
        /// operation is waited on. Transparency is kept only when the new model supports it and its
        /// own saved LastTransparency is true. For example, HasTransparency true with
        /// LastTransparency false gives an opaque window, and the window is rebuilt if it is
        /// currently transparent. Nothing happens for a null model or a closed window.
        /// </summary>
        public void SwitchDash(GraphicalDashItem model, string contextId)
        {
            if (model is not null && this.Window is not null)
            {
                _ = Application.Current.Dispatcher.InvokeAsync(() =>
                {
                    this.CurrentModel.DashParameters.LastTransparency = this.Window.AllowsTransparency;
                });
                _ = Application.Current.Dispatcher.InvokeAsync(() =>
                {
                    this.SetCurrentModel(model.Path, this.CurrentModel.ContextId);

                    var useTransparency = this.CurrentModel.HasTransparency && this.CurrentModel.DashParameters.LastTransparency;
                    if (useTransparency != this.Window.AllowsTransparency)
                    {
                        this.RecreateWindow((s) => s.AllowTransparency = useTransparency);
                    }
                    else
                    {
                        this.Window?.UpdateCurrentModel(this.CurrentModel);
                    }
                }).Wait();

                Task.Run(() =>
                {
                    MemoryHelper.MinimizeMemory();
                });
            }
        }

        public void TriggerActionInternal(DashActions dashActions, bool force)
        {
            // force bypasses both the model's OverrideControls and any external bindings.
            if (force || (!this.CurrentModel.DashParameters.OverrideControls && !this.DisableGenericControls))
            {
                this.Window?.TriggerAction(dashActions);
            }
        }

        /// <summary>
        /// Unregisters first, then saves transparency and stops the model. Closed handlers still
        /// see Window and CurrentModel. The close reason is External after Close was called,
        /// otherwise MonitorLoss if the window reports a lost monitor, otherwise None. Setting the
        /// properties to null afterwards unhooks the window and model events.
        /// </summary>
        private void Window_Closed(object sender, EventArgs e)
        {
            lock (_lockObject)
            {
                ActiveControllers.Remove(this);
            }

            if (this.CurrentModel?.DashParameters is not null)
            {
                this.CurrentModel.DashParameters.LastTransparency = this.Window.AllowsTransparency;
            }
            this.CurrentModel?.Stop();
            this.Closed?.Invoke(this, this.IsExternalClosing ? CloseReason.External : this.Window.MonitorLost ? CloseReason.MonitorLoss : CloseReason.None);
            this.Window = null;
            this.OwnerWindow = null;
            this.CurrentModel = null;

            Task.Run(() =>
            {
                GC.Collect();
                GC.WaitForPendingFinalizers();
                GC.Collect();
            });
        }

        private void Window_LastPlacementChanged(object sender, EventArgs e)
        {
            this.LastPlacementChanged?.Invoke(this, this.Window.GetWindowPositionSettings());
        }

        private void Window_ShowSettingsClicked(object sender, EventArgs e)
        {
            var settingsWindow = new DashSettingsDialog()
            {
                GlobalDashWindowSettings = GraphicalDashPlugin.GetSettings().GlobalDashWindowSettings,
                GraphicalDashPluginParameters = this.CurrentModel.DashParameters,
                DashboardTitle = this.CurrentModel.DisplayTitle,
                ActionBindingParameters = this.ExternalActionBindingParameters ?? this.CurrentModel.DashParameters.ActionBindingParameters,
                IsOverlay = this.IsOverlay,
            };
            // After the dialog closes, the window is raised and switched to the render mode the
            // dialog may have changed.
            settingsWindow.ShowDialogWindow(this.Window, () =>
            {
                this.Window?.BringToFront();
                this.Window?.SetRenderingEngine(this.CurrentModel.DashParameters.GetRenderMode());
            }, DialogOptions.AutoLimitHeight);
        }

        private void Window_StopLayoutEditionClicked(object sender, EventArgs e)
        {
            this.StopLayoutEditionClicked?.Invoke(this);
        }

        /// <summary>
        /// Turns BringToFront back on and flips Topmost to push the overlay to the top. It leaves
        /// the window topmost and out of the taskbar.
        /// </summary>
        internal void OverlayForceTopMost()
        {
            this.Window.DisableBringToFront = false;
            this.Window.Topmost = false;
            this.Window.Topmost = true;
            this.Window.ShowInTaskbar = true;
            this.Window.ShowInTaskbar = false;
        }

        /// <summary>
        /// Stops mouse presses from raising the window and clears Topmost.
        /// </summary>
        internal void DisableTopMost()
        {
            this.Window.DisableBringToFront = true;
            this.Window.Topmost = false;
        }
    }

    /// <summary>
    /// Handlers of the switch events set Cancel to stop the switch. Forced carries the force flag
    /// of the request.
    /// </summary>
    public class DashSwitchEventArgs : EventArgs
    {
        public DashSwitchEventArgs(bool forced)
        {
            this.Forced = forced;
        }
        public bool Forced { get; }
        public bool Cancel { get; set; }
    }
}
