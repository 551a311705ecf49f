/*
 * Simagic provider variant for the handbrake unit: it exposes a single Handbrake channel, turns
 * reversing off, and drives the hardware through SimagicTBRSManager.
 */
using System.Collections.Generic;
using SimHub.Plugins.DataPlugins.ShakeItV3.Device.MotorsWithFrequency;
using SimHub.Plugins.OutputPlugins.GraphicalDash.PSE;

namespace SimHub.Plugins.DataPlugins.ShakeItV3.Device.Simagic
{
    public class SimagicTBRSWithFrequencyChannelsSettingsProvider : SimagicMotorsWithFrequencyChannelsSettingsProvider
    {
        /// <summary>
        /// With a single channel, index 0 is the only pedal-settings index in use.
        /// </summary>
        protected override List<ChannelInformation> GetChannelsList()
        {
            return new List<ChannelInformation>
                   {
                       new ChannelInformation { Name = "Handbrake" }
                   };
        }

        public override bool CanReverse => false;

        protected override IUSBGenericManagerSerial<LanleLio.MotorStates> CreateManager()
        {
            return new SimagicTBRSManager();
        }
    }
}
