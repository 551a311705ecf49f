/*
 * Queries a device over a serial port with a text command protocol and gathers what it reports
 * about itself into one JSON-serializable object. The port-name overload opens and sets up the
 * port, then hands it to the port overload. That overload asks for the protocol version first and
 * reads further fields only when the version string is high enough. The layout and default button
 * color replies are parsed into lists, and the instance methods derive from them the logical LED
 * and button counts, a physical mapper and whether any layout entries repeat. Failures during the
 * query are logged and turned into an object whose InformationsState and Error describe them.
 */
using LanleLio.Mapper;
using HidSharp;
using Newtonsoft.Json;
using static SimHub.Logging;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO.Ports;
using System.Linq;
using TaltaZa;
using TaltaZa.Extensions;
using TaltaZa.Serial;

namespace LanleLio.StandardDriver
{
    public class StandardDeviceInformations
    {
        /// <summary>
        /// Opens the port at 115200 baud with DTR and RTS raised and a 500 ms read timeout; the
        /// using block disposes of the port once the query returns.
        /// </summary>
        public static StandardDeviceInformations GetDeviceInformations(string portName)
        {
            SHSerialPort testSerialPort = null;
            try
            {
                using (testSerialPort = new SHSerialPort(portName, 115200).SetUsage("Standard device informations scan"))
                {
                    testSerialPort.FreePort();
                    testSerialPort.Open();
                    testSerialPort.DtrEnable = true;
                    testSerialPort.RtsEnable = true;
                    testSerialPort.ReadTimeout = 500;
                    return GetDeviceInformations(testSerialPort);
                }
            }
            catch (Exception ex)
            {
                // Reached when the port cannot be freed, opened or set up, or when something else
                // throws outside the inner overload's own handler. The result is ConnectionFailed
                // rather than NoResponse.
                Current.Error(ex.ToString());
                testSerialPort?.Close();
                return new StandardDeviceInformations
                {
                    InformationsState = StandardDeviceInformationsState.ConnectionFailed,
                    Error = ex.Message
                };
            }
        }

