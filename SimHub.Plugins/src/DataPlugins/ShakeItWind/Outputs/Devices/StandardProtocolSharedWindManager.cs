/*
 * Sends wind levels to a fans driver that belongs to another device. It calls the provider again
 * on every call instead of caching the driver. A null provider or a null driver turns each call
 * into a no-op. It has no serial numbers: HasSerialNumber is false and GetSerialNumbers yields
 * nothing, so the adapter never closes it on a serial change. Channel visibility follows FanCombo
 * in the same way as the USB fan box.
 */
using LanleLio.Interfaces;
using LanleLio.Mapper;
using SimHub.Plugins.DataPlugins.ShakeItWind.Device;
using SimHub.Plugins.DataPlugins.ShakeItWind.Settings;
using System;
using System.Collections.Generic;
using TaltaZa.Extensions;

namespace SimHub.Plugins.DataPlugins.ShakeItWind.Outputs.Devices
{
    public class StandardProtocolSharedWindManager : IWindDeviceOutput
    {
        private readonly Func<IFansDriver?> driverProvider;

        public StandardProtocolSharedWindManager(Func<IFansDriver?> driverProvider, FanCombo fanCombo)
        {
            this.driverProvider = driverProvider;
            FanCombo = fanCombo;
        }

        public FanCombo FanCombo { get; }

        /// <summary>
        /// This is false, not an exception, when no driver is available.
        /// </summary>
        public bool IsConnected => driverProvider?.Invoke()?.IsConnected == true;
        public bool HasSerialNumber => false;

        public bool ShowLeftChannel => FanCombo is FanCombo.Two or FanCombo.Three;

        public bool ShowCenterChannel => FanCombo is FanCombo.One or FanCombo.Three;

        public bool ShowRightChannel => FanCombo is FanCombo.Two or FanCombo.Three;

        public void Close()
        {
            // Close zeroes all three channels whatever the FanCombo, and passes force true so the
            // stop is sent.
            driverProvider?.Invoke()?.SendFans(new FansState(new double[3]), true);
        }

        public IEnumerable<string> GetSerialNumbers()
        {
            yield break;
        }

        public void Send(OutputStatus outputStatus, string? serialNumber)
        {
            switch (FanCombo)
            {
                case FanCombo.One:
                    // Normal sends pass force false and leave it to the driver whether to send.
                    driverProvider?.Invoke()?.SendFans(new FansState(new[] { (outputStatus.Center / 100d).Clamp(0, 1) }), false);
                    break;
                case FanCombo.Two:
                    driverProvider?.Invoke()?.SendFans(new FansState(new[] { (outputStatus.Left / 100d).Clamp(0, 1), (outputStatus.Right / 100d).Clamp(0, 1) }), false);
                    break;
                case FanCombo.Three:
                    // Three-fan order is left, right, center. A left of 50 sends 0.5 first.
                    driverProvider?.Invoke()?.SendFans(new FansState(new[]
                    {
                        (outputStatus.Left / 100d).Clamp(0, 1), (outputStatus.Right / 100d).Clamp(0, 1),
                        (outputStatus.Center / 100d).Clamp(0, 1),
                    }), false);
                    break;
            }
        }
    }
}
