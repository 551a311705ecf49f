/*
 * Drives an LED device over a serial port with a framed byte protocol. GetDevice probes each
 * matching port at 115200 baud, asks for an LED count and a protocol string, and wraps the first
 * port that reports the one accepted protocol. SendLeds acts on a state change, a forced refresh
 * or a pending queued command. It first writes any queued text commands synchronously after the
 * second header, then starts a background task that writes the first header, one RGB triple per
 * LED from the mapper, and the footer. The refreshTask field lets only one frame run at a time,
 * and Clear and Dispose wait on it before sending or closing.
 */
using LanleLio.Base;
using LanleLio.Interfaces;
using LanleLio.Mapper;

using System;
using System.Collections.Concurrent;
using System.IO.Ports;
using System.Threading.Tasks;

using TaltaZa.Serial;

namespace LanleLio
{
    public class BravitiaStandardProtocolDriver : DriverBase, IDisposable, ILedButtonsDriver
    {
        /// <summary>
        /// Open serial port owned by this driver; SendLeds disposes it when it finds the port
        /// closed or hits an exception, and Dispose closes it.
        /// </summary>
        internal SHSerialPortOEMProtocolDriver device;

        /// <summary>
        /// Frame start written before the LED data; its 11 bytes match the hard-coded length in the
        /// header write inside SendLeds.
        /// </summary>
        private readonly byte[] headerbytes = new byte[] { 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0x73, 0x6C, 0x65, 0x64, 0x73 };
        /// <summary>
        /// Written once before a batch of queued text commands, each of which is sent as a
        /// newline-terminated line.
        /// </summary>
        private readonly byte[] oledheaderbytes = new byte[] { 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0x6F, 0x6C, 0x65, 0x64, 0x63 };
        /// <summary>
        /// Written after the last RGB triple to end an LED frame.
        /// </summary>
        private readonly byte[] footerbytes = new byte[] { 0xFF, 0xFE, 0xFD };
        /// <summary>
        /// LED count the device reported during GetDevice; each frame writes exactly this many RGB
        /// triples.
        /// </summary>
        private readonly int totalLedcount;
        private readonly IPhysicalMapper mapper;
        /// <summary>
        /// Background frame writer. A null, completed or faulted task means a new frame may start,
        /// and the task clears this field itself in its finally block.
        /// </summary>
        private Task refreshTask;
        /// <summary>
        /// Text commands waiting for the next SendLeds. EnqueueCommand adds to it, and it is
        /// drained only inside SendLeds.
        /// </summary>
        private ConcurrentQueue<byte[]> CommandQueue = new ConcurrentQueue<byte[]>();
        public IPhysicalMapper GetPhysicalMapper()
        {
            return this.mapper;
        }

        /// <summary>
        /// Each char is cast to one byte, keeping its low 8 bits, so 'A' becomes 65. The newline
        /// terminator is appended at send time, not here.
        /// </summary>
        public void EnqueueCommand(string value)
        {
            byte[] buffer = new byte[value.Length];
            for (int i = 0; i < value.Length; i++)
                buffer[i] = (byte)value[i];

            this.CommandQueue.Enqueue(buffer);
        }


        /// <summary>
        /// Only GetDevice builds instances, after the port is open and probed. The driver is marked
        /// connected only if draining the port's input does not throw.
        /// </summary>
        private BravitiaStandardProtocolDriver(SHSerialPortOEMProtocolDriver device, int totalLedcount, IPhysicalMapper mapper, string serialNumber, string protocolVersion)
        {
            this.device = device;
            this.totalLedcount = totalLedcount;
            this.mapper = mapper;
            this.SerialNumber = serialNumber;
            // Keeps only the part of the protocol string after the prefix, so the accepted
            // protocol yields firmware version "1.0".
            this.FirmwareVersion = protocolVersion.Replace("SIMHUB_", "");

            try
            {
                this.device.ReadExisting();
                this.IsConnected = true;
            }
            catch
            {
                this.IsConnected = false;
            }
            
        }

