/*
 * Contract for a wind device output: it reports whether it is connected, closes, sends an
 * OutputStatus with a serial number, lists serial numbers, and says which of the left, center and
 * right channels to show.
 */
using SimHub.Plugins.DataPlugins.ShakeItWind.Settings;

using System.Collections.Generic;

namespace SimHub.Plugins.DataPlugins.ShakeItWind.Device
{
    public interface IWindDeviceOutput
    {

        bool IsConnected { get; }

        void Close();
        void Send(OutputStatus outputStatus, string serialNumber);

        bool HasSerialNumber { get; }

        IEnumerable<string> GetSerialNumbers();

        bool ShowLeftChannel { get; }

        bool ShowCenterChannel { get; }

        bool ShowRightChannel { get; }
    }
}
