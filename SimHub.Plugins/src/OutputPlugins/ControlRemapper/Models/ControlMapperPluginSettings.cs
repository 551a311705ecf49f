/*
 * Holds the control mapper's persisted settings together with runtime-only controller lists, which
 * are marked JsonIgnore. Changing the output mode, individual wheel recognition or vJoy-as-source,
 * and adding or removing a controller mapping, all end in UpdateControllerList. That method raises
 * OnUpdateControllerList on a thread-pool task, so subscribers rebuild the controller lists off
 * the caller's thread. Stream Deck status is refreshed from StreamDeckHelper on demand. The
 * assistant overlay window and the role editing dialog are opened from here and handed this
 * instance or its OutputMapping to edit.
 */
using Newtonsoft.Json;
using PropertyChanged;
using SimHub.Plugins.OutputPlugins.ControlRemapper.Helpers;
using SimHub.Plugins.OutputPlugins.ControlRemapper.UI;
using SimHub.Plugins.OutputPlugins.ControlRemapper.UI.MapperAssistantOverlay;
using SimHub.Plugins.UI;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media.Media3D;
using TaltaZa;

namespace SimHub.Plugins.OutputPlugins.ControlRemapper.Models
{
    public class ControlMapperPluginSettings : INotifyPropertyChanged
    {
        /// <summary>
        /// Current assistant overlay window, or null when none is open. It is only read or written
        /// inside dispatcher callbacks, and its Closed handler sets it back to null.
        /// </summary>
        private MapperAssistantOverlayWindow compactViewWindow;

        public ControlMapperPluginSettings()
        {
            // The vJoy mapping gets a reference back to this settings object, so it is built once
            // per instance and never replaced.
            VJoyMapping = new VJoyMapping(this);
        }

        [JsonIgnore]
        public ObservableCollection<ControllerDescription> AvailableControllers { get; } = new ObservableCollection<ControllerDescription>();

        /// <summary>
        /// Getter-only and created up front, so a load fills the same collection instance rather
        /// than assigning a new one.
        /// </summary>
        public ObservableCollection<ControllerSourceMapping> ControllerMappings { get; } = new ObservableCollection<ControllerSourceMapping>();


        public OutputMapping OutputMapping { get; } = new OutputMapping();

        [JsonIgnore]
        public ObservableCollection<ControllerDescription> UnmappedControllers { get; } = new ObservableCollection<ControllerDescription>();
        public SimHubControllerRemapperBridgeMapping SimHubControllerRemapperBridgeMapping { get; } = new SimHubControllerRemapperBridgeMapping();

        private OutputMode outputMode;
        public OutputMode OutputMode
        {
            // The early return on an unchanged value means re-assigning the same mode does not
            // trigger a controller list refresh.
            get => outputMode; set
            {
                if (outputMode == value)
                    return;

                outputMode = value;
                OnOutputModeChanged();
            }
        }

        [JsonIgnore] public bool IsEnabled => OutputMode != OutputMode.Disabled;

        public void OnOutputModeChanged()
        {
            UpdateControllerList();
        }

        /// <summary>
        /// Raised from a thread-pool task with null event args, so handlers cannot assume they run
        /// on the UI thread.
        /// </summary>
        public event EventHandler OnUpdateControllerList;

        public void OnRecognizeIndiviualWheelsChanged()
        {
            UpdateControllerList();
        }

        public void OnAllowVJOYAsAsourceChanged()
        {
            UpdateControllerList();
        }

        private bool assistantAutoNext = false;

        public bool AssistantAutoNext
        {
            get => assistantAutoNext;
            set
            {
                if (assistantAutoNext == value)
                    return;

                assistantAutoNext = value;
            }
        }

        private bool recognizeIndiviualWheels = false;

        public bool RecognizeIndiviualWheels
        {
            get => recognizeIndiviualWheels;
            set
            {
                if (recognizeIndiviualWheels == value)
                    return;

                recognizeIndiviualWheels = value;

                OnRecognizeIndiviualWheelsChanged();
            }
        }

        private bool allowVJOYAsAsource = false;

       

        public bool AllowVJOYAsAsource
        {
            get => allowVJOYAsAsource;
            set
            {
                if (allowVJOYAsAsource == value)
                    return;

                allowVJOYAsAsource = value;

                OnAllowVJOYAsAsourceChanged();
            }
        }

        public VJoyMapping VJoyMapping { get; }

        private bool streamDeckRunning = false;
        public bool StreamDeckRunning
        {
            get => streamDeckRunning;
            internal set
            {
                if (streamDeckRunning == value)
                    return;

                streamDeckRunning = value;
            }
        }

        private bool pluginInstalled = false;

        public bool PluginInstalled
        {
            get => pluginInstalled;
            internal set
            {
                if (pluginInstalled == value)
                    return;

                pluginInstalled = value;
            }
        }

