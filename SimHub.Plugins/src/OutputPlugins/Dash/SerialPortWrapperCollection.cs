/*
 * Groups three separately assignable lists of serial port wrappers for binding: all ports, the
 * connected ones and the disconnected ones; nothing in this class keeps the three in step with
 * each other.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO.Ports;
using Newtonsoft.Json;
using ACSerialDash.Internals;
using ACSerialDash.Core;

namespace SimHub.Plugins.OutputPlugins.Dash
{
    public class SerialPortWrapperCollection : INotifyPropertyChanged
    {
        private IList<SerialPortWrapper> _serialPorts;
        private IList<SerialPortWrapper> _serialPortsConnected;
        private IList<SerialPortWrapper> _serialPortsDisconnected;

        /// <summary>
        /// Notification fires only when the whole list is replaced; adding or removing items
        /// through the existing list bypasses this setter. object.Equals compares references for
        /// list types that don't override it, so assigning a new list with the same items still
        /// notifies.
        /// </summary>
        public IList<SerialPortWrapper> SerialPorts { get { return _serialPorts; } set { if (Equals(_serialPorts, value)) { return; } _serialPorts = value; OnPropertyChanged(BindableProperties.SerialPorts); } }
        public IList<SerialPortWrapper> SerialPortsConnected { get { return _serialPortsConnected; } set { if (Equals(_serialPortsConnected, value)) { return; } _serialPortsConnected = value; OnPropertyChanged(BindableProperties.SerialPortsConnected); } }
        public IList<SerialPortWrapper> SerialPortsDisconnected { get { return _serialPortsDisconnected; } set { if (Equals(_serialPortsDisconnected, value)) { return; } _serialPortsDisconnected = value; OnPropertyChanged(BindableProperties.SerialPortsDisconnected); } }

        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged(PropertyChangedEventArgs eventArgs) { PropertyChanged?.Invoke(this, eventArgs); }
    }
}
