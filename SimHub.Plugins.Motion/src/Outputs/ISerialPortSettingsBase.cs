/*
 * Holds the serial port name as a string, with change notification.
 */
using System.ComponentModel;

namespace SimHub.Plugins.Motion.Outputs
{
     public interface ISerialPortSettingsBase : INotifyPropertyChanged
    {
        string SerialPort { get; set; }
    }
}
