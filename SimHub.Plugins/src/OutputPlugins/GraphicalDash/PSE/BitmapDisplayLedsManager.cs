/*
 * Connects a bitmap display's built-in LEDs to the generic LED manager. GetDriver wraps the
 * display's IExternalLedsControl in a BitmapDisplayLedsAdapter that also receives this manager,
 * and Mapper keeps the physical mapper given at construction. ReConnectIntervalSeconds is 0.25, a
 * quarter of the Valravo manager's value.
 */
using LanleLio;
using LanleLio.Interfaces;
using LanleLio.Mapper;
using SimHub.Plugins.OutputPlugins.GraphicalDash.BitmapDisplay;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.PSE
{
    internal class BitmapDisplayLedsManager : LedsGenericManager<ILedButtonsDriver>
    {
        private readonly IExternalLedsControl bitmapDisplayDevice;

        /// <summary>
        /// This constructor sets only the device, so Mapper stays null.
        /// </summary>
        public BitmapDisplayLedsManager(IExternalLedsControl bitmapDisplayDevice) => this.bitmapDisplayDevice = bitmapDisplayDevice;

        public BitmapDisplayLedsManager(IExternalLedsControl bitmapDisplayDevice, IPhysicalMapper mapper)
        {
            this.bitmapDisplayDevice = bitmapDisplayDevice;
            Mapper = mapper;
        }

        /// <summary>
        /// Sets only the mapper, which leaves the device field null.
        /// </summary>
        public BitmapDisplayLedsManager(IPhysicalMapper mapper) => Mapper = mapper;

        public override double ReConnectIntervalSeconds => 0.25;

        public override int? ReConnectAttempts => null;

        public override ILedButtonsDriver GetDriver()
        {
            // Reads the LED count from the device each time a driver is built, so the settings
            // match the hardware. The mapper-only constructor leaves no device, so no driver.
            if (bitmapDisplayDevice == null)
                return null;
            LedModuleSettings.Ledcount = bitmapDisplayDevice.GetHardwareLedCount();

            // The adapter is built after the LED count is written, so it starts with the updated
            // settings.
            return new BitmapDisplayLedsAdapter(bitmapDisplayDevice, this);
        }

        public IPhysicalMapper Mapper
        {
            get;
        }

        public BitmapDisplayLedsManager() => throw new System.Exception();
    }
}
