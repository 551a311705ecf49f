/*
 * Finds which wireless wheel rim is attached to a specific HID wheel base by reading the base's
 * HID reports, but only while one of two companion desktop processes is running. A background
 * thread started in the constructor loops until Dispose sets the disposing flag; each pass looks
 * for the process, opens the first matching device, reads firmware-version and wheel-name reports
 * and stores the decoded name as the current model. SetCurrentModel raises VariantChanged on each
 * change, and GetVariant hands the stored model to lookups by vendor and product ID.
 */
using GameReaderCommon;
using HidSharp;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using TaltaZa;

namespace SimHub.Plugins.OutputPlugins.ControlRemapper.Variants
{
    public class ValravoVariantProvider : IVariantProvider, IDisposable
    {
        /// <summary>
        /// Only devices with this vendor ID are answered by GetVariant or opened by the poll loop.
        /// </summary>
        const int VendorID = 0x16d0;

        static int[] productIds = new int[] { 0x0d61, 0x0d60, 0x0d5f };
        /// <summary>
        /// Time of the last wheel-name report; it stays at its default until one arrives, so the
        /// three-second staleness check clears the model after every read until a name is seen.
        /// </summary>
        DateTime lastmodelReceived;

        /// <summary>
        /// Set by Dispose and checked by the poll loop between steps, so shutdown waits for the
        /// current read or sleep to finish instead of interrupting it.
        /// </summary>
        bool disposing;

        string model { get; set; }

        public Thread PollThread { get; }

        public event EventHandler VariantChanged;

        /// <summary>
        /// Raises VariantChanged only when the value differs, so repeated identical names or
        /// repeated clears fire nothing.
        /// </summary>
        void SetCurrentModel(string newModel)
        {
            if (newModel != model)
            {
                model = newModel;
                VariantChanged?.Invoke(this, EventArgs.Empty);
            }
        }



        public ValravoVariantProvider()
        {
            // A below-normal background thread, so it never keeps the process alive on exit.
            PollThread = new Thread(poll)
            {
                Priority = ThreadPriority.BelowNormal,
                IsBackground = true
            };
            PollThread.Start();
        }

        DateTime lastPollSent = DateTime.UtcNow;


        /// <summary>
        /// For the listed product IDs a blank model becomes placeholder text so callers still see a
        /// wheel; other products of this vendor get the raw model, possibly null, and other vendors
        /// get null so VariantHelper moves on to the next provider.
        /// </summary>
        public string GetVariant(int vendorid, int productid)
        {
            if (vendorid == VendorID)
            {
                if(productIds.Contains(productid)) 
                {
                    return string.IsNullOrWhiteSpace(model) ? "Unknown wheel" : model;
                }
                else
                {
                    return model;
                }

            }
            return null;
        }

