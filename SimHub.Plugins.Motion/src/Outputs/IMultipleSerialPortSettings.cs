/*
 * Exposes several wrapped serial ports plus port information; FilterSerialPort tells whether a
 * given port description passes.
 */
using Simhub.Plugins.Motion.Models;

using System.Collections.Generic;

using TaltaZa.Serial;

namespace SimHub.Plugins.Motion.Outputs
{
    public interface IMultipleSerialPortSettings :
        IPortInformation
    {
        IEnumerable<SerialPortWrapper> Ports { get; }

        bool FilterSerialPort(SerialPortDescription description);
    }
}
