/*
 * A haptic device manager: it shows motor states, selects and lists devices by serial number, and
 * reports connection and axis states.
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

        /// <summary>
        /// Dispose is declared directly, without IDisposable, so a using statement will not accept
        /// this type.
        /// </summary>
        void Dispose();

        IEnumerable<string> GetSerialNumbers();

        double[] AxisStates();
    }
}
