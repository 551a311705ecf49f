/*
 * Providers for haptic devices driven by SimsonnHapticManager: one uses the base three-channel
 * list, and two abstract-derived variants each limit the manager to one product id and name their
 * single channel. All of them disable reversing, serial selection and the native support warning.
 * So UpdateOutput never mirrors native axis indexes and always passes a null serial.
 */
using SimHub.Plugins.DataPlugins.ShakeItV3.Device.MotorsWithFrequency;
using SimHub.Plugins.OutputPlugins.CommonDevices.Devices;
using SimHub.Plugins.OutputPlugins.GraphicalDash.PSE;

namespace SimHub.Plugins.DataPlugins.ShakeItV3.Device.HapticDevices
{
    public class SimsonnWithFrequencyChannelsSettingsProvider : MotorsWithFrequencyChannelsSettingsProvider<SimagicHapticSettings>
    {
        public override bool CanReverse => false;

        public override bool ShowNativeSupportWarning => false;

        public override bool DisplaySerial => false;

        protected override IUSBGenericManagerSerial<LanleLio.MotorStates> CreateManager()
        {
            return new SimsonnHapticManager();
        }
    }

    public abstract class SimsonnSingleChannelSettingsProvider : MotorsWithFrequencyChannelsSettingsProvider<SimagicHapticSettings>
    {
        public override bool CanReverse => false;

        public override bool ShowNativeSupportWarning => false;

        public override bool DisplaySerial => false;

        /// <summary>
        /// Each concrete subclass supplies the USB product id that CreateManager hands to the
        /// manager.
        /// </summary>
        protected abstract int ProductId { get; }

        /// <summary>
        /// The base class builds the manager once per provider, so ProductId is read only at that
        /// moment.
        /// </summary>
        protected override IUSBGenericManagerSerial<LanleLio.MotorStates> CreateManager() =>
            new SimsonnHapticManager(1, new[] { ProductId });
    }

    public class SimsonnHBProV2SettingsProvider : SimsonnSingleChannelSettingsProvider
    {
        protected override int ProductId => 0x6015;

        protected override System.Collections.Generic.List<ChannelInformation> GetChannelsList()
        {
            return new System.Collections.Generic.List<ChannelInformation>
            {
                new ChannelInformation { Name = "Handbrake" },
            };
        }
    }

    public class SimsonnSQProV2SettingsProvider : SimsonnSingleChannelSettingsProvider
    {
        protected override int ProductId => 0x6016;

        protected override System.Collections.Generic.List<ChannelInformation> GetChannelsList()
        {
            return new System.Collections.Generic.List<ChannelInformation>
            {
                new ChannelInformation { Name = "Shifter" },
            };
        }
    }
}
