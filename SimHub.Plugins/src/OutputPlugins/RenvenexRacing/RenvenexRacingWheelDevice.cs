/*
 * Drives a wheel's LEDs from profile colors and keeps those profiles in step with the hardware.
 * Each DataUpdate sends the current profile's colors, the brightness, the preset index and the
 * RequestDefaults flag to the LED manager, or closes the manager when the device is disabled. On
 * connect, the device's brightness and stored presets are read back into Settings.DeviceProfiles,
 * the active preset becomes CurrentProfile and any live color editors are rebound.
 * LoadDefaultSettings or SetSettings must run before DataUpdate, because both create Settings and
 * wire its change events.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SimHub.Plugins.OutputPlugins.GraphicalDash.PSE;
using SimHub.Plugins.OutputPlugins.GraphicalDash.UI;
using SimHub.Plugins.Devices;
using System.Collections.Generic;
using TaltaZa;
using TaltaZa.Extensions;
using SimHub.Plugins.OutputPlugins.GraphicalDash.LedModules;

namespace SimHub.Plugins.OutputPlugins.RenvenexRacing
{
    public abstract class RenvenexRacingWheelDevice : DeviceInstance
    {
        public abstract Color[] DefaultColors { get; }
        protected abstract LedsGenericManager<LanleLio.OEMProtocolDriver> LedManager { get; }
        internal abstract IDefaultColorsEditor GetColorEditor();

        /// <summary>
        /// Weak references let ReadDefaultColors rebind editors that are still alive without
        /// keeping discarded editors in memory.
        /// </summary>
        private readonly HashSet<WeakReference<IDefaultColorsEditor>> References = new HashSet<WeakReference<IDefaultColorsEditor>>();

        public RenvenexRacingWheelDevice()
        {
            // Derived field initializers run before this base constructor, so LedManager already
            // holds the derived manager when this line runs.
            LedManager.OnConnect += RenvenexRegiusSPORTSCManager_Connected;
        }

        private RenvenexRacingWheelDeviceSettings settings;

        public RenvenexRacingWheelDeviceSettings Settings
        {
            get { return this.settings; }

            set
            {
                if (object.Equals(this.settings, value)) return;
                this.settings = value;
                this.OnPropertyChanged();
            }
        }

        private bool requestDefaults;

        public bool RequestDefaults
        {
            get { return this.requestDefaults; }

            internal set
            {
                if (this.requestDefaults == value) return;
                this.requestDefaults = value;
                this.OnPropertyChanged();
            }
        }

        public override void DataUpdate(PluginManager pluginManager, ref GameReaderCommon.GameData data)
        {
            if (Enabled)
            {
                // Clearing the flag while disconnected keeps a stale request from being sent once
                // a connection is made.
                if (!LedManager.IsConnected())
                {
                    this.RequestDefaults = false;
                }

                var device = this.LedManager?.Device;

                // Only the second color provider returns data, the current profile's colors. The
                // other providers return empty arrays.
                this.LedManager.Display(
                () =>
                {
                    return Array.Empty<Color>();
                },
                () =>
                {
                    return Settings.CurrentProfile.Colors.ToArray();
                },
                () =>
                {
                    return Array.Empty<Color>();
                },
                () =>
                {
                    return Array.Empty<Color>();
                },
                () =>
                {
                    return Array.Empty<Color>();
                }, null,
                false,
                () =>
                {
                    // PresetId is the position of CurrentProfile in DeviceProfiles. For example,
                    // it is 0 after ReadDefaultColors selects the device's preset 0.
                    return new LanleLio.OEMProtocolDriverExtraData()
                    {
                        Brightness = this.Settings.Brightness,
                        PresetId = this.Settings.DeviceProfiles.IndexOf(this.Settings.CurrentProfile),
                        RequestDefaults = this.RequestDefaults
                    };
                },
                1d, 1d, 1d, 1d);
            }
            else
            {
                LedManager.Close();
            }
        }

        private void Device_BrightnessChanged(object sender, EventArgs e)
        {
            this.Settings.Brightness = LedManager.Device?.Brightness ?? 0xFF;
        }

        public override void End()
        {
            // The connection is closed before the manager is disposed.
            LedManager.Close();
            LedManager.Dispose();
        }

        public override DeviceState GetDeviceState()
        {
            // A null manager and a lost connection both report Scanning.
            if (LedManager?.IsConnected() == true) return DeviceState.Connected;
            return DeviceState.Scanning;
        }

        public override IEnumerable<DynamicButtonAction> GetDynamicButtonActions()
        {
            yield break;
        }

        private class DriverSettings
        {
            public JToken RenvenexRacingWheelDeviceSettings;
        }

        /// <summary>
        /// Nests the serialized settings under a RenvenexRacingWheelDeviceSettings property.
        /// SetSettings reads the same shape back.
        /// </summary>
        public override JToken GetSettings(bool forTemplate, bool forDefaultSettings)
        {
            return JToken.FromObject(new DriverSettings()
            {
                RenvenexRacingWheelDeviceSettings = JToken.FromObject(this.Settings),
            });
        }

        public override IEnumerable<DeviceSettingControl> GetSettingsControls()
        {
            // Each enumeration creates a new editor bound to the current profile. The body runs
            // only when the caller enumerates the result.
            var editor = GetColorEditor();
            SetContext(editor, Settings.CurrentProfile);
            this.References.Add(new WeakReference<IDefaultColorsEditor>(editor));
            yield return new DeviceSettingControl(new SettingsControl()
            {
                ColorEditor = editor,
                Device = this,
            }, 0, "LEDs", DeviceSettingControlKind.None, false);
        }

        internal void SetContext(IDefaultColorsEditor colorEditor, RenvenexRacingWheelDeviceProfile profile)
        {
            int idx = 0;
            // The captured idx increases once per element, and ToList forces the Select in order.
            // With 14 colors, the models get indexes 0 to 13, and each receives the profile's
            // Colors collection.
            colorEditor.SetContext(profile.Colors.Select(i => (DefaultLedModel)new DirectDefaultLedModel(idx++, profile.Colors)).ToList(), DefaultColors);
        }

        public override void LoadDefaultSettings()
        {
            // Starts from a new settings object whose current profile is filled with
            // DefaultColors. Handlers are attached to this CurrentProfile instance and to
            // SavedProfiles, and then the Loaded flags are computed once.
            this.Settings = new RenvenexRacingWheelDeviceSettings();
            this.Settings.CurrentProfile.Colors.AddAll(this.DefaultColors);
            this.Settings.CurrentProfile.ProfileChanged += CurrentProfile_ProfileChanged;
            this.Settings.SavedProfiles.CollectionChanged += (_, __) => UpdateLoadedStatus();
            UpdateLoadedStatus();
        }

        private void CurrentProfile_ProfileChanged(object sender, EventArgs e)
        {
            UpdateLoadedStatus();
        }

        private void UpdateLoadedStatus()
        {
            foreach (var profile in Settings.SavedProfiles)
            {
                // Equals resolves to the profile overload, which compares colors only. A saved
                // profile whose 14 colors match the current ones gets Loaded set to true.
                profile.Loaded = profile.Equals(this.settings.CurrentProfile);
            }

            // The current profile counts as loaded when at least one saved profile matches it.
            this.Settings.CurrentProfile.Loaded = this.Settings.SavedProfiles.Any(i => i.Loaded);
        }

        public override void SetSettings(JToken settings, bool isDefault)
        {
            // Expects the shape written by GetSettings. Newly deserialized objects have no
            // handlers attached, so the same wiring as in LoadDefaultSettings follows.
            var driverSettings = settings.ToObject<DriverSettings>();
            this.Settings = driverSettings.RenvenexRacingWheelDeviceSettings.ToObject<RenvenexRacingWheelDeviceSettings>();
            this.Settings.CurrentProfile.ProfileChanged += CurrentProfile_ProfileChanged;
            this.Settings.SavedProfiles.CollectionChanged += (_, __) => UpdateLoadedStatus();
            UpdateLoadedStatus();
        }

        internal void RestoreDefaultColors()
        {
            // Requires CurrentProfile.Colors to hold at least DefaultColors.Length entries. Each
            // assignment replaces one element and raises a collection change.
            for (int i = 0; i < DefaultColors.Length; i++)
            {
                this.Settings.CurrentProfile.Colors[i] = DefaultColors[i];
            }
        }

        private void RenvenexRegiusSPORTSCManager_Connected(object sender, EventArgs e)
        {
            // Removing each handler before adding it keeps a single subscription per handler when
            // the manager connects more than once.
            this.LedManager.Device.BrightnessChanged -= Device_BrightnessChanged;
            this.LedManager.Device.BrightnessChanged += Device_BrightnessChanged;

            this.LedManager.Device.ColorsChanged -= Device_DefaultColorsChanged;
            this.LedManager.Device.ColorsChanged += Device_DefaultColorsChanged;

            // Uses 100 when no device is present.
            this.Settings.Brightness = this.LedManager.Device?.Brightness ?? 100;

            ReadDefaultColors();
        }

        private void Device_DefaultColorsChanged(object sender, EventArgs e)
        {
            ReadDefaultColors();
        }

        private void ReadDefaultColors()
        {
            // Reading presets from the device ends any pending request for defaults.
            this.RequestDefaults = false;
            // Dispatcher.Invoke blocks until it finishes, so DeviceProfiles is resized on the UI
            // thread before the loops below index it. New entries start with DefaultColors.Length
            // black colors.
            Application.Current.Dispatcher.Invoke(() =>
            {
                this.Settings.DeviceProfiles.SetSize(LedManager.Device.PresetsColors.Count, () =>
                {
                    var result = new RenvenexRacingWheelDeviceMemoryProfile();
                    result.Colors.SetSize(this.DefaultColors.Length, () => Color.Black);
                    return result;
                });
            });
            // For a device with 3 presets, the profiles are named 1, 2 and 3. Each gets
            // DefaultColors.Length colors copied from its matching preset.
            for (int p = 0; p < LedManager.Device.PresetsColors.Count; p++)
            {
                this.Settings.DeviceProfiles[p].ProfileName = (p + 1).ToString();
                for (int i = 0; i < this.DefaultColors.Length; i++)
                {
                    this.Settings.DeviceProfiles[p].Colors[i] = LedManager.Device.PresetsColors[p][i];
                }
            }
            // CurrentProfile becomes the DeviceProfiles instance itself, so the IndexOf in
            // DataUpdate finds the device's own preset id.
            this.Settings.CurrentProfile = this.Settings.DeviceProfiles[LedManager.Device.CurrentPresetId];

            foreach (var profile in Settings.DeviceProfiles)
            {
                // Device profiles match by reference. Saved profiles, below, match by color
                // content through Equals.
                profile.Loaded = profile == this.Settings.CurrentProfile;
            }
            foreach (var profile in Settings.SavedProfiles)
            {
                profile.Loaded = profile.Equals(this.Settings.CurrentProfile);
            }

            // Editors whose target has been collected are skipped. Live editors are rebound to the
            // new CurrentProfile on the UI thread.
            foreach (var editor in References)
            {
                Application.Current.Dispatcher.Invoke(() =>
                {
                    if (editor.TryGetTarget(out var editorInstance))
                    {
                        this.SetContext(editorInstance, Settings.CurrentProfile);
                    }
                });

            }
        }

        internal bool CreatePresetFromCurrentColors()
        {
            // Returns false and adds nothing when a saved profile already has the same colors.
            if (this.Settings.SavedProfiles.Any(i => i.Equals(this.Settings.CurrentProfile))) return false;
            // Stores the result of JsonCloneSimple rather than the CurrentProfile instance itself.
            this.Settings.SavedProfiles.Add(this.Settings.CurrentProfile.JsonCloneSimple());
            return true;
        }

        internal void DeleteProfile(RenvenexRacingWheelDeviceProfile renvenexRacingWheelDeviceProfile)
        {
            // The SavedProfiles handler wired in LoadDefaultSettings or SetSettings then
            // recomputes the Loaded flags.
            this.Settings.SavedProfiles.Remove(renvenexRacingWheelDeviceProfile);
        }

        internal void LoadProfile(RenvenexRacingWheelDeviceProfile renvenexRacingWheelDeviceProfile)
        {
            // Colors has no setter, so a profile is loaded by overwriting each element, and each
            // write raises ProfileChanged on the current profile. The source must hold at least
            // DefaultColors.Length colors.
            for (int i = 0; i < this.DefaultColors.Length; i++)
            {
                this.Settings.CurrentProfile.Colors[i] = renvenexRacingWheelDeviceProfile.Colors[i];
            }
        }
    }
}
