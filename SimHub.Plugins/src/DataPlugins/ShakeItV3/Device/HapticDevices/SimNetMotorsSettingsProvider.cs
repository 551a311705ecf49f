/*
 * Links SimNet haptic settings to a SimnetHapticManager through two events. On connect it copies
 * the device's LED state and per-motor haptic type and intensity into the settings. On each update
 * it writes the stored settings back into the event object as the requested configuration,
 * together with the latest LED colors. The LED colors come from SetLeds, through the external LED
 * control interface.
 */
using LanleLio;
using SimHub.Plugins.DataPlugins.ShakeItV3.Device.MotorsWithFrequency;
using SimHub.Plugins.DataPlugins.ShakeItV3.EffectsContainers;
using SimHub.Plugins.OutputPlugins.CommonDevices.Devices;
using SimHub.Plugins.OutputPlugins.GraphicalDash.BitmapDisplay;
using SimHub.Plugins.OutputPlugins.GraphicalDash.PSE;
using System.Windows.Controls;

namespace SimHub.Plugins.DataPlugins.ShakeItV3.Device.HapticDevices
{
    public class SimNetMotorsSettingsProvider : MotorsWithFrequencyChannelsSettingsProvider<SimNetHapticSettings>, IExternalLedsControl
    {
        /// <summary>
        /// The handlers are attached before the manager is returned, so the first connect already
        /// fills the settings.
        /// </summary>
        protected override IUSBGenericManagerSerial<MotorStates> CreateManager()
        {
            var manager = new SimnetHapticManager();
            manager.OnConnect += Res_OnConnect;
            manager.OnUpdate += Res_OnUpdate;
            return manager;
        }

        /// <summary>
        /// Stays null until SetLeds is called, and that null is what updates pass on.
        /// </summary>
        System.Drawing.Color[] ledContent = null;
        /// <summary>
        /// Storage is delegated to the pedal settings, so the LED count persists with the device
        /// settings. The provider raises its own change notification on top.
        /// </summary>
        public int LedsCount
        {
            get
            {
                return PedalsSettings.LedsCount;
            }
            set
            {
                if (LedsCount == value)
                {
                    return;
                }

                PedalsSettings.LedsCount = value;
                OnPropertyChanged(nameof(LedsCount));
            }
        }

        public bool LedsPowered
        {
            get
            {
                return PedalsSettings.LedsPowered;
            }
            set
            {
                if (LedsPowered == value)
                {
                    return;
                }

                PedalsSettings.LedsPowered = value;
                OnPropertyChanged(nameof(LedsPowered));
            }
        }

        private void Res_OnUpdate(object sender, SimnetHaptic e)
        {
            var settings = PedalsSettings;

            // Device motor slots and pedal indexes are mirrored. Slot 0 uses pedal 2, slot 1 uses
            // pedal 1, and slot 2 uses pedal 0.
            for (int i = 0; i < 3; i++)
            {
                //reverse order on receive
                var pedalSettings = (SimNetPedalsSettings)settings.GetPedalsSettings(2 - i);

                e.requestedmotorConfig[i].SimnetHapticIntensity = pedalSettings.SimNetHapticsIntensityType;
                e.requestedmotorConfig[i].SimnetHapticType = pedalSettings.SimNetHapticsType;
            }
            e.RequestedLedsCount = LedsCount;
            e.RequestedLedsPowered = LedsPowered;

            // Whatever array SetLeds last stored is handed to the device on each update.
            e.LedContent = this.ledContent;
        }

        private void Res_OnConnect(object sender, SimnetHaptic e)
        {
            var settings = PedalsSettings;
            // These assignments go through the properties above, so the device's values are saved
            // and change notifications are raised.
            LedsCount = e.LedCount;
            LedsPowered = e.LedsPowered;
            for (int i = 0; i < 3; i++)
            {
                //reverse order on receive
                var pedalSettings = (SimNetPedalsSettings)settings.GetPedalsSettings(2 - i);
                // Uses the same mirroring as updates, so a value read from slot i returns to slot
                // i on the next update.
                pedalSettings.SimNetHapticsIntensityType = e.currentMotorConfig[i].SimnetHapticIntensity;
                pedalSettings.SimNetHapticsType = e.currentMotorConfig[i].SimnetHapticType;
            }
        }

        public override bool ShowNativeSupportWarning => false;

        public override bool CanReverse => false;

        public override FrequencyRange HardwareFrequencyRange()
        {
            // The hardware range is 5 to 105 Hz.
            return new FrequencyRange(5, 105, true);
        }
        public int GetHardwareLedCount()
        {
            return LedsCount;
        }

        /// <summary>
        /// Only stores the array. It reaches the device on the next OnUpdate.
        /// </summary>
        public void SetLeds(System.Drawing.Color[] colors)
        {
            ledContent = colors;
        }
        public bool Connected()
        {
            return IsConnected;
        }
    }
}
