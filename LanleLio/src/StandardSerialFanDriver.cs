/*
 * Drives up to four fan motors over a serial line at 250000 baud, using a line-based handshake.
 * GetDevice probes every port matching the VID/PID. The constructor checks the firmware string and
 * reads the motor count and serial number, throwing on any mismatch, and GetDevice then disposes
 * that port. The first probed device whose serial matches, or any device when no serial is
 * requested, is kept, and the rest are disposed. SetOutput sends four 16-bit speeds on a
 * background task and skips the call while the previous send is still running.
 */
using LanleLio.Base;
using LanleLio.Interfaces;
using HidSharp;
using SimHub;
using System;
using System.IO.Ports;
using System.Threading.Tasks;
using TaltaZa.Extensions;
using TaltaZa.Serial;

namespace LanleLio
{
    public class StandardSerialFanDriver : DriverBase, IDisposable, IUSBDriver
    {
        private SHSerialPort serialPort;

        private Task refreshTask;
        private readonly string fwVersion;
        private readonly int motorCount;
        public StandardSerialFanDriver(SHSerialPort serial)
        {

            // Each query is 0xFF 0xFF, a command number, then 10 and 13. Replies are read as lines
            // ending in \r\n. The replies to commands 1, 3 and 2 are taken as the firmware, motor
            // count and serial, in that order.
            serial.Write(new byte[] { 0xFF, 0xFF, 1, 10, 13 });
            string firmware = serial.ReadLine();
            // Only the exact reply "Fans1.0" is accepted. A read that runs past the 1000 ms
            // timeout also throws.
            if (firmware != "Fans1.0")
            {
                throw new Exception("Invalid version");
            }
            this.fwVersion = firmware;
            serial.Write(new byte[] { 0xFF, 0xFF, 3, 10, 13 });
            // int.Parse throws on a reply that isn't a number, and counts outside 1 to 4 are
            // rejected.
            int count = int.Parse(serial.ReadLine());
            if (count <= 0 || count > 4)
            {
                throw new Exception("Invalid motor count");
            }
            this.motorCount = count;
            serial.Write(new byte[] { 0xFF, 0xFF, 2, 10, 13 });
            SerialNumber = serial.ReadLine();
            // The port is stored only after all three replies pass, so if the constructor throws,
            // GetDevice's catch disposes the port.
            this.serialPort = serial;
        }


        public static StandardSerialFanDriver GetDevice(int vid, int pid, string requestedSerialNumber)
        {
            var serials = SerialPortDescriptionHelper.GetSerialPorts(new SerialPortRequest(vid, pid));
            StandardSerialFanDriver device = null;
            foreach (var serial in serials)
            {
                // Locking on an interned string per port name stops two probes in this process
                // from opening the same port at the same time.
                lock (string.Intern(nameof(StandardSerialFanDriver) + "," + serial.PortName))
                {
                    SHSerialPort serialPort = new SHSerialPort(serial.PortName, 250000)
                    {
                        ReadTimeout = 1000,
                    };
                    try
                    {
                        serialPort.NewLine = "\r\n";
                        serialPort.RtsEnable = true;
                        serialPort.DtrEnable = true;
                        serialPort.Open();
                        var testDevice = new StandardSerialFanDriver(serialPort);
                        // Every probed serial is recorded, including ones rejected just below.
                        if (testDevice.SerialNumber != null)
                            SerialNumbersStore.AddSerialNumber(serial, testDevice.SerialNumber, null);
                        // With a blank requested serial, any device qualifies; otherwise a device
                        // with a different serial is disposed here.
                        if (!string.IsNullOrWhiteSpace(requestedSerialNumber) && testDevice.SerialNumber != requestedSerialNumber)
                        {
                            testDevice?.Dispose();
                            testDevice = null;
                        }
                        // Only the first qualifying device is kept and later ones are disposed, so
                        // each call leaves at most one port open.
                        if (testDevice != null && device == null)
                        {
                            device = testDevice;
                        }
                        else
                        {
                            testDevice?.Dispose();
                            testDevice = null;
                        }
                    }
                    catch (UnauthorizedAccessException ex)
                    {
                        serialPort?.Dispose();
                        Logging.Current.Debug(ex.ToString());
                    }
                    catch (Exception ex)
                    {
                        serialPort?.Dispose();
                        Logging.Current.Error(ex.ToString());
                    }
                }
            }

            return device;
        }

        public void Clear()
        {

        }

        /// <summary>
        /// When the port is open, waits for any send, sends an output built from a one-element zero
        /// array, and waits again. Errors are ignored, so disposal still happens.
        /// </summary>
        public void Dispose()
        {
            if (serialPort?.IsOpen ?? false)
            {
                try
                {
                    this.refreshTask?.Wait();
                    this.SetOutput(new double[1], true);
                    this.refreshTask?.Wait();
                }
                catch { }
            }
            serialPort?.Dispose();
        }
        /// <summary>
        /// Returns true once a send task is queued. Returns false when the port is closed, a
        /// previous send is still running, or starting the task failed. Write failures inside the
        /// task only log and clear IsConnected.
        /// </summary>
        public bool SetOutput(double[] data, bool force)
        {
            if (!serialPort.IsOpen)
            {
                IsConnected = false;
                return false;
            }

            // refreshTask is never reset to null, so this check depends on the finished task's
            // status.
            if (this.refreshTask == null || this.refreshTask?.Status == TaskStatus.RanToCompletion || this.refreshTask?.Status == TaskStatus.Faulted)
            {
                try
                {
                    this.refreshTask = Task.Run(() =>
                    {
                        try
                        {
                            // Frame: 0xFF 0xFF 4, then four 16-bit values with the high byte
                            // first, then 10 and 13. Four values are always sent, whatever
                            // motorCount was read.
                            this.serialPort.Write(new byte[] { 0xFF, 0xFF, 4 });
                            for (var i = 0; i < 4; ++i)
                            {
                                // Each value is a fraction of full scale. For example, 0.5 gives
                                // 0.5 × 65535 = 32767.5, which is cast to 32767 and sent as 0x7F,
                                // 0xFF.
                                ushort uintValue = (ushort)(data.ItemAtIndexOrDefault(i) / 1d * UInt16.MaxValue).Clamp(0,UInt16.MaxValue);
                                var uintValueHigh = (byte)((uintValue >> 8) & 0xFF);
                                var uintValueLow = (byte)((uintValue >> 0) & 0xFF);
                                this.serialPort.Write(new byte[]
                                {
                                    uintValueHigh,
                                    uintValueLow
                                });
                            }
                            this.serialPort.Write(new byte[] { 10, 13 });
                        }
                        catch (Exception ex)
                        {
                            Logging.Current.Error(ex.ToString());
                            IsConnected = false;
                        }
                    });
                    return true;
                }
                catch (Exception ex)
                {
                    Logging.Current.Error(ex.ToString());
                    IsConnected = false;
                }
            }
            return false;
        }
    }
}
