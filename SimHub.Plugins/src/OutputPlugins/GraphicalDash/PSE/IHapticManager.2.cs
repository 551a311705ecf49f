/*
 * Haptic device manager: displays MotorStates data, selects a device by serial number, lists
 * serials, reports connection and axis states, and disposes.
 */
using LanleLio;
using System.Collections.Generic;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.PSE
{
    public interface IHapticManager
    {
        void Display(MotorStates data);

        void SetSerialNumber(string sn);

        bool IsConnected();

        void Dispose();

        IEnumerable<string> GetSerialNumbers();

        double[] AxisStates();
    }
}
