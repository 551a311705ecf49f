/*
 * Enumerates present devices through the Windows SetupAPI and turns each one into a
 * DeviceInformation record, parsing VID, PID and revision from its ids and reading a COM port name
 * from its friendly name. In a full, unfiltered pass the records are also linked into a parent and
 * child tree by instance id, typed as hub, controller or device from their service name, and
 * enriched with HID and controller interface paths, bus numbers and USB descriptor data. The
 * public GetDeviceInformation caches the unfiltered result in a static volatile field behind a
 * double-checked lock. The static constructor hooks device-change events that clear that cache, so
 * the next call enumerates again. UsbPath and PortSignature walk Parent links up to a controller
 * to build a dotted port chain.
 */
namespace TaltaZa.DeviceInformations
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using System.Text;
    using System.Text.RegularExpressions;
    using TaltaZa;
    using TaltaZa.Extensions;

    using static TaltaZa.DeviceInformations.SetupDiWrapper;

    /// <summary>
    /// Instances come only from From or from enumeration, because the constructor is private and
    /// every property setter is private except InterfacePaths.
    /// </summary>
    public class DeviceInformation
    {
        #region "Public properties"

        private UsbDeviceType deviceType;
        /// <summary>
        /// Set only by AssignUsbDeviceType, which runs only in an unrestricted pass; records from a
        /// class-name query or From keep the enum's default value.
        /// </summary>
        public UsbDeviceType DeviceType
        {
            get { return deviceType; }
            private set
            {
                deviceType = value;
            }
        }

        private DeviceInformation()
        {
        }

        /// <summary>
        /// Starts with Name, else InstanceId, else "N/A", and appends each optional part only when
        /// present. For example, VID "1A2B" and PID "0C0D" add " VID_1A2B_PID_0C0D". Interface
        /// paths are shortened to their last backslash segment.
        /// </summary>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(Name ?? InstanceId ?? "N/A");
            if (IsUsbController)
            {
                sb.Append(" (controller)");
            }
            if (!string.IsNullOrEmpty(VID) && !string.IsNullOrEmpty(PID))
            {
                sb.Append(" VID_" + VID + "_PID_" + PID);
            }
            if (!string.IsNullOrEmpty(Rev))
            {
                sb.Append(" REV_" + Rev);
            }
            if (!string.IsNullOrEmpty(SerialPortName))
            {
                sb.Append("(" + SerialPortName);
            }
            if (UsbBusNumber != null)
            {
                // D2 pads the bus number, so bus 1 prints as " [Bus 01]".
                sb.Append(string.Format(" [Bus {0:D2}]", UsbBusNumber));
            }
            // HasUsbPort only checks UsbPort >= 0, while UsbPath can still be null; string
            // concatenation then appends just " USB:".
            if (HasUsbPort)
            {
                sb.Append(" USB:" + UsbPath);
            }
            if (InterfacePaths != null && InterfacePaths.Count > 0)
            {
                sb.Append(" If:[" + String.Join(",", InterfacePaths.Select((p) => p.Split('\\').Last())) + "]");
            }
            return sb.ToString();
        }

        /// <summary>
        /// Only the numeric ids are set, so VID and PID strings stay null and ToString omits them;
        /// UsbPort stays -1 and there is no Parent.
        /// </summary>
        public static DeviceInformation From(int iPID, int iVID)
        {
            return new DeviceInformation()
            {
                iPID = iPID,
                iVID = iVID,
                Name = "Virtual device",
                Virtual = true,
            };
        }

        public static DeviceIndex GetDeviceInformation(string className = null, bool forceRefresh = false)
        {
            List<DeviceInformation> result = new List<DeviceInformation>();
            // Only the unfiltered, all-class query is cached; forceRefresh rebuilds it. A
            // class-name query is enumerated fresh on every call and never touches the cache.
            if (className == null)
            {
                // Lock-free fast path: the volatile read returns an existing index without taking
                // the lock.
                var cached = forceRefresh ? null : cachedDeviceIndex;
                if (cached == null)
                {
                    lock (lockobj)
                    {
                        // Re-read under the lock so that a thread which waited while another built
                        // the index reuses it instead of enumerating again.
                        cached = forceRefresh ? null : cachedDeviceIndex;
                        // An empty cached index is treated as missing, so a failed or empty
                        // enumeration is retried on the next call.
                        if (cached == null || cached.Devices.Count == 0)
                        {
                            IntPtr ptrDeviceInfoSet = PInvoke.SetupDiGetClassDevs(IntPtr.Zero, IntPtr.Zero, IntPtr.Zero,
                                                DIGCF.DIGCF_PRESENT | DIGCF.DIGCF_ALLCLASSES);

                            if (ptrDeviceInfoSet != IntPtr.Zero)
                            {
                                GetDeviceInformation(result, ptrDeviceInfoSet, false);
                            }
                            cached = new DeviceIndex(result);
                            cachedDeviceIndex = cached;
                            return cached;
                        }
                        else
                            return cached;
                    }
                }
                else
                    return cached;
            }
            else
            {
                // One class name can map to several class GUIDs; each set is enumerated in
                // restricted mode and appended to the same list, so no tree, type or interface
                // data is filled.
                foreach (Guid guid in PInvoke.SetupDiClassGuidsFromName(className))
                {
                    Guid classGuid = guid;
                    IntPtr ptrDeviceInfoSet = PInvoke.SetupDiGetClassDevs(ref classGuid, IntPtr.Zero, IntPtr.Zero,
                                                        DIGCF.DIGCF_PRESENT);


                    if (ptrDeviceInfoSet != IntPtr.Zero)
                    {
                        GetDeviceInformation(result, ptrDeviceInfoSet, true);
                    }
                }
                return new DeviceIndex(result);
            }
        }

        /// <summary>
        /// Takes ownership of ptrDeviceInfoSet and destroys it before returning, so callers must
        /// not use the handle afterwards. The dictionary indexes records by instance id
        /// case-insensitively for the parent and interface lookups; on duplicate ids the last
        /// record wins there, while result keeps all of them.
        /// </summary>
        private static void GetDeviceInformation(List<DeviceInformation> result, IntPtr ptrDeviceInfoSet, bool restricted)
        {
            Dictionary<string, DeviceInformation> dic = new Dictionary<string, DeviceInformation>(StringComparer.OrdinalIgnoreCase);

            uint iterator = 0;
            try
            {
                // Enumeration goes by index from 0 and stops when the wrapper returns null for the
                // next index.
                SP_DEVINFO_DATA devInfo = PInvoke.SetupDiEnumDeviceInfo(ptrDeviceInfoSet, iterator);
                while (devInfo != null)
                {
                    var current = new DeviceInformation()
                    {
                        InstanceId = PInvoke.SetupDiGetDeviceInstanceId(ptrDeviceInfoSet, devInfo),
                        Name = PInvoke.SetupDiGetDeviceRegistryProperty(ptrDeviceInfoSet, devInfo, SPDRP.SPDRP_FRIENDLYNAME) as string,
                        BusReportedDeviceDesc = PInvoke.SetupDiGetDeviceRegistryProperty(ptrDeviceInfoSet, devInfo, SPDRP.SPDRP_BUSREPORTEDDEVICEDESC) as string,
                        DeviceDriverVersion = PInvoke.SetupDiGetDeviceRegistryProperty(ptrDeviceInfoSet, devInfo, SPDRP.SPDRP_DRIVER_VERSION) as string,
                        DriverInfPath = PInvoke.SetupDiGetDeviceRegistryProperty(ptrDeviceInfoSet, devInfo, SPDRP.SPDRP_INF_PATH) as string,
                        DeviceService = PInvoke.SetupDiGetDeviceRegistryProperty(ptrDeviceInfoSet, devInfo, SPDRP.SPDRP_SERVICE) as string,
                        ClassGuid = devInfo.ClassGuid,
                        UsbPort = PInvoke.RetrieveUsbPort(ptrDeviceInfoSet, devInfo),
                    };
                    try
                    {
                        // Falls back to compatible ids when there are no hardware ids; any failure
                        // leaves an empty array, so the revision lookup can always iterate.
                        string[] hardIds = PInvoke.SetupDiGetDeviceRegistryProperty(ptrDeviceInfoSet, devInfo, SPDRP.SPDRP_HARDWAREID) as string[];
                        if (hardIds == null || hardIds.Length == 0)
                        {
                            hardIds = PInvoke.SetupDiGetDeviceRegistryProperty(ptrDeviceInfoSet, devInfo, SPDRP.SPDRP_COMPATIBLEIDS) as string[];
                        }
                        current.HardwareIds = hardIds ?? new string[0];
                    }
                    catch
                    {
                        current.HardwareIds = new string[0];
                    }

                    // Only the first match counts and it must have exactly four hex digits. For
                    // example, "USB\VID_1A2B&PID_0C0D\..." gives VID "1A2B", iVID 6699, and PID
                    // "0C0D", iPID 3085.
                    Match match1 = Regex.Match(current.InstanceId, "VID_([0-9A-F]{4})", RegexOptions.IgnoreCase);
                    if (match1.Success)
                    {
                        current.VID = match1.Groups[1].Value;
                        current.iVID = int.Parse(current.VID, NumberStyles.HexNumber);
                    }

                    Match match2 = Regex.Match(current.InstanceId, "PID_([0-9A-F]{4})", RegexOptions.IgnoreCase);
                    if (match2.Success)
                    {
                        current.PID = match2.Groups[1].Value;
                        current.iPID = int.Parse(current.PID, NumberStyles.HexNumber);
                    }

                    GetRevFromHardwareId(current);

                    //Serial port detection 
                    var matches = Regex.Matches(current?.Name ?? string.Empty, @"\((COM[0-9]+)\)");
                    if (matches.Count > 0)
                    {
                        // When the name holds several "(COMn)" groups, the last one is used. For
                        // example, "USB Serial Device (COM3)" gives "COM3".
                        current.SerialPortName = matches.Cast<Match>().Last().Groups[1].Value;
                    }

                    // This fallback runs after COM port detection, so a port name is read only
                    // from a real friendly name.
                    if (current.Name == null)
                    {
                        current.Name = current.InstanceId;
                    }
                    if (!restricted)
                    {
                        // The returned string is stored as ParentId and later matched against
                        // instance ids to link the tree.
                        current.ParentId = PInvoke.RetrievePropertyString(devInfo.devInst, 20);
                        current.AssignUsbDeviceType();
                    }

                    result.Add(current);
                    dic[current.InstanceId] = current;

                    iterator++;
                    devInfo = PInvoke.SetupDiEnumDeviceInfo(ptrDeviceInfoSet, iterator);
                }

            }
            finally
            {
                // Runs even when enumeration throws, so the set is released on every path.
                if (ptrDeviceInfoSet != IntPtr.Zero)
                {
                    PInvoke.SetupDiDestroyDeviceInfoList(ptrDeviceInfoSet);
                }
            }
            // The steps below run only after all records exist, because parents, HID interfaces
            // and controllers are found by instance id in the dictionary.
            if (!restricted)
            {
                //Assign Parent according to ParentId
                foreach (DeviceInformation di in result)
                {
                    // Parents that are not in this set leave Parent null, and those devices become
                    // roots.
                    if (di.ParentId != null)
                    {
                        if (dic.TryGetValue(di.ParentId, out var parent))
                        {
                            di.Parent = parent;
                            parent.Children = parent.Children ?? new List<DeviceInformation>();
                            parent.Children.Add(di);
                        }
                    }
                }


                //Assign Interface Path
                //HID
                foreach (var ifGroup in SetupDiEnumerator.FindHIDInterfaces().GroupBy(e => e.InstanceId))
                {
                    // Tries the exact instance id first; failing that, it replaces "&MI_" with
                    // "&Col0" in the key and looks that up.
                    DeviceInformation ifTarget = (dic.GetValueOrDefault(ifGroup.Key) ??
                        dic.GetValueOrDefault(ifGroup.Key.Replace("&MI_", "&Col0")));
                    if (ifTarget != null)
                    {
                        ifTarget.InterfacePaths = ifTarget.InterfacePaths ?? new List<string>();
                        ifTarget.InterfacePaths.AddRange(ifGroup.Select(e => e.DevicePath));
                    }
                }
                // Controller
                List<DeviceInterfaceInfo> controllers = SetupDiEnumerator.FindControllers();
                // Groups are ordered by their first entry's DiscorveryOrder. The counter advances
                // for every group, matched or not, so bus numbers start at 1 and follow position
                // among all controllers. For example, the third group gets bus 3 even if the first
                // had no record.
                int controllerOrder = 0;
                foreach (var ifGroup in controllers.GroupBy(e => e.InstanceId).OrderBy(e => e.First().DiscorveryOrder))
                {
                    controllerOrder++;
                    DeviceInformation ifTarget = dic.GetValueOrDefault(ifGroup.Key);
                    if (ifTarget != null)
                    {
                        ifTarget.InterfacePaths = ifTarget.InterfacePaths ?? new List<string>();
                        ifTarget.InterfacePaths.AddRange(ifGroup.Select(e => e.DevicePath));
                        ifTarget.UsbBusNumber = controllerOrder;
                    }
                }

                //Collect return data
                foreach (var usbd in USBLib.USB.GetConnectedDevices())
                {
                    // Descriptor data replaces the revision parsed from ids. For example,
                    // bcdDevice 0x0110 sets Rev to "B0110"; iRev is updated only when
                    // bNumDescriptors is above zero.
                    var controllerinfo = dic.GetValueOrDefault(usbd.InstanceID);
                    if (controllerinfo != null)
                    {
                        controllerinfo.SerialNumber = usbd.SerialNumber;
                        controllerinfo.UsbDescriptor = usbd.DeviceDescriptor;
                        if (controllerinfo.UsbDescriptor.bNumDescriptors > 0)
                        {
                            controllerinfo.iRev = usbd.DeviceDescriptor.bcdDevice;
                        }
                        controllerinfo.Rev = "B" + usbd.DeviceDescriptor.bcdDevice.ToString("X4").PadLeft(4,'0');
                    }
                }
            }
        }

        /// <summary>
        /// Hardware ids are tried in order and the first parsable REV_ stops the search; the
        /// instance id is tried only when none matched.
        /// </summary>
        private static void GetRevFromHardwareId(DeviceInformation current)
        {
            foreach (string hardwareId in current.HardwareIds)
            {
                if (GetRevFromHardwareId(current, hardwareId))
                {
                    return;
                }
            }
            GetRevFromHardwareId(current, current.InstanceId);
            return;
        }

        /// <summary>
        /// Climbs Parent links from this record and prepends each UsbPort above 0, so the chain
        /// reads from the root down. It stops at a controller, after 32 steps, or at the first
        /// portless ancestor once ports have been collected. The path is returned only when the
        /// walk ends on a controller. For example, port 2 under a hub on port 4 under a controller
        /// gives "4.2". A port of 0 counts as no port here, although HasUsbPort treats 0 as
        /// present.
        /// </summary>
        public string UsbPath
        {
            get
            {
                List<int> ports = new List<int>();
                var current = this;
                int maxLoop = 32;
                bool pathStart = false;
                while (current != null && maxLoop-- > 0 && !current.IsUsbController)
                {
                    if (current.UsbPort > 0)
                    {
                        ports.Insert(0, current.UsbPort);
                        pathStart = true;
                    }
                    else
                    {
                        // A portless ancestor is never a controller here, since the loop stops at
                        // controllers, so breaking leaves current on it and the getter returns
                        // null.
                        if (pathStart)
                        {
                            break;
                        }
                    }
                    current = current.Parent;
                }
                if (current != null && current.IsUsbController && ports.Count > 0)
                {
                    return string.Join(".", ports);
                }
                return null;
            }
        }

        /// <summary>
        /// Walks the tree like UsbPath but prefixes the bus number, so bus 2 with ports 4 and 2
        /// gives "2_4.2", and "N/A_4.2" when no bus number is set.
        /// </summary>
        public string PortSignature
        {
            get
            {
                List<int> ports = new List<int>();
                var current = this;
                int maxLoop = 32;
                bool pathStart = false;
                while (current != null && maxLoop-- > 0 && !current.IsUsbController)
                {
                    if (current.UsbPort > 0)
                    {
                        ports.Insert(0, current.UsbPort);
                        pathStart = true;
                    }
                    else
                    {
                        if (pathStart)
                        {

                            // Unlike UsbPath, a portless record whose parent is a controller is
                            // stepped over, so the walk ends on that controller and still yields a
                            // signature.
                            if (current.Parent?.DeviceType != UsbDeviceType.Controller)
                            {
                                break;
                            }
                            else
                            {
                                current = current.Parent;
                            }
                            break;
                        }
                    }
                    current = current.Parent;
                }
                if (current != null && current.IsUsbController && ports.Count > 0)
                {
                    return (current.UsbBusNumber?.ToString() ?? "N/A") + "_" + string.Join(".", ports);
                }
                return null;
            }
        }

        /// <summary>
        /// Accepts one to four hex digits after REV_. For example, "...&amp;REV_0100" sets Rev
        /// "0100" and iRev 256. It returns true only when the digits parse, which tells the caller
        /// to stop searching.
        /// </summary>
        private static bool GetRevFromHardwareId(DeviceInformation current, string hardwareId)
        {
            bool retval = false;
            Match match1 = Regex.Match(hardwareId, "REV_([0-9A-Fa-f]{1,4})", RegexOptions.IgnoreCase);
            if (match1.Success)
            {
                current.Rev = match1.Groups[1].Value;
                if (int.TryParse(current.Rev, System.Globalization.NumberStyles.HexNumber, System.Globalization.CultureInfo.InvariantCulture, out int rev))
                {
                    current.iRev = rev;
                    retval = true;
                }
            }
            return retval;
        }

        /// <summary>
        /// Compares the lower-cased service name. An empty name gives Unknown, the two hub services
        /// give Hub and the listed host-controller services give Controller. Every other service
        /// gives Device, including non-USB devices, since the unrestricted pass covers all classes.
        /// </summary>
        private void AssignUsbDeviceType()
        {
            if (string.IsNullOrEmpty(DeviceService))
            {
                DeviceType = UsbDeviceType.Unknown;
                return;
            }
            switch (DeviceService.ToLowerInvariant())
            {
                case "usbhub":
                case "usbhub3":
                    DeviceType = UsbDeviceType.Hub;
                    break;
                case "usbxhci":
                case "usbuhci":
                case "usbohci":
                case "usbehci":
                case "nusb3xhc":
                    DeviceType = UsbDeviceType.Controller;
                    break;
                default:
                    DeviceType = UsbDeviceType.Device;
                    break;
            }
        }

        public string Name { get; private set; }
        public string BusReportedDeviceDesc { get; private set; }
        public string DeviceDriverVersion { get; private set; }
        public string InstanceId { get; private set; }
        public string DriverInfPath { get; private set; }
        public string DeviceService { get; private set; }

        public Guid ClassGuid { get; private set; }

        public string VID { get; private set; }
        public int iVID { get; private set; }
        public string PID { get; private set; }
        public int iPID { get; private set; }

        public string SerialPortName { get; private set; }

        public string Rev { get; private set; }
        public int iRev { get; private set; }

        public DeviceInformation Parent { get; private set; }

        public List<DeviceInformation> Children { get; private set; }

        /// <summary>
        /// -1 means no port. Enumeration overwrites it with the value from RetrieveUsbPort.
        /// </summary>
        public int UsbPort { get; private set; } = -1;
        /// <summary>
        /// Starts as an empty list; it has a public setter, so the enrichment code still guards
        /// against null.
        /// </summary>
        public List<string> InterfacePaths { get; set; } = new List<string>();
        public bool HasUsbPort { get { return UsbPort >= 0; } }
        public bool IsUsbController { get { return DeviceType == UsbDeviceType.Controller; } }
        public bool IsUsbHub { get { return DeviceType == UsbDeviceType.Hub; } }

        /// <summary>
        /// Set only on controller records matched during enumeration, counting from 1.
        /// </summary>
        public int? UsbBusNumber { get; private set; } = null;

        public string ParentId { get; private set; }
        public string SerialNumber { get; private set; }
        internal USBLib.USB.USBDescriptor UsbDescriptor { get; private set; }
        public string[] HardwareIds { get; private set; }
        public bool Virtual { get; private set; }
        public static readonly string SerialPort = "Serial port";

        public static readonly string Usb = "USB";

        /// <summary>
        /// The same friendly-name registry key that enumeration uses to fill Name.
        /// </summary>
        public static readonly object DisplayNameProperty = SetupDiWrapper.SPDRP.SPDRP_FRIENDLYNAME;

        /// <summary>
        /// Volatile so that the lock-free read in GetDeviceInformation sees an index published by
        /// another thread, or its clearing by OnDevicesChanged.
        /// </summary>
        private static volatile DeviceIndex cachedDeviceIndex = null;
        private static object lockobj = new object();
        /// <summary>
        /// Runs once, before the class is first used, so the cache is invalidated from the very
        /// first enumeration on.
        /// </summary>
        static DeviceInformation()
        {
            USBChangeDetectorService.DevicesRealTimeChanged += OnDevicesChanged;
            USBChangeDetectorService.DevicesChanged += OnDevicesChanged;
        }

        /// <summary>
        /// Clearing the field makes the next unfiltered call rebuild the index; records already
        /// handed out are not changed.
        /// </summary>
        private static void OnDevicesChanged(object sender, EventArgs e)
        {
            cachedDeviceIndex = null;
        }
        #endregion
    }
}
