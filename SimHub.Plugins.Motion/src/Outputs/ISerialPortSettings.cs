/*
 * Single serial port settings: the port name from the base, change notification, port information
 * and a per-description filter.
 */
using Simhub.Plugins.Motion.Models;

using System.ComponentModel;

using TaltaZa.Serial;

namespace SimHub.Plugins.Motion.Outputs
{
    public interface ISerialPortSettings :
        ISerialPortSettingsBase,
        INotifyPropertyChanged,
        IPortInformation
    {

        bool FilterSerialPort(SerialPortDescription description);
    }
}
