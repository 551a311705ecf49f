/*
 * Reports the wireless wheel model on wheel bases with the listed product ids by reading HID
 * reports on a background thread. The thread loops every 5 seconds looking for one of two named
 * processes. While one runs, the thread waits for a matching HID device, opens the first one, and
 * reads reports until the process exits or Dispose sets the disposing flag. A firmware version
 * report selects which of two packet layouts the later model reports use. Each model report
 * updates the current model, raising VariantChanged on change. The model is cleared after 3
 * seconds without a model report and whenever a session ends.
 */
using GameReaderCommon;
using HidSharp;
using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using TaltaZa;

namespace SimHub.Plugins.OutputPlugins.ControlRemapper.Variants
{
    public class ValravoVariantProvider : IVariantProvider, IDisposable
    {
        /// <summary>
        /// Set only through SetCurrentModel on the poll thread; a null or blank value means no
        /// wheel is known.
        /// </summary>
        private string model { get; set; }
        public event EventHandler VariantChanged;

        /// <summary>
        /// Raises VariantChanged only on an actual change, so the repeated null clears at the end
        /// of a session fire at most once.
        /// </summary>
        private void SetCurrentModel(string newModel)
        {
            if (newModel != model)
            {
                model = newModel;
                VariantChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        DateTime lastPollSent = DateTime.UtcNow;
        public ValravoVariantProvider()
        {
            PollThread = new Thread(poll);
            PollThread.Priority = ThreadPriority.BelowNormal;
            // A background thread at below-normal priority, so it does not keep the application
            // running at exit.
            PollThread.IsBackground = true;
            PollThread.Start();
        }
        public Thread PollThread { get; }

        /// <summary>
        /// Used both to answer GetVariant and to choose which HID devices the poll thread searches
        /// for.
        /// </summary>
        private static int[] productIds = new[] { 0xD61, 0xD60, 0xD5F };
        public string GetVariant(int vendorid, int productid)
        {
            const int VendorID = 0x16D0;

            if (vendorid != VendorID || !productIds.Contains(productid))
            {
                return null;
            }

            // A matching base whose wheel model is not yet known reports "Unknown wheel" instead
            // of null.
            if (string.IsNullOrWhiteSpace(model))
            {
                return "Unknown wheel";
            }

            return model;
        }

        /// <summary>
        /// Starts at the DateTime default, so before any model report arrives the 3-second
        /// staleness check is already exceeded.
        /// </summary>
        private DateTime lastmodelReceived;
        /// <summary>
        /// Set by Dispose and checked at several stages of poll; the thread stops at its next
        /// check, not immediately.
        /// </summary>
        private bool disposing;

        public void poll()
        {
            while (!disposing)
            {
                try
                {
                    const int VendorID = 0x16D0;

                    // Polling goes ahead only while one of these two processes is found; the first
                    // name is tried first.
                    var tdpProcess = FastProcessHelper.GetProcessByName("Valravo 2 True Drive Paddock");
                    if (tdpProcess==null)
                    {
                        tdpProcess = FastProcessHelper.GetProcessByName("sc-tuner");
                    }

                    if (tdpProcess != null)
                    {
                        try
                        {
                            var process = tdpProcess.Value.GetProcess();

                            if (!disposing)
                            {
                                HidDevice[] tryGetDevice()
                                {
                                    var getDevices = new System.Collections.Generic.List<HidDevice>();

                                    foreach (var productId in productIds)
                                    {
                                        getDevices.AddRange(DeviceList.Local.GetHidDevices(vendorID: VendorID, productID: productId));
                                    }

                                    return getDevices.ToArray();
                                };

                                // The first retry comes after 500 ms and later ones every 3
                                // seconds, until at least one matching device appears.
                                var timeout = 500;
                                HidDevice[] devices;
                                while ((devices = tryGetDevice()).Count() == 0)
                                {
                                    Thread.Sleep(timeout);
                                    timeout = 3000;
                                }

                                if (!process.HasExited && !disposing)
                                {
                                    // Only the first device found is opened; if it cannot be
                                    // opened, the session ends and polling resumes after the
                                    // 5-second sleep.
                                    if (devices.FirstOrDefault().TryOpen(out HidSharp.DeviceStream stream))
                                    {
                                        // Reads use a 3-second timeout, and a timed-out Read in
                                        // HidSharp throws, which ends this session through the
                                        // finally blocks and the outer catch.
                                        try
                                        {
                                            ((HidSharp.HidStream)stream).ReadTimeout = 3000;

                                            string lastVersion = "";
                                            string lastModel = null;
                                            // Stays null until a version report arrives, so model
                                            // reports received before it are ignored.
                                            FirmwareVersion? firmwareVersion = null;

                                            while (!disposing && !(process.HasExited))
                                            {
                                                byte[] Response = ((HidStream)stream).Read();

                                                // A report with first byte 0x6C and second byte 1
                                                // carries the firmware version; it is logged only
                                                // when the version string changes.
                                                if (Response[0] == 0x6C && Response[1] == 1)
                                                {
                                                    var version = Response.ConvertToPacket<FirmwareVersion>();
                                                    firmwareVersion = version;
                                                    var strVersion = $"{version.majorVersion}.{version.minorVersion}.{version.buildVersion}";
                                                    if (strVersion != lastVersion)
                                                    {
                                                        Logging.Current.Info($"Received new Valravo 2 version : {strVersion}");
                                                        lastVersion = strVersion;
                                                    }
                                                }

                                                if (Response[0] == 0x6C && Response[1] == 0x86 && firmwareVersion != null)
                                                {
                                                    // Combines major and minor versions. For example,
                                                    // major 1 and minor 4 give 10004, which meets the
                                                    // threshold and selects the newer layout; 1.3 gives
                                                    // 10003 and selects the older one. The build number
                                                    // plays no part.
                                                    var arduinoVersion = firmwareVersion.Value.majorVersion * 10000 + firmwareVersion.Value.minorVersion;

                                                    var scLinkVersion = 10004;

                                                    if (arduinoVersion >= scLinkVersion)
                                                    {
                                                        // The newer layout has one-byte value fields and a
                                                        // 30-character name buffer.
                                                        var data = Response.ConvertToPacket<WirelessDataTransferPacketStruct2>();

                                                        var deviceName = data.GetDeviceName();

                                                        if (deviceName != lastModel)
                                                        {
                                                            Logging.Current.Info($"Control mapper : received new Valravo 2 Wireless Wheel model : {deviceName} (SC Link format)");
                                                            lastModel = deviceName;
                                                        }
                                                        SetCurrentModel(deviceName);
                                                    }
                                                    else
                                                    {
                                                        // The older layout has two-byte value fields and a
                                                        // 32-character name buffer.
                                                        var data = Response.ConvertToPacket<WirelessDataTransferPacketStruct>();

                                                        var deviceName = data.GetDeviceName();

                                                        if (deviceName != lastModel)
                                                        {
                                                            Logging.Current.Info($"Control mapper, received new Valravo 2 Wireless Wheel model : {deviceName} (True Drive format)");
                                                            lastModel = deviceName;
                                                        }
                                                        SetCurrentModel(deviceName);
                                                    }

                                                    // Refreshed after either layout, so the staleness
                                                    // check below measures from the latest model report.
                                                    lastmodelReceived = DateTime.UtcNow;
                                                }

                                                // Checked after every report of any kind, so a wheel
                                                // that stops sending model reports is cleared just
                                                // over 3 seconds later.
                                                if ((DateTime.UtcNow - lastmodelReceived).TotalSeconds > 3)
                                                {
                                                    SetCurrentModel(null);
                                                }
                                            }
                                        }
                                        finally
                                        {
                                            // Clears the model when the stream session ends,
                                            // whether normally or through an exception.
                                            SetCurrentModel(null);
                                            stream?.Dispose();
                                        }
                                    }
                                }
                            }
                        }
                        finally
                        {
                            // Also clears the model when no stream was opened, for example because
                            // the process had already exited.
                            SetCurrentModel(null);
                        }
                    }
                }
                catch (ThreadAbortException)
                {
                    // A thread abort ends the loop; any other exception is swallowed, and the loop
                    // retries after the sleep below.
                    break;
                }
                catch
                {
                }

                // Reached after every pass, including ones ended by swallowed exceptions, so
                // process and device checks repeat at most every 5 seconds.
                Thread.Sleep(5000);
            }
        }

        /// <summary>
        /// Pack = 1 lays the fields out in order with no padding, so the 32-character name buffer
        /// follows directly after the 8-byte mac.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        struct WirelessDataTransferPacketStruct
        {
            public byte reportID;
            public byte command;

            public ushort value1;
            public ushort value2;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
            public byte[] mac;

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
            public char[] devicename;

            public sbyte signalstrength;
            public byte bond;
            public byte namelength;
            public byte batterylevel;
            public byte connectionquality;
            public sbyte battery_measurement_status;
            public byte device_version;
            public byte protocolMin;
            public byte protocolMax;

            public string GetDeviceName()
            {
                // Takes namelength characters, then strips NULs and whitespace from both ends; a
                // namelength larger than the buffer simply yields the whole buffer.
                return String.Join("", devicename.Take(namelength)).Trim('\0').Trim();
            }
        }

        /// <summary>
        /// Has no StructLayout attribute, so the C# default of sequential layout with default
        /// packing applies.
        /// </summary>
        struct WirelessDataTransferPacketStruct2
        {
            public byte reportID;
            public byte command;

            public byte value1;
            public byte value2;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
            public byte[] mac;

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 30)]
            public char[] devicename;

            public sbyte signalstrength;
            public byte bond;
            public byte namelength;
            public byte batterylevel;
            public byte connectionquality;
            public sbyte battery_measurement_status;
            public byte device_version;
            public byte protocolMin;
            public byte protocolMax;

            public string GetDeviceName()
            {
                // Same trimming as the older layout, applied to the 30-character buffer.
                return String.Join("", devicename.Take(namelength)).Trim('\0').Trim();
            }
        }


        /// <summary>
        /// Covers only the first five bytes of the report: the report id, the command, then the
        /// major, minor and build numbers.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        struct FirmwareVersion
        {
            public byte reportID;
            public byte command;
            public byte majorVersion;
            public byte minorVersion;
            public byte buildVersion;
        }

        /// <summary>
        /// Only sets the flag; the poll thread sees it at its next check, which may come after a
        /// blocking read, a device wait or a sleep of several seconds.
        /// </summary>
        public void Dispose()
        {
            this.disposing = true;
        }
    }
}
