using LanleLio.Base;
using LanleLio.Interfaces;
using LanleLio.Mapper;
using LanleLio.StandardDriver;

using System;
using System.Collections.Generic;
using System.IO.Ports;

using TaltaZa.Serial;

namespace LanleLio
{
    /// <summary>
    /// Serial LED driver of the boards running the standard firmware: the device is recognised by its "SIMHUB_"
    /// protocol answer (StandardDeviceInformations), and each frame is the "sleds" command, 3 bytes per physical LED,
    /// then the FF FE FD footer.
    /// </summary>
    public partial class StandardProtocolDriver : DriverBase, IDisposable, ILedButtonsDriver, IPhysicalMapperDriver, IHardwareIdProvider
    {
        private static readonly byte[] headerbytes = new byte[] { 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0x73, 0x6C, 0x65, 0x64, 0x73 };
        private static readonly byte[] footerbytes = new byte[] { 0xFF, 0xFE, 0xFD };

        private readonly SHSerialPort device;
        private readonly IPhysicalMapper mapper;

        private StandardProtocolDriver(SHSerialPort device, IPhysicalMapper mapper, StandardDeviceInformations informations)
        {
            this.device = device;
            this.mapper = mapper;
            StandardDeviceInformations = informations;
            SerialNumber = informations.SerialNumber;
            FirmwareVersion = informations.FirmwareVersion;
        }

        public StandardDeviceInformations StandardDeviceInformations { get; }

        public IPhysicalMapper GetPhysicalMapper() => mapper;

        /// <summary>
        /// The device path of the serial port the device answered on.
        /// </summary>
        public string GetConnectedHardwareId() => StandardDeviceInformations.PortDescription?.DevicePath;

        public bool SendLeds(LedDeviceState state, bool forceRefresh)
        {
            if (!stateComparer.HasChanged(state) && !forceRefresh)
            {
                return false;
            }

            try
            {
                device.ReadExisting();
                var ledCount = StandardDeviceInformations.LedCount;
                var frame = new byte[headerbytes.Length + ledCount * 3 + footerbytes.Length];
                Array.Copy(headerbytes, frame, headerbytes.Length);
                for (int i = 0; i < ledCount; i++)
                {
                    var color = mapper.GetColor(i, state);
                    frame[headerbytes.Length + i * 3] = color.R;
                    frame[headerbytes.Length + i * 3 + 1] = color.G;
                    frame[headerbytes.Length + i * 3 + 2] = color.B;
                }

                Array.Copy(footerbytes, 0, frame, frame.Length - footerbytes.Length, footerbytes.Length);
                device.Write(frame, 0, frame.Length);
                stateComparer.SetLastState(state);
                return true;
            }
            catch (Exception ex)
            {
                SimHub.Logging.Current.Error(ex.ToString());
                IsConnected = false;
                return false;
            }
        }

        /// <summary>
        /// Opens the first port of the requested VID/PID (every serial port when no request is given) whose device
        /// answers the standard protocol and, when a serial number is requested, reports that one.
        /// </summary>
        public static ILedButtonsDriver GetDevice(IPhysicalMapper mapper, string serialNumber, params SerialPortRequest[] requests)
        {
            return GetDevice(mapper, serialNumber, requests == null || requests.Length == 0
                ? SerialPortDescriptionHelper.GetSerialPorts()
                : SerialPortDescriptionHelper.GetSerialPorts(requests));
        }

        /// <summary>
        /// Opens the first of these ports whose device answers the standard protocol (and reports the requested
        /// serial number, when one is requested).
        /// </summary>
        public static ILedButtonsDriver GetDevice(IPhysicalMapper mapper, string serialNumber, IEnumerable<SerialPortDescription> ports)
        {
            foreach (var portdescription in ports)
            {
                SHSerialPort serialPort = null;
                lock (string.Intern(nameof(StandardProtocolDriver) + "," + portdescription?.ToString()))
                {
                    try
                    {
                        serialPort = new SHSerialPort(portdescription.PortName, 115200).SetUsage("Standard protocol device");
                        serialPort.Open();
                        serialPort.DtrEnable = true;
                        serialPort.RtsEnable = true;
                        serialPort.ReadTimeout = 500;

                        var driver = Open(serialPort, mapper, serialNumber);
                        if (driver != null)
                        {
                            return driver;
                        }

                        serialPort.Dispose();
                    }
                    catch (UnauthorizedAccessException e)
                    {
                        // Another program usually holds the port.
                        serialPort?.Dispose();
                        SimHub.Logging.Current.Debug(e.ToString());
                    }
                    catch (Exception e)
                    {
                        serialPort?.Dispose();
                        SimHub.Logging.Current.Error(e.ToString());
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// A driver on an open port whose device answers the standard protocol (and reports the requested serial
        /// number, when one is requested); null otherwise.
        /// </summary>
        public static StandardProtocolDriver Open(SHSerialPort port, IPhysicalMapper mapper, string serialNumber)
        {
            var informations = StandardDeviceInformations.GetDeviceInformations(port);
            return informations.InformationsState == StandardDeviceInformationsState.OK
                   && (serialNumber == null || serialNumber == informations.SerialNumber)
                ? new StandardProtocolDriver(port, mapper, informations)
                : null;
        }

        public void Clear()
        {
            SendLeds(LedDeviceState.CreateEmpty(), true);
        }

        public void Dispose()
        {
            device.Close();
            device.Dispose();
        }
    }
}