        /// <summary>
        /// Returns true when a frame was started, or when the port was found closed and disposed.
        /// Returns false when nothing changed, a frame is still being written, or an exception
        /// occurs. Queued commands count as a change, so they are sent even when the LEDs stay the
        /// same.
        /// </summary>
        public bool SendLeds(LedDeviceState state, bool forceRefresh)
        {
            if (!this.device.IsOpen)
            {
                this.device?.Dispose();
                this.IsConnected = false;
                return true;
            }

            try
            {
                // Discards any pending input from the device before writing.
                this.device.ReadExisting();

                // Copied into a local so the background task uses the count as it was at launch.
                var ledCount = this.totalLedcount;

                if (this.stateComparer.HasChanged(state) || forceRefresh || this.CommandQueue.Count > 0)
                {
                    // While a frame is in flight, this call returns false without recording the
                    // state as last sent.
                    if (this.refreshTask == null || this.refreshTask?.Status == TaskStatus.RanToCompletion
                    || this.refreshTask?.Status == TaskStatus.Faulted)
                    {
                        this.device.ReadExisting();

                        // Commands go out synchronously on the calling thread before the LED task
                        // starts, so their bytes never interleave with frame bytes.
                        if (this.CommandQueue.Count > 0)
                        {
                            this.device.Write(this.oledheaderbytes, 0, this.oledheaderbytes.Length);
                            this.device.BaseStreamFlush();
                            while (this.CommandQueue.Count > 0)
                            {
                                if (this.CommandQueue.TryDequeue(out byte[] command))
                                {
                                    // Copies the command and appends byte 10 as a newline, so a
                                    // 4-byte command becomes a 5-byte write.
                                    var data = new byte[command.Length + 1];
                                    for (int i = 0; i < command.Length; i++)
                                        data[i] = command[i];
                                    data[data.Length - 1] = 10;

                                    device.Write(data, 0, data.Length);
                                    this.device.BaseStreamFlush();
                                    this.device.ReadExisting();
                                }
                            }
                            this.device.ReadExisting();
                            // Sent once after the last queued command of the batch.
                            this.device.Write("exit\n");
                            this.device.BaseStreamFlush();
                            this.device.ReadExisting();
                        }

                        // The frame is written off the calling thread. Any failure is logged and
                        // marks the driver disconnected instead of reaching the caller.
                        this.refreshTask = Task.Run(() =>
                        {
                            try
                            {
                                var buffer = new byte[3];

                                // Writes all 11 header bytes.
                                this.device.Write(this.headerbytes, 0, 11);

                                // One 3-byte write per LED, reusing the buffer, so 30 LEDs put 90
                                // data bytes between header and footer.
                                for (int i = 0; i < ledCount; i++)
                                {
                                    var color = this.mapper.GetColor(i, state);

                                    buffer[0] = color.R;
                                    buffer[1] = color.G;
                                    buffer[2] = color.B;

                                    this.device.Write(buffer, 0, 3);
                                }

                                this.device.Write(this.footerbytes, 0, this.footerbytes.Length);
                            }
                            catch (Exception ex)
                            {
                                SimHub.Logging.Current.Error(ex.ToString());
                                this.IsConnected = false;
                            }
                            finally
                            {
                                this.refreshTask = null;
                            }
                        });

                        // The state is recorded as sent as soon as the task starts, before its
                        // writes finish.
                        this.stateComparer.SetLastState(state);
                        return true;
                    }

                    return false;
                }
                return false;

            }
            catch(Exception ex)
            {
                // Any failure on the calling thread disposes the port and marks the driver
                // disconnected.
                this.device?.Dispose();
                SimHub.Logging.Current.Error(ex.ToString());
                this.IsConnected = false;
                return false;
            }
            
           
        }

        /// <summary>
        /// Tries each described port in order and returns the first accepted device, or null. The
        /// lock on an interned per-port string keeps two probes of the same port in this process
        /// from overlapping. Ports accepted after the first are opened, probed and then disposed.
        /// </summary>
        public static ILedButtonsDriver GetDevice(IPhysicalMapper mapper, params SerialPortRequest[] requests)
        {

            var foundports = SerialPortDescriptionHelper.GetSerialPorts(requests);

            BravitiaStandardProtocolDriver result = null;

            foreach (var portdescription in foundports)
            {
                SHSerialPortOEMProtocolDriver serialPort = null;

                lock (string.Intern(nameof(BravitiaStandardProtocolDriver) + "," + portdescription?.ToString()))
                {
                    try
                    {
                        serialPort = new SHSerialPortOEMProtocolDriver(portdescription.PortName, 115200);
                        serialPort.SetUsage("Bravitia wheel");

                        serialPort.Open();

                        int ledsCount = 0;

                        
                        try
                        {
                            // Asks the device for its LED count; if this throws, the recovery path
                            // below runs.
                            ledsCount = serialPort.GetIntCommand("ledsc");
                        }
                        catch
                        {
                            ///Buggy device implementation might not respond correctly
                            ///to the first correct LED command. The simple act of 
                            ///sending unformated LEDs data fixed the problem.
                            var black = new byte[765];
                            // Writes 765 zero bytes, or 255 RGB triples, before retrying. If the
                            // retry also throws, the outer catch disposes the port.
                            serialPort.Write(black,0,black.Length);

                            //try again
                            ledsCount = serialPort.GetIntCommand("ledsc");
                        }

                        var protocol = serialPort.GetStringCommand("proto");
                        var serialNumber = (string)null;

                        // Any other protocol string disposes the port, logs an error, and moves on
                        // to the next port.
                        if (protocol != "SIMHUB_1.0")
                        {
                            serialPort?.Dispose();
                            serialPort = null;

                            SimHub.Logging.Current.Error($"Wrong device protcol version '{protocol}'");
                            continue;// device not supported
                        }


                        // Keeps only the first accepted port; serialPort is non-null here, so the
                        // test in effect checks result.
                        if (result == null && serialPort != null)
                        {
                            result = new BravitiaStandardProtocolDriver(serialPort, ledsCount, mapper, serialNumber, protocol);
                        }
                        else
                        {
                            serialPort?.Dispose();
                        }
                    }
                    catch (UnauthorizedAccessException e)
                    {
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

            return result;
        }

        public void Dispose()
        {
            // Waits up to one second for a frame in progress before closing the port under it.
            this.refreshTask?.Wait(1000);

            this.device.Close();
            this.device?.Dispose();
        }

        /// <summary>
        /// The first wait lets a running frame finish so the forced empty frame is not skipped. The
        /// second wait lets that frame complete before returning.
        /// </summary>
        public void Clear()
        {
            this.refreshTask?.Wait(2000);
            this.SendLeds(LedDeviceState.CreateEmpty(), true);
            this.refreshTask?.Wait(2000);
        }
    }
}
