/*
 * Finds the attached displays through Win32 display-device and monitor enumeration. It adds serial
 * numbers and model names parsed from EDID data in the registry and turns each display into a
 * Monitor. One shared instance caches the list, filled on first read. Display, preference, session
 * and power notifications feed a 250 ms debouncer, whose callback enumerates again, swaps the
 * cache and compares old with new to raise Disconnected, Connected, Changed and then
 * LayoutChanged. Static helpers map a window or point to a cached Monitor and decide when two
 * snapshots are the same display.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows;
using System.Windows.Interop;
using Microsoft.Win32;
using log4net;
using static TaltaZa.MonitorExtendedInfos.Native.NativeMethods;
using Monitor = TaltaZa.MonitorExtendedInfos.Monitor;
using NativeMethods = TaltaZa.MonitorExtendedInfos.Native.NativeMethods;

namespace TaltaZa.MonitorExtendedInfos
{
    // https://stackoverflow.com/questions/7967699/get-monitor-serial-number-in-c-sharp
    // https://stackoverflow.com/questions/16245024/retrieving-serial-number-of-plugged-in-monitors
    // https://learn.microsoft.com/en-us/windows/win32/api/winuser/nf-winuser-enumdisplaymonitors

    public class MonitorHelper
    {
        /// <summary>
        /// Per-adapter data from device enumeration. Id is the adapter DeviceID with the registry
        /// prefix removed. The lists hold the DeviceID and DeviceString of each desktop-attached
        /// monitor on that adapter, in enumeration order.
        /// </summary>
        private class MonitorInfo
        {
            public MonitorInfo(string id)
            {
                this.Id = id;
                this.FriendlyNames = new List<string>();
                this.DeviceIDs = new List<string>();
            }

            public string Id { get; }
            public IList<string> FriendlyNames { get; }
            public IList<string> DeviceIDs { get; }
        }

        /// <summary>
        /// EDID result for one registry monitor entry. Either field may be null when the EDID was
        /// absent, short or failed to parse.
        /// </summary>
        private class EdidInfos
        {
            public string SerialNumber;
            public Edid Edid;
        }

        /// <summary>
        /// Creating this instance subscribes to the system events, so change tracking begins when
        /// Instance is first created. Every static member that reads AttachedMonitors goes through
        /// it.
        /// </summary>
        public static readonly MonitorHelper Instance = new MonitorHelper();

        /// <summary>
        /// Holds the last enumeration. It is null until first read, and CheckChanges replaces it as
        /// a whole rather than editing it.
        /// </summary>
        private IList<Monitor> attachedMonitors;
        private DebounceDispatcher Debouncer;

        /// <summary>
        /// All four notifications only restart the debounce timer, so a burst of them within 250 ms
        /// leads to one CheckChanges run, 250 ms after the last event. The static SystemEvents
        /// handlers keep this instance referenced.
        /// </summary>
        private MonitorHelper()
        {
#pragma warning disable S2696 // Instance members should not write to "static" fields
            SystemEvents.UserPreferenceChanged +=
                (s, e) =>
                {
                    this.CheckForChanges();
                };
            SystemEvents.DisplaySettingsChanged +=
                (s, e) =>
                {
                    this.CheckForChanges();
                };
            SystemEvents.SessionSwitch +=
                (s, e) =>
                {
                    this.CheckForChanges();
                };
            SystemEvents.PowerModeChanged +=
                (s, e) =>
                {
                    this.CheckForChanges();
                };

            // The callback runs on the timer's thread-pool thread, not on the thread that raised
            // the system event.
            Debouncer = new DebounceDispatcher(250, () =>
            {
                CheckChanges();
            });
#pragma warning restore S2696 // Instance members should not write to "static" fields
        }

        /// <summary>
        /// These are raised from the timer thread while CheckChanges holds its lock. LayoutChanged
        /// follows the per-monitor events only when at least one of them fired.
        /// </summary>
        public event EventHandler<EventArgs> LayoutChanged;
        public event EventHandler<MonitorChangedEventArgs> Connected;
        public event EventHandler<MonitorChangedEventArgs> Disconnected;
        public event EventHandler<MonitorChangedEventArgs> Changed;

        private void CheckForChanges()
        {
            Debouncer.Trigger();
        }

        /// <summary>
        /// Strict identity: DeviceName, serial and location must all be equal, and null equals only
        /// null. Bounds, DPI and the primary flag are ignored, so CheckChanges sees a moved or
        /// rescaled display as changed rather than as a disconnect plus a connect.
        /// </summary>
        public static bool IsSameMonitor(Monitor m2, Monitor m)
        {
            return string.Equals(m2.DeviceName, m.DeviceName)
                   && string.Equals(m2.SerialNumber, m.SerialNumber)
                   && string.Equals(m2.LocationIdentifier, m.LocationIdentifier);
        }

        /// <summary>
        /// Approximation as <see cref="Monitor.EdidFriendlyName"/> is not always available
        /// </summary>
        public static bool IsSameMonitorApproximate(Monitor m2, Monitor m)
        {
            // Both serial numbers available
            if (!string.IsNullOrEmpty(m2.SerialNumber) && !string.IsNullOrEmpty(m.SerialNumber))
            {
                // When both serials are set, they alone decide. For example, "A1" and "A1" match
                // whatever else differs.
                return string.Equals(m2.SerialNumber, m.SerialNumber);
            }

            // Serial different, different monitor
            if (string.IsNullOrEmpty(m2.SerialNumber) && !string.IsNullOrEmpty(m.SerialNumber))
            {
                return false;
            }
            // Serial different, different monitor
            if (!string.IsNullOrEmpty(m2.SerialNumber) && string.IsNullOrEmpty(m.SerialNumber))
            {
                return false;
            }

            // Edid friendly Names differ, different monitor
            if( !string.IsNullOrEmpty(m2.EdidFriendlyName) || !string.IsNullOrEmpty(m.EdidFriendlyName))
            {
                // This is reached only when both serials are empty. If either side has an EDID
                // name, the names must be identical, so a named monitor never matches an unnamed
                // one.
                if (m2.EdidFriendlyName != m.EdidFriendlyName) 
                    return false;
            }

            // Same LocationIdentifier same screen
            if (!string.IsNullOrEmpty(m2.LocationIdentifier) && !string.IsNullOrEmpty(m.LocationIdentifier))
            {
                // Two serial-less monitors with the same EDID name still differ when both have
                // location IDs and those IDs differ.
                return string.Equals(m2.LocationIdentifier, m.LocationIdentifier);
            }

            // This is the last resort when a location ID is missing on either side: the screen
            // rectangles must be equal.
            return m2.Bounds.Equals(m.Bounds);
        }

        /// <summary>
        /// Returns the shared instance's cached list itself, enumerating once on first access. The
        /// same object is returned until CheckChanges replaces the cache.
        /// </summary>
        public static ICollection<Monitor> AttachedMonitors => Instance.AttachedMonitorsInternal;

        internal ICollection<Monitor> AttachedMonitorsInternal
        {
            get
            {
                if (attachedMonitors == null)
                {
                    attachedMonitors = GetMonitors();
                }

                return attachedMonitors;
            }
        }

        /// <summary>
        /// Get attached monitors
        /// </summary>
        private static IList<Monitor> GetMonitors()
        {
            // Three passes run in a fixed order. Device enumeration builds infoMap, keyed by
            // adapter DeviceName. The registry scan builds the EDID map. Monitor enumeration then
            // joins both for each HMONITOR, so the first two passes must finish before it starts.
            var monitors = new List<Monitor>();

            DISPLAY_DEVICE displayDevice = default;

            // cb must hold the struct size before any native call. The same struct is refilled on
            // every call after that.
            displayDevice.cb = Marshal.SizeOf(displayDevice);

            var infoMap = new Dictionary<string, MonitorInfo>();

            uint iDevNum = 0;

            // The helper advances iDevNum on every path, so this loop stops at the first index for
            // which the native call returns false.
            while (NativeMethods.EnumDisplayDevices(null, iDevNum, ref displayDevice, 0))
            {
                EnumDisplayDevices(ref displayDevice, infoMap, ref iDevNum);
            }

            var serialNumbers = GetSerialNumbers();

            // The lambda returns the helper's result, and false stops the native enumeration
            // early, keeping only the monitors added so far.
            NativeMethods.EnumDisplayMonitors(IntPtr.Zero, IntPtr.Zero, (nint hMonitor, nint hdcMonitor, ref RECT lprcMonitor, nint dwData) => EnumDisplayMonitors(hMonitor, monitors, infoMap, serialNumbers), IntPtr.Zero);

            return monitors;
        }

        private static void EnumDisplayDevices(ref DISPLAY_DEVICE displayDevice, Dictionary<string, MonitorInfo> infoMap, ref uint iDevNum)
        {
            // An adapter not attached to the desktop adds no entry, so monitors later reported
            // under its name find nothing in infoMap.
            if (!displayDevice.StateFlags.HasFlag(DD.DD_ATTACHED_TO_DESKTOP))
            {
                iDevNum++;
                return;
            }

            var id = displayDevice.DeviceName;

            // Id, which later becomes Monitor.LocationIdentifier, is the adapter DeviceID with the
            // fixed registry prefix removed. It is null when DeviceID is null.
            var info = new MonitorInfo(displayDevice.DeviceID?.Replace("\\Registry\\Machine\\System\\CurrentControlSet\\Control\\Video", string.Empty));

            // The key is the adapter DeviceName, which the monitor pass reads back from
            // MONITORINFOEX. Add throws if the same name comes twice.
            infoMap.Add(id, info);

            uint iMonNum = 0;

            // Passing the adapter name lists the monitors on that adapter. This call refills the
            // same struct, whose cb is still set.
            while (NativeMethods.EnumDisplayDevices(id, iMonNum, ref displayDevice, 0))
            {
                if (!displayDevice.StateFlags.HasFlag(DD.DD_ATTACHED_TO_DESKTOP))
                {
                    iMonNum++;
                    continue;
                }

                // Both lists grow together, one entry each per desktop-attached monitor on this
                // adapter.
                info.DeviceIDs.Add(displayDevice.DeviceID);
                info.FriendlyNames.Add(displayDevice.DeviceString);

                iMonNum++;
            }

            // Through the ref counter, the caller's loop learns which adapter index to query next.
            iDevNum++;
        }

        private static bool EnumDisplayMonitors(IntPtr hMonitor, List<Monitor> monitors, Dictionary<string, MonitorInfo> infoMap, IDictionary<string, EdidInfos> serialNumbers)
        {
            MONITORINFOEX monitorInfoEx = default;

            monitorInfoEx.cbSize = (uint)Marshal.SizeOf(monitorInfoEx);

            // Returning false here ends the whole enumeration, not just this monitor.
            if (!GetMonitorInfo(hMonitor, ref monitorInfoEx))
            {
                return false;
            }

            // 96 is kept when the DPI call throws before writing its out values.
            uint dpiX = 96, dpiY = 96;

            try
            {
                // This reads effective DPI, which includes the user's scaling. Where the export or
                // library is missing, the call throws and the catches below swallow it.
                GetDpiForMonitor(hMonitor, DpiType.Effective, out dpiX, out dpiY);
            }
            catch (DllNotFoundException) { /* NOOP */ }
            catch (EntryPointNotFoundException) { /* NOOP */ }

            // A monitor whose adapter is not in infoMap is dropped, but the enumeration goes on.
            if (infoMap.TryGetValue(monitorInfoEx.DeviceName, out var monitorInfo))
            {
                monitors.Add(CreateMonitor(hMonitor, serialNumbers, monitorInfoEx, dpiX, dpiY, monitorInfo));
            }

            return true;
        }

        private static Monitor CreateMonitor(IntPtr hMonitor, IDictionary<string, EdidInfos> serialNumbers, MONITORINFOEX monitorInfoEx, uint dpiX, uint dpiY, MonitorInfo monitorInfo)
        {
            // RECT stores edges while Rectangle stores a size: Left 1920 and Right 3840 give X
            // 1920 and width 1920.
            var bounds = new Rectangle(monitorInfoEx.Monitor.Left, monitorInfoEx.Monitor.Top, monitorInfoEx.Monitor.Right - monitorInfoEx.Monitor.Left, monitorInfoEx.Monitor.Bottom - monitorInfoEx.Monitor.Top);
            var workingArea = new Rectangle(monitorInfoEx.WorkArea.Left, monitorInfoEx.WorkArea.Top, monitorInfoEx.WorkArea.Right - monitorInfoEx.WorkArea.Left, monitorInfoEx.WorkArea.Bottom - monitorInfoEx.WorkArea.Top);

            var serialNumber = GetSerialNumber(serialNumbers, monitorInfo);
            var edidFriendlyName = GetEdidfriendlyName(serialNumbers, monitorInfo);
            var friendlyName = GetFriendlyName(monitorInfo);

            // IsRemote comes from the process-wide terminal-session flag, so every monitor in one
            // enumeration gets the same value.
            return new Monitor(monitorInfoEx.Flags.HasFlag(MONITORINFOF.PRIMARY), hMonitor, monitorInfoEx.DeviceName, monitorInfo.Id, serialNumber, friendlyName, bounds, workingArea, dpiX, dpiY, System.Windows.Forms.SystemInformation.TerminalServerSession, edidFriendlyName);
        }

        private static string GetFriendlyName(MonitorInfo monitorInfo)
        {
            // Sorting makes the result independent of enumeration order: ["B", "A"] gives "A + B".
            // An adapter with no attached monitors gives an empty string.
            return string.Join(" + ", monitorInfo.FriendlyNames.OrderBy(n => n));
        }

        private static string GetEdidfriendlyName(IDictionary<string, EdidInfos> serialNumbers, MonitorInfo monitorInfo)
        {
            // Each DeviceID is looked up in the EDID map, keyed by HardwareID\Driver. A miss or a
            // null model adds an empty part, so with DeviceIDs a and b where only a has model X,
            // the result is "X + ". Sorting by DeviceID keeps the parts in the same order as
            // GetSerialNumber.
            return string.Join(" + ", monitorInfo.DeviceIDs.OrderBy(n => n).Select(n => !serialNumbers.ContainsKey(n) ? string.Empty : serialNumbers[n]?.Edid?.Model));
        }

        private static string GetSerialNumber(IDictionary<string, EdidInfos> serialNumbers, MonitorInfo monitorInfo)
        {
            // Built the same way as the EDID name. A single monitor missing from the map gives an
            // empty string, which the Monitor constructor stores as null.
            return string.Join(" + ", monitorInfo.DeviceIDs.OrderBy(n => n).Select(n => !serialNumbers.ContainsKey(n) ? string.Empty : serialNumbers[n]?.SerialNumber));
        }

        private static EdidInfos TryGetSerialNumber(byte[] edid)
        {
            if (edid == null)
            {
                return null;
            }

            // 128 bytes is the size of the EDID base block, and shorter data is not parsed.
            if (edid.Length < 128)
            {
                return null;
            }

            Edid edidMonitor = null;
            // A parse failure is logged and still returns an EdidInfos with both fields null,
            // whereas absent or short data returns null.
            try
            { 
                edidMonitor = new Edid(edid);
            }catch(Exception ex)
            {
                LogManager.GetLogger(typeof(MonitorHelper)).Error(ex);
            }

            return new EdidInfos {SerialNumber = edidMonitor?.SerialNo, Edid = edidMonitor};
        }

        /// <summary>
        /// Walks each monitor model key and each instance under it. Results are keyed by the first
        /// HardwareID value, then "\", then Driver. An error on one instance is logged and skipped.
        /// An error while listing the model keys ends the scan, keeping what was collected.
        /// </summary>
        private static IDictionary<string, EdidInfos> GetSerialNumbers()
        {
            IDictionary<string, EdidInfos> serialNumbers = new Dictionary<string, EdidInfos>();
            // When this key is missing the map stays empty, so every serial and EDID name comes
            // out empty.
            var key = Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\Enum\DISPLAY");

            if (key == null)
                return serialNumbers;

            try
            {
                foreach (var subKeyName in key.GetSubKeyNames())
                {
                    var subKey = key.OpenSubKey(subKeyName);
                    if (subKey != null)
                    {
                        foreach (var keyName in subKey.GetSubKeyNames())
                        {
                            try
                            {
                                var deviceParametersRegistryKey = subKey.OpenSubKey(keyName);

                                if (deviceParametersRegistryKey != null)
                                {
                                    
                                    // Monitor HardwareID null Check
                                    var monitorHardwareId = ((string[])deviceParametersRegistryKey.GetValue("HardwareID"))?.FirstOrDefault();
                                    if (monitorHardwareId == null)
                                    {
                                        LogManager.GetLogger(typeof(MonitorHelper)).Warn("Monitor Hardware id is null");
                                    }

                                    // Monitor Device null Check
                                    var deviceDriver = (string)deviceParametersRegistryKey.GetValue("Driver");
                                    if (deviceDriver == null)
                                    {
                                        LogManager.GetLogger(typeof(MonitorHelper)).Debug("Monitor Device Driver is null");
                                    }

                                    // Monitor Edid is null Check
                                    var deviceParametersRegistryKey2 = deviceParametersRegistryKey.OpenSubKey("Device Parameters");
                                    if (deviceParametersRegistryKey2 == null)
                                    {
                                        LogManager.GetLogger(typeof(MonitorHelper)).Debug("Monitor deviceParametersRegistryKey is null");
                                    }

                                    // val stays null when the Device Parameters subkey is missing,
                                    // and TryGetSerialNumber treats that as having no EDID.
                                    var val = deviceParametersRegistryKey2?.GetValue("EDID");
                                    if (val == null)
                                    {
                                        LogManager.GetLogger(typeof(MonitorHelper)).Debug("Monitor Edid not available");
                                    }
                                    
                                    // Serial add to IDictionary
                                    if (deviceDriver != null && monitorHardwareId != null && deviceDriver != null)
                                    {
                                        // An entry is added even without EDID, holding an empty
                                        // EdidInfos, so the later lookup finds the key and reads
                                        // null fields instead of missing it.
                                        var tryGetSerialNumber = (TryGetSerialNumber((byte[])val) ?? new EdidInfos());
                                        // Characters that are invalid in file names are dropped
                                        // from the serial: "AB/12" becomes "AB12".
                                        tryGetSerialNumber.SerialNumber = tryGetSerialNumber.SerialNumber != null ? MakeValidFileName(tryGetSerialNumber.SerialNumber) : null;
                                        // A repeated key throws, and the catch below logs it, so
                                        // the first entry for a HardwareID\Driver pair wins.
                                        serialNumbers.Add(monitorHardwareId + @"\" + deviceDriver, tryGetSerialNumber);
                                    }
                                }
                            }
                            catch (Exception e)
                            {
                                LogManager.GetLogger(typeof(MonitorHelper)).Error(e.ToString());
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                LogManager.GetLogger(typeof(MonitorHelper)).Error(e.ToString());
            }

            return serialNumbers;
        }

        private void CheckChanges()
        {
            // Serialises overlapping timer callbacks. If AttachedMonitors was never read before,
            // the list is enumerated here first and taken as the baseline.
            lock (this)
            {
                // This copy of the old list is taken before the cache is overwritten.
                var existingMonitors = AttachedMonitorsInternal.ToList();

                var newMonitors = GetMonitors();

                // The new list is swapped in before any event fires, so handlers that read
                // AttachedMonitors already see it.
                attachedMonitors = newMonitors;

                var anyChange = false;

                // Matching uses strict IsSameMonitor. Example: old [A, B] and new [B2, C], where
                // B2 is B with new bounds, make A Disconnected and C Connected.
                foreach (var disconnected in existingMonitors.Where(m => !newMonitors.Any(m2 => IsSameMonitor(m2, m))).ToList())
                {
                    Disconnected?.Invoke(this, new MonitorChangedEventArgs(disconnected));
                    anyChange = true;
                }

                foreach (var connected in newMonitors.Where(m => !existingMonitors.Any(m2 => IsSameMonitor(m2, m))).ToList())
                {
                    Connected?.Invoke(this, new MonitorChangedEventArgs(connected));
                    anyChange = true;
                }

                // Covers matched monitors whose values differ, like B2 above. A newly connected
                // monitor has no match, and Equals(null) is false, so C is raised as Changed as
                // well.
                foreach (var changed in newMonitors.Where(m => !m.Equals(existingMonitors.FirstOrDefault(m2 => IsSameMonitor(m2, m)))).ToList())
                {
                    Changed?.Invoke(this, new MonitorChangedEventArgs(changed));
                    anyChange = true;
                }

                // LayoutChanged fires once per check, after all the per-monitor events.
                if (anyChange)
                {
                    LayoutChanged?.Invoke(this, new EventArgs());
                }
            }
        }

        /// <summary>
        /// MonitorFromWindow returns the nearest monitor even for a window that is off-screen. The
        /// handle is then matched against the cache, and the result is null when no cached entry
        /// has that handle.
        /// </summary>
        public static Monitor FromWindow(Window window)
        {
            var windowInteropHelper = new WindowInteropHelper(window);

            var monitorHandle = MonitorFromWindow(windowInteropHelper.Handle, MonitorDefaultTo.DEFAULTTONEAREST);

            return AttachedMonitors.FirstOrDefault(m => m.Handle == monitorHandle);
        }

        public static Monitor FromPoint(System.Drawing.Point p)
        {
            // This is the same lookup as FromWindow, starting from a screen point.
            var monitorHandle = MonitorFromPoint(p, MonitorDefaultTo.DEFAULTTONEAREST);

            return AttachedMonitors.FirstOrDefault(m => m.Handle == monitorHandle);
        }

        /// <summary>
        /// Removes or replaces each character that is invalid in file names. An input that is
        /// entirely invalid returns an empty string, and an input with nothing to change returns
        /// the same string instance.
        /// </summary>
        public static string MakeValidFileName(string text, char? replacement = null)
        {
            StringBuilder sb = new StringBuilder(text.Length);
            var invalid = System.IO.Path.GetInvalidFileNameChars();
            bool changed = false;
            foreach (char c in text)
            {
                if (invalid.Contains(c))
                {
                    changed = true;
                    // With no replacement, the default char 0 means nothing is appended, so "A:B"
                    // gives "AB". With '_' it gives "A_B".
                    var repl = replacement ?? default(char);
                    if (repl != 0) sb.Append(repl);
                }
                else
                    sb.Append(c);
            }
            if (sb.Length == 0)
                return string.Empty;
            return changed ? sb.ToString() : text;
        }
    }
}