        public void poll()
        {
            while (!disposing)
            {
                try
                {
                    // Wheel data is read only while one of these processes runs; if neither is
                    // found the pass ends and the loop retries after its sleep.
                    var proc = FastProcessHelper.GetProcessByName("Valravo 2 True Drive Paddock") ?? FastProcessHelper.GetProcessByName("sc-tuner");
                    if (proc != null)
                    {
                        try
                        {
                            var process = proc.Value.GetProcess();

                            if (!disposing)
                            {
                                List<HidDevice> deviceList = new List<HidDevice>();
                                foreach (var product in productIds)
                                    deviceList.AddRange(DeviceList.Local.GetHidDevices(VendorID, product));
                                DeviceStream stream = null;

                                if (deviceList.Any())
                                {
                                    // give steering wheel more time to connect after turning on powers source
                                    Thread.Sleep(5000);
                                }

                                if (!process.HasExited && !disposing)
                                {
                                    // Only the first matching device is opened; if opening fails
                                    // the pass ends and the outer loop retries.
                                    if (deviceList.FirstOrDefault()?.TryOpen(out stream) == true)
                                    {
                                        try
                                        {
                                            ((HidStream)stream).ReadTimeout = 3000;
                                            // Stays null until a version report arrives; name
                                            // reports are ignored before that, because the version
                                            // picks which name layout to decode.
                                            FirmwareVersion? versionreceived = null;

                                            var currentversion = "";
                                            string currentmodel = null;

                                            // Any exception from Read leaves this loop, clears the
                                            // model in the finally blocks and is swallowed by the
                                            // outer catch before the retry sleep.
                                            while (!disposing && !process.HasExited)
                                            {
                                                var data = ((HidStream)stream).Read();

                                                // Reports starting with these two bytes are read as
                                                // the firmware version; the log line fires only when
                                                // the formatted major.minor.build text changes.
                                                if (data[0] == 0x6c && data[1] == 0x01)
                                                {
                                                    var version = GameReaderCommon.PacketUtilities.ConvertToPacket<FirmwareVersion>(data);
                                                    versionreceived = version;
                                                    var newCurrentVersion = $"{version.majorVersion}.{version.minorVersion}.{version.buildVersion}";
                                                    if (newCurrentVersion != currentversion)
                                                    {
                                                        Logging.Current.Info("Received new Valravo 2 version : " + newCurrentVersion);
                                                        currentversion = newCurrentVersion;
                                                    }
                                                }

                                                if (data[0] == 0x6c && data[1] == 0x86 && versionreceived.HasValue)
                                                {
                                                    // Packs major and minor into one number: major 1,
                                                    // minor 4 gives 10004 and takes the newer layout,
                                                    // while 1.3 gives 10003 and takes the older one; the
                                                    // build number plays no part.
                                                    int version1 = (versionreceived.Value.majorVersion * 10000) + (versionreceived.Value.minorVersion);
                                                    int tfourversion = (10004);

                                                    if (version1 >= tfourversion)
                                                    {
                                                        // Newer layout, with single-byte values and a
                                                        // 30-character name array.
                                                        var newwheelsname2 = PacketUtilities.ConvertToPacket<WirelessDataTransferPacketStruct2>(data);

                                                        var devicename = newwheelsname2.GetDeviceName();
                                                        if (devicename != currentmodel)
                                                        {
                                                            Logging.Current.Info("Control mapper : received new Valravo 2 Wireless Wheel model : " + devicename + " (SC Link format)");
                                                            currentmodel = devicename;
                                                        }
                                                        SetCurrentModel(devicename);
                                                    }
                                                    else
                                                    {
                                                        // Older layout, with two 16-bit values and a
                                                        // 32-character name array.
                                                        var wheelname = PacketUtilities.ConvertToPacket<WirelessDataTransferPacketStruct>(data);
                                                        var devicename = wheelname.GetDeviceName();
                                                        if (devicename != currentmodel)
                                                        {
                                                            Logging.Current.Info("Control mapper, received new Valravo 2 Wireless Wheel model : " + devicename + " (True Drive format)");
                                                            currentmodel = devicename;
                                                        }
                                                        SetCurrentModel(devicename);
                                                    }

                                                    lastmodelReceived = DateTime.UtcNow;
                                                }
                                                // Checked after every report, so the model is
                                                // cleared once name reports stop for over three
                                                // seconds even while other reports keep arriving.
                                                if ((DateTime.UtcNow - lastmodelReceived).TotalSeconds > 3)
                                                {
                                                    SetCurrentModel(null);
                                                }
                                            }

                                        }
                                        finally
                                        {
                                            // Clearing the model whenever the stream closes keeps
                                            // GetVariant from reporting a wheel that is no longer
                                            // being read.
                                            SetCurrentModel(null);
                                            // and dispose of the stream explicitly
                                            stream?.Dispose();                                            
                                        }
                                    }
                                }
                            }
                        }
                        finally
                        {
                            // Runs even when no device was opened, so losing the process also
                            // clears any model.
                            SetCurrentModel(null);
                        }
                    }
                }
                catch (ThreadAbortException)
                {
                    break;
                }
                catch
                {

                }
                Thread.Sleep(5000);
            }

        }

        /// <summary>
        /// Byte-packed image of the older wheel-name report, filled straight from the raw report
        /// bytes.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        struct WirelessDataTransferPacketStruct
        {
            public byte reportID;
            public byte command;
            public ushort value1;
            public ushort value2;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst=8)]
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
                // Keeps the first namelength characters, then strips NUL padding and whitespace; a
                // namelength of 0 yields an empty string, which GetVariant turns into its
                // placeholder for the listed products.
                return string.Join("", devicename.Take(namelength).Select(i => i.ToString())).Trim('\0').Trim();
            }
        }

        /// <summary>
        /// Newer wheel-name report layout, used when the packed firmware number is at least 10004.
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
                return string.Join("", devicename.Take(namelength).Select(i => i.ToString())).Trim('\0').Trim();
            }
        }

        /// <summary>
        /// Maps only the first five bytes of the version report; all three version parts are
        /// logged, but only major and minor choose the layout.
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
        /// Only sets the flag; the poll thread stops at its next check of it.
        /// </summary>
        public void Dispose()
        {
            disposing = true;
        }
    }
}