        public static StandardDeviceInformations GetDeviceInformations(SHSerialPort port)
        {
            StandardSerialExtension serial = new StandardSerialExtension(port);
            StandardDeviceInformations standardDeviceInformations = new StandardDeviceInformations();
            try
            {
                try
                {
                    // The protocol version is requested first, because every later step depends on
                    // its text.
                    standardDeviceInformations.FirmwareVersion = serial.GetStringCommand("proto");
                }
                catch
                {
                    // Retry once (when port is freshly open state is unknown, that retry seems to fix things)
                    serial.FlushInProgressCommands();
                    // A second failure here is not retried and falls to the outer handler, which
                    // gives NoResponse.
                    standardDeviceInformations.FirmwareVersion = serial.GetStringCommand("proto");
                }

                // A reply that does not start with SIMHUB ends the query with FirmwareVersion kept
                // and no other field filled.
                if (!standardDeviceInformations.FirmwareVersion.StartsWith("SIMHUB"))
                {
                    standardDeviceInformations.InformationsState = StandardDeviceInformationsState.InvalidFirmwareVersion;
                    return standardDeviceInformations;
                }


                // Initial fields (1.0)
                if (standardDeviceInformations.FirmwareVersion.CompareTo("SIMHUB_1.0") >= 0)
                {
                    // The version gates compare the strings as text, so each block adds the fields
                    // of one protocol level: a device reporting SIMHUB_1.2 passes the 1.0, 1.1 and
                    // 1.2 blocks and skips 1.3.
                    standardDeviceInformations.LedCount = serial.GetIntCommand("ledsc");
                }
                if (standardDeviceInformations.FirmwareVersion.CompareTo("SIMHUB_1.1") >= 0)
                {
                    standardDeviceInformations.SerialNumber = serial.GetStringCommand("snumb");
                }
                if (standardDeviceInformations.FirmwareVersion.CompareTo("SIMHUB_1.2") >= 0)
                {
                    standardDeviceInformations.MatrixCount = serial.GetIntCommand("matxc");
                    standardDeviceInformations.DeviceName = serial.GetStringCommand("dname");
                    standardDeviceInformations.BrandName = serial.GetStringCommand("bname");
                    standardDeviceInformations.PictureURL = serial.GetStringCommand("dpict");
                    standardDeviceInformations.DiscoveryAllowed = serial.GetIntCommand("ddete") > 0;
                    standardDeviceInformations.DiscoveryType = (StandardDiscovery)serial.GetIntCommand("dtype");
                    standardDeviceInformations.LedsLayoutString = serial.GetStringCommand("ledsl");
                    // Layout and colors are kept both as the raw strings and as parsed lists. A
                    // parse error throws and ends the whole query as NoResponse.
                    standardDeviceInformations.LedsLayout = ToLedLayout(standardDeviceInformations.LedsLayoutString);
                    standardDeviceInformations.DefaultButtonsColorsString = serial.GetStringCommand("butdc");
                    standardDeviceInformations.DefaultButtonsColors = ToDefaultLedsColors(standardDeviceInformations.DefaultButtonsColorsString);
                    standardDeviceInformations.FansCount = serial.GetIntCommand("fansc");
                    // Port is set only inside this block, so lower protocol levels leave it null.
                    standardDeviceInformations.Port = port.PortName;
                    // The lock reply is split on commas: a first part other than 0 means
                    // protected, and the last part is the delay. So 1,500 gives true and 500, a
                    // bare 0 gives false and 0, and a delay that is not a number ends the query as
                    // NoResponse.
                    string uploadProtection = serial.GetStringCommand("ulock");
                    standardDeviceInformations.UploadProtection = uploadProtection.Split(',').First() != "0";
                    standardDeviceInformations.UploadProtectionDelay = int.Parse(uploadProtection.Split(',').Last());

                }
                if (standardDeviceInformations.FirmwareVersion.CompareTo("SIMHUB_1.3") >= 0)
                {
                    standardDeviceInformations.ScreenAndLedsHasHub = serial.GetIntCommand("sdete") > 0;
                }

                // The port description and the OK state are set only after every gated query has
                // succeeded.
                standardDeviceInformations.PortDescription = SerialPortDescriptionHelper.GetSerialPort(serial.SerialPort.PortName, false);
                standardDeviceInformations.InformationsState = StandardDeviceInformationsState.OK;
            }
            catch (Exception ex)
            {
                // Any failure throws away the fields already read and returns a new object holding
                // only NoResponse and the message.
                Current.Error(ex.ToString());
                return new StandardDeviceInformations
                {
                    InformationsState = StandardDeviceInformationsState.NoResponse,
                    Error = ex.Message
                };
            }
            return standardDeviceInformations;
        }

        /// <summary>
        /// Parses a comma-separated list of HTML-style colors such as #FF0000 into Color values, in
        /// order. Null or blank input returns null, and one bad entry makes the whole list throw.
        /// </summary>
        public static List<Color> ToDefaultLedsColors(string colors)
        {
            if (!string.IsNullOrWhiteSpace(colors))
            {
                List<Color> ledsLayout = new List<Color>();
                foreach (var i in colors.Trim().Split(','))
                {
                    var p = i.Trim().ToUpper();
                    try
                    {
                        ledsLayout.Add(ColorTranslator.FromHtml(p));
                    }
                    catch (Exception ex)
                    {
                        throw new Exception("Unable to parse device led layout " + ex.Message);
                    }
                }
                return ledsLayout;
            }
            return null;
        }

        /// <summary>
        /// Parses layout tokens made of a role letter and a logical index, keeping them in physical
        /// order. For example, L0,L1,B0 gives LEDs 0 and 1 and button 0. Null or blank input
        /// returns null.
        /// </summary>
        private static List<LedPostion> ToLedLayout(string ledsLayoutString)
        {
            if (!string.IsNullOrWhiteSpace(ledsLayoutString))
            {
                List<LedPostion> ledsLayout = new List<LedPostion>();
                foreach (var i in ledsLayoutString.Trim().Split(','))
                {
                    var p = i.Trim().ToUpper();

                    try
                    {
                        // An empty token, an unknown letter or an index that is not a number all
                        // throw and are wrapped again below, so one bad token fails the whole
                        // layout.
                        switch (p[0])
                        {
                            case 'B':
                                ledsLayout.Add(new LedPostion
                                {
                                    Role = LedPostionRole.Button,
                                    LogicalIndex = Convert.ToInt32(p.Substring(1))
                                });
                                break;
                            case 'L':
                                ledsLayout.Add(new LedPostion
                                {
                                    Role = LedPostionRole.Led,
                                    LogicalIndex = Convert.ToInt32(p.Substring(1))
                                });
                                break;
                            default:
                                throw new Exception("Invalid led layout format");
                        }
                    }
                    catch (Exception ex)
                    {
                        throw new Exception("Unable to parse device led layout " + ex.Message);
                    }

                }
                return ledsLayout;
            }
            return null;
        }