        private string latestPluginVersion = null;

        public string LatestPluginVersion
        {
            get => latestPluginVersion;
            private set
            {
                // Compared ordinally, so two versions differing only in letter case count as a
                // change.
                if (string.Equals(latestPluginVersion, value, StringComparison.Ordinal))
                    return;

                latestPluginVersion = value;
            }
        }

        private bool pluginUpdate = false;

        public bool PluginUpdate
        {
            get => pluginUpdate;
            private set
            {
                if (pluginUpdate == value)
                    return;

                pluginUpdate = value;
            }
        }

        /// <summary>
        /// Returns as soon as the task is queued. Callers do not wait for handlers to finish, and
        /// an exception in a handler stays inside the task.
        /// </summary>
        public void UpdateControllerList()
        {
            Task.Run(() => OnUpdateControllerList?.Invoke(this, null));
        }

        public event PropertyChangedEventHandler PropertyChanged;

        internal void AddController(ControllerDescription controllerDescription)
        {
            // A null description adds nothing, but the controller list is still refreshed.
            if (controllerDescription != null)
                ControllerMappings.Add(new ControllerSourceMapping() { ControllerDescription = controllerDescription });
            UpdateControllerList();
        }

        internal void RemoveController(ControllerSourceMapping controllerSourceMapping)
        {
            // The mapping is removed from the collection before it is disposed. A null argument
            // reaches Dispose through the null-conditional and is skipped there.
            ControllerMappings.Remove(controllerSourceMapping);
            controllerSourceMapping?.Dispose();
            UpdateControllerList();
        }

        internal void UpdateStreamDeckStatus()
        {
            // Sticky flag: once a running Stream Deck has been seen, later calls keep it true even
            // if the check returns false.
            StreamDeckRunning = StreamDeckRunning || StreamDeckHelper.IsStreamDeckRunning();
            PluginInstalled = StreamDeckHelper.IsPluginInstalled("com.wotever.simhubcontrolmapper.sdPlugin");
            LatestPluginVersion = StreamDeckHelper.GetCurrentPluginVersion("com.wotever.simhubcontrolmapper.sdPlugin");
            // PluginUpdate is only recomputed while the plugin is installed, otherwise it keeps
            // its previous value. It is true when the installed version string differs from
            // LatestPluginVersion by plain string inequality.
            if (PluginInstalled)
            {
                PluginUpdate = StreamDeckHelper.GetPluginVersion("com.wotever.simhubcontrolmapper.sdPlugin") != LatestPluginVersion;
            }
        }

        internal void CloseOverlay()
        {
            // Invoke blocks until the window is closed on the UI thread. Closing fires the Closed
            // handler, which clears compactViewWindow.
            Application.Current.Dispatcher.Invoke(() =>
            {
                compactViewWindow?.Close();
            });
        }

        internal void ToggleOverlay()
        {
            Application.Current.Dispatcher.Invoke(() =>
            {
                // Three cases: no window, so create a 400x800 overlay and show it. Minimized, so
                // restore it and bring it to the front. Otherwise, close it, which makes the call
                // a toggle.
                if (compactViewWindow == null)
                {
                    compactViewWindow = new MapperAssistantOverlayWindow()
                    {
                        ControlMapperPluginSettings = this,
                        Width = 400,
                        Height = 800
                    };
                    // Clearing the field on close lets the next toggle create a fresh window
                    // instead of touching a closed one.
                    compactViewWindow.Closed += (s, e) => compactViewWindow = null;
                    compactViewWindow.Show();
                }
                else if (compactViewWindow.WindowState == WindowState.Minimized)
                {
                    compactViewWindow.Show();
                    SystemCommands.RestoreWindow(compactViewWindow);

                    // Flipping Topmost off and on raises the window above others, then the saved
                    // value puts the user's Topmost setting back.
                    var top = compactViewWindow.Topmost;
                    compactViewWindow.Topmost = false;
                    compactViewWindow.Topmost = true;
                    compactViewWindow.Topmost = top;
                }
                else
                {
                    compactViewWindow.Close();
                }
            });
        }

        internal async Task EditTargetRoles(FrameworkElement owner)
        {
            // The dialog edits this settings object's OutputMapping instance directly, so changes
            // apply without a copy-back step. The awaited call completes once the dialog task
            // does.
            var d = new UI.MapperAssistant.RoleAssistantDialog() { OutputMapping = this.OutputMapping };
            await d.ShowDialogWindowAsync(owner, new SHDialogContentBase.WindowOptions()
            {
                DialogOptions = DialogOptions.AutoLimitHeight | DialogOptions.Resizable,
                WindowStartHeight = 800,
                WindowStartWidth = 800
            });
        }
    }
}
