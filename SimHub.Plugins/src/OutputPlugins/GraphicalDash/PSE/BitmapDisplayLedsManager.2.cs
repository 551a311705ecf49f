/*
 * Connects the generic LED manager framework to an external LED control, such as a bitmap display,
 * that takes a plain array of colors. The manager creates a BitmapDisplayLedsAdapter as its driver
 * and passes itself in, so the adapter can reach the Mapper and update LedModuleSettings.Ledcount.
 * On each SendLeds call the adapter reads the device's current LED count. When the state differs
 * from the last one, it asks the mapper for one color per LED and pushes the whole array. If the
 * manager has no Mapper, the adapter falls back to a NeutralLedsMapper.
 */
using Newtonsoft.Json;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Drawing;
using GameReaderCommon;
// using GameReaderCommon.Options;
using SimHub.Plugins;

using SimHub.Plugins.OutputPlugins.GraphicalDash.Behaviors;
using SimHub.Plugins.OutputPlugins.GraphicalDash.BitmapDisplay;
using System.Windows.Threading;
using System.Linq.Expressions;

using TaltaZa;
// using LanleLio.Nextion;
using LanleLio.Mapper;
using LanleLio.Interfaces;
using SimHub.Plugins.Styles;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.PSE
{
    class BitmapDisplayLedsManager : LedsGenericManager<ILedButtonsDriver>
    {
        private readonly IExternalLedsControl bitmapDisplayDevice;

        public BitmapDisplayLedsManager(IExternalLedsControl bitmapDisplayDevice)
        {
            this.bitmapDisplayDevice = bitmapDisplayDevice;
        }
        public BitmapDisplayLedsManager(IExternalLedsControl bitmapDisplayDevice, IPhysicalMapper mapper)
        {
            this.bitmapDisplayDevice = bitmapDisplayDevice;
            Mapper = mapper;
        }

        public BitmapDisplayLedsManager(IPhysicalMapper mapper)
        {
            Mapper = mapper;
        }


        /// <summary>
        /// Sets a zero reconnect interval and no attempt count in place of the base values.
        /// </summary>
        public override double ReConnectIntervalSeconds => 0;
        public override int? ReConnectAttempts => null;

        #region LedsGenericManager

        /// <summary>
        /// Returns null when the manager was built with only a mapper, since there is then no
        /// device to drive.
        /// </summary>
        public override ILedButtonsDriver GetDriver()
        {
            if (this.bitmapDisplayDevice == null)
                return null;
            // Reads the LED count from the hardware before the adapter exists, so the settings
            // match the device even before the first SendLeds.
            LedModuleSettings.Ledcount = this.bitmapDisplayDevice.GetHardwareLedCount();
            return new BitmapDisplayLedsAdapter(this.bitmapDisplayDevice, this);
        }

        #endregion
        public IPhysicalMapper Mapper { get; }
        /// <summary>
        /// Always throws, so this manager can only be built through the constructors that take a
        /// device or a mapper.
        /// </summary>
        public BitmapDisplayLedsManager()
        {
            throw new Exception();
        }
    }

    internal class BitmapDisplayLedsAdapter : ILedButtonsDriver
    {
        private IExternalLedsControl externalLedsControl;
        private readonly BitmapDisplayLedsManager manager;

        /// <summary>
        /// Returns the manager's Mapper, or the neutral mapper created here when none was given.
        /// </summary>
        public IPhysicalMapper GetPhysicalMapper() { return this.mapper; }

        private IPhysicalMapper mapper = new LanleLio.Mapper.NeutralLedsMapper();
        /// <summary>
        /// Remembers the last state passed to SendLeds, so an unchanged frame is not sent again.
        /// </summary>
        private LanleLio.Mapper.LedDeviceStateComparer comparer = new LanleLio.Mapper.LedDeviceStateComparer();
        public BitmapDisplayLedsAdapter(IExternalLedsControl bitmapDisplayDevice, BitmapDisplayLedsManager manager)
        {
            this.externalLedsControl = bitmapDisplayDevice ?? throw new ArgumentNullException(nameof(bitmapDisplayDevice));
            this.manager = manager ?? throw new ArgumentNullException(nameof(manager));
            // Keeps the neutral mapper from the field initializer when the manager has no Mapper.
            this.mapper = manager.Mapper ?? this.mapper;
        }

        #region ILedDriverBase
        public bool IsConnected => this.externalLedsControl.Connected();

        public string SerialNumber => null;

        public string FirmwareVersion => null;

        public void Clear()
        {
        }

        public void Dispose()
        {
        }
        #endregion

        #region ILedButtonsDriver

        public bool SendLeds(LedDeviceState state, bool forceRefresh)
        {
            // Refreshed on every call, whether or not the state changed, so the settings follow
            // the device if the count it reports changes.
            manager.LedModuleSettings.Ledcount = externalLedsControl.GetHardwareLedCount();
            if (comparer.HasChanged(state))
            {

                // The array length comes from the device on each change. For example, a device
                // reporting 16 LEDs gets indices 0 to 15, and each index is mapped through
                // mapper.GetColor(i, state).
                System.Drawing.Color[] colors = new System.Drawing.Color[externalLedsControl.GetHardwareLedCount()];

                for (int i = 0; i < colors.Length; i++)
                {
                    colors[i] = mapper.GetColor(i, state);
                }

                this.externalLedsControl.SetLeds(colors);
            }
            // Recorded even when nothing was sent, so the next call compares against this state.
            comparer.SetLastState(state);
            // Returns true whether or not colors were sent.
            return true;
        }

        #endregion

    }
}