        /// <summary>
        /// JsonProperty lets Json.NET set these non-public setters when deserializing;
        /// PortDescription has no such attribute, so it is not restored that way.
        /// </summary>
        [JsonProperty]
        public string FirmwareVersion { get; internal set; }
        [JsonProperty]
        public int LedCount { get; internal set; }
        [JsonProperty]
        public string SerialNumber { get; internal set; }
        [JsonProperty]
        public string BrandName { get; internal set; }
        [JsonProperty]
        public string DeviceName { get; internal set; }
        [JsonProperty]
        public string PictureURL { get; internal set; }
        [JsonProperty]
        public StandardDiscovery DiscoveryType { get; internal set; }
        [JsonProperty]
        public string LedsLayoutString { get; private set; }

        [JsonProperty]
        public List<LedPostion> LedsLayout { get; private set; }


        [JsonProperty]
        public string DefaultButtonsColorsString { get; private set; }


        [JsonProperty]
        public List<Color> DefaultButtonsColors { get; private set; }

        /// <summary>
        /// With a layout, the count is the highest LED logical index plus one, not the number of
        /// LED entries: L0,L1,L5 gives 6. Without a layout it falls back to LedCount.
        /// </summary>
        public int GetLogicalLedsCount()
        {
            if (LedsLayout != null)
            {
                return LedsLayout.Where(i => i.Role == LedPostionRole.Led).MaxOrDefault(i => i.LogicalIndex + 1, 0);
            }
            else
            {
                return LedCount;
            }
        }
        /// <summary>
        /// Buttons follow the same rule; without a layout the device is taken to have no logical
        /// buttons.
        /// </summary>
        public int GetLogicalButtonsCount()
        {
            if (LedsLayout != null)
            {
                return LedsLayout.Where(i => i.Role == LedPostionRole.Button).MaxOrDefault(i => i.LogicalIndex + 1, 0);
            }
            else
            {
                return 0;
            }
        }

        /// <summary>
        /// Builds one map per layout entry, in layout order. Without a layout it returns null, so
        /// callers then need a mapper of their own.
        /// </summary>
        internal IPhysicalMapper GetMapper()
        {
            if (LedsLayout != null)
            {
                return new PhysicalMapper(LedsLayout.Select(i => i.ToMap()).ToArray());
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// True when two or more layout entries give the same AsString text; false when there is no
        /// layout.
        /// </summary>
        public bool HasLedsGrouping()
        {
            if (LedsLayout != null)
            {
                return LedsLayout.Select(i => i.AsString()).GroupBy(i => i).Any(i => i.Count() > 1);
            }
            return false;
        }

        [JsonProperty]
        public string Port { get; internal set; }
        [JsonProperty]
        public bool UploadProtection { get; internal set; }
        [JsonProperty]
        public int UploadProtectionDelay { get; internal set; }
        [JsonProperty]
        public int MatrixCount { get; internal set; }
        [JsonProperty]
        public bool DiscoveryAllowed { get; internal set; }
        [JsonProperty]
        public int FansCount { get; internal set; }
        [JsonProperty]
        public StandardDeviceInformationsState InformationsState { get; internal set; }
        /// <summary>
        /// Filled from the port name on each successful query.
        /// </summary>
        public SerialPortDescription PortDescription { get; internal set; }
        [JsonProperty]
        public string Error { get; internal set; }

        [JsonProperty]
        public bool ScreenAndLedsHasHub { get; private set; }
    }
}
