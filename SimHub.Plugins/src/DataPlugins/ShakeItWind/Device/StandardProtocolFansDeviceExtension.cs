/*
 * Wraps a shared standard-protocol fan driver as a "Wind" device with one to three fans. Both
 * constructors clamp the fan count to 1..3 and build a StandardProtocolSharedWindManager with the
 * matching FanCombo. The driver is not held here. The manager asks a provider for it on each call.
 * The first constructor reads it from the LED module's driver instance as IFansDriver, so a null
 * link anywhere in that chain gives a null driver.
 */
using LanleLio.Interfaces;
using Newtonsoft.Json;
using SimHub.Plugins.DataPlugins.ShakeItWind.Outputs.Devices;
using SimHub.Plugins.OutputPlugins.GraphicalDash.LedModules;
using System;

namespace SimHub.Plugins.DataPlugins.ShakeItWind.Device
{
    public class StandardProtocolFansDeviceExtension : WindDevice
    {
        public StandardProtocolFansDeviceExtension(LedModuleDevice ledDevice, int fansCount) : base(new StandardProtocolSharedWindManager(() => ledDevice?.ledModuleSettings?.DeviceDriver?.GetDriverInstance() as IFansDriver, GetFanCombo(fansCount)))
        {
            LedDevice = ledDevice;
            FansCount = Math.Max(1, Math.Min(3, fansCount));
        }

        public StandardProtocolFansDeviceExtension(Func<IFansDriver?> driverProvider, int fansCount) : base(new StandardProtocolSharedWindManager(driverProvider, GetFanCombo(fansCount)))
        {
            FansCount = Math.Max(1, Math.Min(3, fansCount));
        }

        public LedModuleDevice LedDevice { get; }
        public int FansCount { get; }

        public override string CompositeLabel => "Wind";
        public override string CompositeCode => "Wind";

        /// <summary>
        /// The clamp maps 0 or a negative count to One and 5 to Three; the switch default covers
        /// only 3.
        /// </summary>
        private static FanCombo GetFanCombo(int fansCount)
        {
            switch (Math.Max(1, Math.Min(3, fansCount)))
            {
                case 1: return FanCombo.One;
                case 2: return FanCombo.Two;
                default: return FanCombo.Three;
            }
        }
    }
}
