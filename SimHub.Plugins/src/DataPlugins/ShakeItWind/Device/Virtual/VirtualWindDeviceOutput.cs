/*
 * Output that reaches no hardware: any Send marks it connected and Close marks it disconnected. It
 * reports two fixed serial numbers and shows the left and right channels but not the center.
 */
using System;
using System.Buffers.Binary;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Runtime.ConstrainedExecution;

using SimHub.Plugins.DataPlugins.ShakeItWind.Settings;

namespace SimHub.Plugins.DataPlugins.ShakeItWind.Device.Virtual
{
    public class VirtualWindDeviceOutput : IWindDeviceOutput, INotifyPropertyChanged
    {
        private bool _IsConnected;

        /// <summary>
        /// Keeps the event's backing field out of binary serialization.
        /// </summary>
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        public bool IsConnected
        {
            get => _IsConnected;
            set
            {
                // PropertyChanged is raised only on an actual change, and On picks up
                // "IsConnected" as the name through CallerMemberName.
                if (_IsConnected == value) return;
                _IsConnected = value;
                On();
            }
        }

        public bool HasSerialNumber => true;

        public IEnumerable<string> GetSerialNumbers()
        {
            return new string[] { "123", "345" };
        }

        public void Close()
        {
            IsConnected = false;
        }

        /// <summary>
        /// The status and serial number are ignored.
        /// </summary>
        public void Send(OutputStatus outputStatus, string serialNumber)
        {
            IsConnected = true;
        }

        public bool ShowLeftChannel => true;
        public bool ShowCenterChannel => false;
        public bool ShowRightChannel => true;

        protected void On([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
