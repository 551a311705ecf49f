/*
 * Builds and caches the list of serial ports with their USB identity, description and driver
 * details. GetSerialPorts keys its cached list on the sorted port names joined with colons. When
 * that key changes it rebuilds the list synchronously through _GetSerialPorts, which merges
 * device-information entries with bare entries for names that have none. Once more than three
 * seconds pass after such a rebuild, it schedules one background refresh. Device-change events and
 * a callback registered with ModesHelper reset the cached names so the next call reads them again,
 * and every described port is also kept in cachePorts by lowercase name for later fallback
 * lookups.
 */
using Microsoft.Win32;
using CylarixLanguage;
using TaltaZa;
using TaltaZa.DeviceInformations;
using TaltaZa.Extensions;
using System.Linq;
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO.Ports;
using System.Security.Cryptography;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace TaltaZa.Serial
{
    public class SerialPortDescriptionHelper
    {
        /// <summary>
        /// Port names from the last system query; null means the next GetPortNames call queries the
        /// system again.
        /// </summary>
        private static string[] _lastPorts = null;
        /// <summary>
        /// Key of the list held in LastPortsList: the sorted port names joined with ":", e.g. COM3
        /// and COM1 give "COM1:COM3". Null forces a rebuild.
        /// </summary>
        private static string LastJoinString = null;
        /// <summary>
        /// Time of the last synchronous rebuild. It is set to null once a background refresh is
        /// scheduled, so only one refresh runs per rebuild.
        /// </summary>
        private static DateTime? LastCheck = null;
        private static List<SerialPortDescription> LastPortsList = null;
        private const int CH340_VID = 0x1A86;
        private const int CH340_PID = 0x7523;

        /// <summary>
        /// Guards LastJoinString, LastPortsList and LastCheck whenever they are rebuilt or
        /// replaced.
        /// </summary>
        private static object _lock = new object();

        public static string[] GetPortNames()
        {
            try
            {
                // The system is queried only while the cache is empty, so the result stays the
                // same until an invalidation below sets _lastPorts to null.
                var lp = _lastPorts ?? SerialPort.GetPortNames();
                _lastPorts = lp;
                // Returns a copy, so a caller that edits the array cannot change the cached one.
                // Any exception from the query gives an empty array instead.
                return lp.ToArray();
            }
            catch
            {
                return new string[] { };
            }
        }
        static SerialPortDescriptionHelper()
        {
            // Both handlers clear the same two fields, so after a device change the next
            // GetSerialPorts call sees a fresh name list and a null key, and it rebuilds.
            USBChangeDetectorService.DevicesChanged += ModeService_DevicesChanged;
            ModesHelper.SetPortInternalCreator((sender, e) =>
            {
                _lastPorts = null;
                LastJoinString = null;
            });
        }

        private static void ModeService_DevicesChanged(object sender, EventArgs e)
        {
            _lastPorts = null;
            LastJoinString = null;
        }
        /// <summary>
        /// Descriptions keyed by lowercase port name. In the code shown, entries are only added or
        /// overwritten, so a port keeps its last description after it disappears.
        /// </summary>
        static ConcurrentDictionary<string, SerialPortDescription> cachePorts = new ConcurrentDictionary<string, SerialPortDescription>();

        /// <summary>
        /// Reserved reasons keyed either by a VID string alone or by VID, separator and PID.
        /// Lookups ignore case; the VID alone is tried first in _GetSerialPortsFromWMI.
        /// </summary>
        static Dictionary<string, string> defaultFormats = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            { Lang.ReservedDevice01, Lang.lgReservedReason01 },
            { Lang.ReservedDevice02, Lang.lgReservedReason02 },
            { Lang.ReservedDevice03, Lang.lgReservedReason02 },
            { Lang.ReservedDevice04, Lang.lgReservedReason02 },
            { Lang.ReservedDevice05, Lang.lgReservedReason02 },
            { Lang.ReservedDevice06, Lang.lgReservedReason02 },
            { Lang.ReservedDevice07, Lang.lgReservedReason02 },
            { Lang.ReservedDevice08, Lang.lgReservedReason02 },
            { Lang.ReservedDevice09, Lang.lgReservedReason03 },
            { Lang.ReservedDevice10, Lang.lgReservedReason03 },
            { Lang.ReservedDevice11, Lang.lgReservedReason04 },
            { Lang.ReservedDevice12, Lang.lgReservedReason05 },
            { Lang.ReservedDevice13, Lang.lgReservedReason06 },
            { Lang.ReservedDevice14, Lang.lgReservedReason07 },
            { Lang.ReservedDevice15, Lang.lgReservedReason08 },
            { Lang.ReservedDevice16, Lang.lgReservedReason09 },
            { Lang.ReservedDevice17, Lang.lgReservedReason10 },
            { Lang.ReservedDevice18, Lang.lgReservedReason10 },
            { Lang.ReservedDevice19, Lang.lgReservedReason11 },
            { Lang.ReservedDevice20, Lang.lgReservedReason12 },
            { Lang.ReservedDevice21, Lang.lgReservedReason13 },
            { Lang.ReservedDevice22, Lang.lgReservedReason14 },
            { Lang.ReservedDevice23, Lang.lgReservedReason15 },
            { Lang.ReservedDevice24, Lang.lgReservedReason16 },
            { Lang.ReservedDevice25, Lang.lgReservedReason17 },
            { Lang.ReservedDevice26, Lang.lgReservedReason18 },
            { Lang.ReservedDevice27, Lang.lgReservedReason19 },
            { Lang.ReservedDevice28, Lang.lgReservedReason20 },
            { Lang.IBloodyPortDriver, Lang.lgV3ReportMeLG },
            { Lang.ReservedDevice30, Lang.lgReservedReason21 },
            { Lang.ReservedDevice31, Lang.lgReservedReason22 },
            { Lang.ReservedDevice32, Lang.lgReservedReason23 },
            { Lang.ReservedDevice33, Lang.lgReservedReason24 },
        };

        public static List<SerialPortDescription> GetSerialPorts()
        {
            var orderedPorts = GetPortNames().OrderBy(d => d).ToArray();
            var nextJoinString = string.Join(":", orderedPorts);
            // Double-checked: the cheap comparison outside the lock skips locking when nothing
            // changed, and the repeat inside the lock stops two threads from both rebuilding.
            if (LastJoinString != nextJoinString)
            {
                lock (_lock)
                {
                    if (LastJoinString != nextJoinString)
                    {
                        var nextPorts = GetPortNames();
                        var nextOrder = string.Join(":", nextPorts.OrderBy(d => d));
                        // On the first call LastJoinString is null, so the first operand is true
                        // and LastPortsList.Count is never read while the list is still null.
                        if (LastJoinString != nextOrder || orderedPorts.Length != LastPortsList.Count)
                        {
                            LastPortsList = _GetSerialPorts(nextPorts);
                            LastJoinString = nextOrder;
                            LastCheck = DateTime.UtcNow;
                        }
                    }

                }
            }
            if (LastCheck != null && LastCheck != default(DateTime?))
            {
                // A refresh is started only after more than three seconds since the last
                // synchronous rebuild, and only while LastCheck is non-null.
                if ((DateTime.UtcNow - LastCheck.Value).TotalSeconds > 3)
                {
                    lock (_lock)
                    {

                        if (LastCheck != null && LastCheck != default(DateTime?))
                        {
                            // Queries the system directly rather than through GetPortNames, so
                            // this refresh does not depend on the _lastPorts cache.
                            var testingports = SerialPort.GetPortNames();
                            nextJoinString = string.Join(":", testingports.OrderBy(d => d));
                            LastCheck = null;
                            // The background task builds the list outside the lock and stores
                            // LastPortsList and LastJoinString together under it, so a concurrent
                            // synchronous rebuild may finish either before or after it.
                            Task.Run(() =>
                            {
                                var builtList = _GetSerialPorts(testingports);
                                lock (_lock)
                                {
                                    LastPortsList = builtList;
                                    LastJoinString = nextJoinString;
                                }
                            });
                        }

                    }
                }
            }
            // Returns a copy so callers can filter or change it without touching the shared cached
            // list.
            return LastPortsList.ToList();
        }
        private static List<SerialPortDescription> _GetSerialPorts(string[] ttys)
        {
            // Sorting makes the later lookups and the fallback independent of the order the system
            // reports names in.
            var tty = ttys.OrderBy(d => d).ToArray();
            var result = new List<SerialPortDescription>();
            try
            {

                result = null;
                try
                {
                    // If device information cannot be read, the error is logged and building
                    // continues with an empty list, so every port becomes a bare entry below.
                    result = _GetSerialPortsFromWMI(tty);
                }
                catch (Exception e)
                {
                    WLogger.Logger().Error(e);
                    result = new List<SerialPortDescription>();
                }
                // Iterates a copy, because entries for ports that are no longer present are
                // removed from result inside the loop.
                foreach (var p in result.ToList())
                {
                    CheckPath(p);
                    if (!tty.Any(d => d.Equals(p.PortName, StringComparison.InvariantCultureIgnoreCase)))
                    {
                        WLogger.Logger().Debug(Lang.lgPort + p.PortName + Lang.lgPortIsGone);
                        result.Remove(p);
                    }
                }
                foreach (var p in tty)
                {
                    // This match is case-sensitive, unlike the removal check above, so a name
                    // differing only in case would be added again as a bare entry.
                    if (!result.Any(d => d.PortName == p))
                    {
                        if (p != Lang.PluginNotLoaded)
                        {
                            WLogger.Logger().Debug(Lang.lgPortDetected + p);
                        }
                        // Bare entries carry empty VID/PID strings and zero numeric ids, so the
                        // vid/pid lookups in this class never match them.
                        var bareDescription = new SerialPortDescription() { PortName = p, VID = "", PID = "", iPID = 0, iVID = 0 };
                        result.Add(bareDescription);
                        CheckPath(bareDescription);
                    }
                }
            }
            catch (Exception e)
            {
                WLogger.Logger().Error(Lang.lgPortsSearchError + e.ToString());
                // Fallback for any other failure: each current port gets its cached description
                // when there is one, otherwise an entry whose description is just its name. These
                // entries are appended to whatever result already holds.
                foreach (var item in SerialPort.GetPortNames())
                {

                    var cachedDescription = cachePorts.GetValueOrDefault(item.ToLower(), null);
                    if (cachedDescription != default(SerialPortDescription))
                    {
                        WLogger.Logger().Warn(item + Lang.lgUsedFallback);
                        result.Add(cachedDescription);
                    }
                    else
                    {
                        WLogger.Logger().Error(item + Lang.lgUsedFallbackUnknown);
                        result.Add(new SerialPortDescription()
                        {
                            Description = item,
                            PortName = item
                        });
                    }
                }
            }
            // Both the normal path and the fallback end in the same numeric sort.
            result = SortPorts(result);
            return result;
        }

        private static List<SerialPortDescription> _GetSerialPortsFromWMI(string[] ttys)
        {
            var result = new List<SerialPortDescription>();
            try {
                var response = DeviceInformation.GetDeviceInformation(Lang.IPortTTL);

                foreach (var device in response.Devices)
                {
                    try {
                        var item = new SerialPortDescription();
                        // Devices with no port name are skipped, and so are names absent from
                        // ttys. Neither is stored in cachePorts.
                        if (string.IsNullOrEmpty(device.SerialPortName))
                        {
                            continue;
                        }

                        item.PortName = device.SerialPortName;

                        item.Description = Regex.Replace(device.Name ?? Lang.lgEmpty,Lang.PortCutRegex,Lang.lgEmpty).Trim();
                        item.HardwareId = new List<string> {device.InstanceId}.AsReadOnly();
                        if (!ttys.Any(d => d.Equals(item.PortName, StringComparison.OrdinalIgnoreCase)))
                        {
                            WLogger.Logger().Debug(item.PortName + Lang.lgIsNotTheListWithPortName);
                            continue;
                        }
                        item.iVID = device.iVID;
                        item.iPID = device.iPID;
                        item.VID = device.VID ?? Lang.lgEmpty;
                        item.PID = device.PID ?? Lang.lgEmpty;
                        
                        var vidpid = item.VID + Lang.IVidPidSeparator +item.PID;
                        // A match on the VID alone takes precedence; the combined
                        // VID-separator-PID key is consulted only when the VID has no entry.
                        item.ReservedReason = defaultFormats.GetValueOrDefault(item.VID ?? Lang.lgEmpty, null) ?? defaultFormats.GetValueOrDefault(vidpid, null);
                        item.DriverInfName = device.DriverInfPath;

                        if (vidpid==Lang.IBloodyPortDriver){
                            item.Description = Lang.lgV3ReportMeLG;
                        }
                        else if (item.DriverInfName == Lang.ak64Driver)
                        {
                            item.USBDeviceName = device.BusReportedDeviceDesc;
                            item.Description = item.USBDeviceName + Lang.lgwithDriver + item.Description + ")";
                        }

                        
                        // Driver version and compatibility are filled in only for the
                        // CH340_VID/CH340_PID pair. IsLesserVersionOf throws on a non-numeric
                        // version part, and the catch below then drops this device.
                        if (item.Matches(CH340_VID, CH340_PID))
                        {
                            item.IsCH340 = true;
                            item.IsFakeCH340 = IsFakeCH340(device.BusReportedDeviceDesc);
                            item.DriverVersion = device.DeviceDriverVersion;
                            item.KnownDriverIncompatibility = IsLesserVersionOf(item.DriverVersion, Lang.CH340DriverLowerVersionKudos);
                        }

                        if (item.IsFakeCH340)
                        {
                            item.Description += Lang.lgFake340;
                        }
                        // A bus-reported name that starts with Lang.PhysicalUsb overrides any
                        // reserved reason found above and marks the port as a standard device.
                        if (item.USBDeviceName?.StartsWith(Lang.PhysicalUsb) ?? false)
                        {
                            item.ReservedReason = Lang.lgNoDriver;
                            item.IsStandardDevice = true;
                        }
                        else if (vidpid == Lang.IBloodyVidPid)
                        {
                            item.Description = item.Description + Lang.lgKudoAndBlood;
                        }
                        // Each device that passes the checks is cached, which feeds GetSerialPort
                        // with allowCacheForDisconnected and the fallback in _GetSerialPorts.
                        cachePorts[item.PortName.ToLower()]= item;
                        result.Add(item);

                    }
                    catch (Exception e)
                    {
                        WLogger.Logger().Error(Lang.lgParseListPortCOM + e.ToString());
                    }
                }

                return result;
            }
            catch (Exception)
            {
                // Rethrows unchanged, so _GetSerialPorts logs the error and continues with an
                // empty list.
                throw;
            }
        }

        /// <summary>
        /// Sets DevicePath to the name of the registry value whose data equals the port name,
        /// ignoring case. Any exception, including a missing key, leaves DevicePath as it was.
        /// </summary>
        private static void CheckPath(SerialPortDescription item)
        {
            try
            {
                using (RegistryKey reg = Registry.LocalMachine.OpenSubKey(Lang.rkUsbSerPath, false))
                {
                    foreach (var val in reg.GetValueNames())
                    {
                        var vcom = (string)reg.GetValue(val);
                        if (item.PortName.Equals(vcom, StringComparison.InvariantCultureIgnoreCase))
                        {
                            item.DevicePath = val;
                            break;
                        }
                    }
                }
            }
            catch
            {
            }
        }

        public static List<SerialPortDescription> SortPorts(List<SerialPortDescription> res)
        {
            // OrderBy is stable, so ports with equal parsed numbers keep their incoming order.
            return res.OrderBy(d => ParsePortName(d)).ToList();
        }

        private static int ParsePortName(SerialPortDescription d)
        {
            var res = 999;
            // Removes Lang.ComPortPrefix after uppercasing, so a remainder of "12" sorts as 12. If
            // the remainder does not parse, TryParse writes 0 over the 999, and the port sorts
            // before every numbered one.
            int.TryParse((d.PortName ?? Lang.lgEmpty).ToUpper().Replace(Lang.ComPortPrefix, Lang.lgEmpty), out res);
            return res;
        }

        private static bool IsLesserVersionOf(string IWantToCheck, string OldestAccepted)
        {

            // Returns true when both versions have the same number of parts and the checked one is
            // equal or higher. With a minimum of 3.8.0, the version 3.9.1 returns true at the
            // second part, and 3.7.9 returns false there.
            var minimalArray = OldestAccepted.Split('.').Select(int.Parse).ToList();
            var actualArray = IWantToCheck.Split('.').Select(int.Parse).ToList();

            if (minimalArray.Count == actualArray.Count)
            {
                for (int i = 0; i < actualArray.Count; i++)
                {
                    if (actualArray[i] > minimalArray[i])
                    {
                        return true;
                    }

                    if (actualArray[i] < minimalArray[i])
                    {
                        return false;
                    }
                }
                // Equal versions reach this point and count as true. Versions with a different
                // number of parts always return false.
                return true;
            }
            else
            {
                return false;
            }
        }
        private static bool IsFakeCH340(string busReportedDeviceDesc)
        {
            // A description equal to neither Lang.ACM nor Lang.v340 counts as fake, and so does a
            // null one.
            return busReportedDeviceDesc != Lang.ACM && busReportedDeviceDesc != Lang.v340;
        }

        public static SerialPortDescription GetSerialPort(int vid, int pid)
        {
            // Returns the first port in sorted order that matches both ids, or null.
            return GetSerialPorts().FirstOrDefault(d => d.iPID == pid && d.iVID == vid);
        }

        public static SerialPortDescription GetSerialPortFromPid(int pid)
        {
            // Matches on the PID only, so with two devices sharing a PID the lower-sorted port
            // wins.
            return GetSerialPorts().FirstOrDefault(d => d.iPID == pid);
        }

        public static IEnumerable<SerialPortDescription> GetSerialPorts(params SerialPortRequest[] ports)
        {
            // Returns every port matching any request, in port order.
            return GetSerialPorts().Where(d => ports.Any(p => d.iPID == p.iPID && d.iVID == p.iVID));
        }

        public static SerialPortDescription GetSerialPort(params SerialPortRequest[] ports)
        {
            var list = GetSerialPorts();
            // Request order decides priority: the first request that matches any port wins, even
            // if a later request matches a lower-numbered port.
            foreach (var item in ports)
            {
                var pt = list.FirstOrDefault(d => d.iPID == item.iPID && d.iVID == item.iVID);
                if (pt != default(SerialPortDescription))
                {
                    return pt;
                }
            }
            return null;
        }

        /// <summary>
        /// With allowCacheForDisconnected, a port absent now can still return its last seen
        /// description. Without allowNoDescriptionPorts, a port that has no description gives null.
        /// </summary>
        public static SerialPortDescription GetSerialPort(string serialPort, bool allowCacheForDisconnected = false, bool allowNoDescriptionPorts = true)
        {
            // Name comparison ignores case and tolerates null entries or names. The cache fallback
            // below looks up the lowercase name, as cachePorts stores it.
            var pd = GetSerialPorts().FirstOrDefault(d => d?.PortName?.Equals(serialPort, StringComparison.InvariantCultureIgnoreCase) ?? false);
            if (allowCacheForDisconnected)
            {
                if (pd == default(SerialPortDescription))
                {
                    cachePorts.TryGetValue(serialPort.ToLower(), out pd);
                }
            }

            // A null result also has an empty description here, so it still comes back as null.
            if (!allowNoDescriptionPorts && string.IsNullOrEmpty(pd?.Description))
                return null;
            return pd;
        }

        public static void ClearCache()
        {
            // Only the key and list are reset, so the next GetSerialPorts rebuilds synchronously.
            // _lastPorts and cachePorts keep their contents.
            lock (_lock)
            {
                LastJoinString = null;
                LastPortsList = null;
            }
        }
    }

    /// <summary>
    /// Reports the fixed name "None" through CompleteName in place of the base class's value.
    /// </summary>
    public class NoneSerialPortDescription : SerialPortDescription
    {
        public override string CompleteName { get { return "None"; } }
    }
}
