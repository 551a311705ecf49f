/*
 * Carries one serial port description to event handlers, which can set Display to false; it starts
 * true.
 */
using System;
using TaltaZa.Serial;

namespace SimHub.Plugins.UI
{
    public class SerialPortDescriptionFilterEventArgs : EventArgs
    {
        public bool Display { get; set; } = true;

        public SerialPortDescriptionFilterEventArgs(SerialPortDescription port)
        {
            Port = port;
        }

        public SerialPortDescription Port { get; }
    }
}
