/*
 * Dashboard item that, on every data update, runs an RGB LED driver against the current game data
 * and hands the resulting colors to the owner's editor at a configured position. The driver is
 * created lazily by the RGBLedsDriver getter from Settings, which it fills with defaults
 * (brightness 100, per-game profile off) when empty. The driver is then cached, so it keeps using
 * whatever settings it was first built with.
 */
using GameReaderCommon;
using Newtonsoft.Json;
using SimHub.Plugins.DataPlugins.RGBDriver;
using SimHub.Plugins.DataPlugins.RGBDriver.Settings;
using System;
using System.ComponentModel;
using System.Windows;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.Models {
    [DesignerIcon("/SimHub.Plugins;component/Resources/comp_leds.png")]
    public class DeviceLedsControlItem : DrawableItem, IIntegratedLedItem {
        [WebIgnore]
        [Browsable(false)]
        [NoBinding]
        [JsonIgnore]
        public override FrameworkElement ExtraEditControl {
            get {
                return new IntegratedLedItemEditorInfo() { DataContext = this };
            }
        }

        /// <summary>
        /// Stays null until the RGBLedsDriver getter first runs and fills it.
        /// </summary>
        private LedsSettings _settings;
        [NoBinding]
        [WebIgnore]
        [Browsable(false)]
        public LedsSettings Settings {
            get {
                return _settings;
            }
            set {
                // Assigning the same object is a no-op. A new value also notifies RGBLedsDriver
                // because that getter reads Settings.
                if (object.Equals(_settings, value)) {
                    return;
                }

                _settings = value;
                NotifyChange(() => RGBLedsDriver);
                NotifyChange(() => Settings);
            }
        }

        [NoBinding]
        [Category("LEDs Setup")]
        public int LedCount {
            get {
                return _LedCount;
            }
            set {
                if (_LedCount == value) {
                    return;
                }

                _LedCount = value;
                // Clamps the count to at least 1. Setting 0 stores 0, then the nested set stores 1
                // and notifies, then this outer call notifies LedCount a second time.
                OnLedCountChanged();
                NotifyChange(() => LedCount);
            }
        }

        /// <summary>
        /// Passed as the position argument of SetDeviceColors on each update.
        /// </summary>
        private int _LedsPhysicalPosition = 0;        
        
        [Category("LEDs Setup")]
        public int LedsPhysicalPosition {
            get {
                return _LedsPhysicalPosition;
            }
            set {
                if (_LedsPhysicalPosition == value) {
                    return;
                }

                _LedsPhysicalPosition = value;
                NotifyChange(() => LedsPhysicalPosition);
            }
        }

        public void OnLedCountChanged() {
            if (LedCount < 1) {
                LedCount = 1;
            }
        }

        public override void UpdateData(GameData data, Action<IBindable> postAction) {
            // The driver takes the frame's game data first, so GetResult returns colors for this
            // frame.
            RGBLedsDriver.UpdateData(ref data, PluginManager.Instance);
            var colors = RGBLedsDriver.GetResult(100d, null);
            if (this!=null) {
                // With no owner or no editor, the computed colors are dropped.
                Owner?.Editor?.SetDeviceColors(LedsPhysicalPosition, colors);
            }
            base.UpdateData(data, postAction);
        }

        [NoBinding]
        [JsonIgnore]
        [WebIgnore]
        [Browsable(false)]
        public RGBLedsDriver RGBLedsDriver {
            get {
                // This getter has side effects: it can assign Settings, and it forces
                // EnablePerGameProfile off on every access.
                var settings = Settings;
                if (settings == null) {
                    settings = new LedsSettings();
                    settings.GlobalBrightness = 100;
                    settings.EnablePerGameProfile = false;
                }
                Settings = settings;
                Settings.EnablePerGameProfile = false;
                // Built once and reused; replacing Settings later does not rebuild it.
                rGBLedsDriver = rGBLedsDriver ?? new RGBLedsDriver(Settings, false, null, false, true, false);
                return rGBLedsDriver;
            }
        }

        /// <summary>
        /// Default count of 15, kept at 1 or more by OnLedCountChanged.
        /// </summary>
        private int _LedCount=15;      

        public override string ComponentTypeName => "Device LEDs override";
        private RGBLedsDriver rGBLedsDriver;
    }
}
