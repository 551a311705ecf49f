using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace TaltaZa.Loopback
{
    /// <summary>
    /// Lists the store apps (app containers) of this machine with whether each may send to and
    /// receive from the local machine, and saves changed flags back through the network
    /// isolation API of Windows. Saving needs administrator rights.
    /// </summary>
    public class UWPLoopUtil
    {
        /// <summary>
        /// One app container: its names, its SID, and whether it is exempt from the loopback
        /// restriction.
        /// </summary>
        public class AppContainer
        {
            public string appContainerName { get; internal set; }
            public string displayName { get; internal set; }
            public string appContainerSid { get; internal set; }
            public bool LoopUtil { get; set; }
        }

        public List<AppContainer> Apps { get; } = new List<AppContainer>();

        /// <summary>
        /// Reads the app containers and the current exemption list; throws where the network
        /// isolation API is not available.
        /// </summary>
        public UWPLoopUtil()
        {
            var exempt = new HashSet<string>(GetExemptSids(), StringComparer.OrdinalIgnoreCase);
            foreach (var container in EnumerateContainers())
            {
                container.LoopUtil = exempt.Contains(container.appContainerSid);
                Apps.Add(container);
            }
        }

        /// <summary>
        /// Writes the apps whose LoopUtil is set as the exemption list; true when Windows accepts it.
        /// </summary>
        public bool SaveLoopbackState()
        {
            var sids = new List<IntPtr>();
            try
            {
                foreach (var app in Apps)
                {
                    if (app.LoopUtil && ConvertStringSidToSid(app.appContainerSid, out var sid))
                    {
                        sids.Add(sid);
                    }
                }

                var entries = new SID_AND_ATTRIBUTES[sids.Count];
                for (int i = 0; i < sids.Count; i++)
                {
                    entries[i].Sid = sids[i];
                    entries[i].Attributes = 0;
                }
                return NetworkIsolationSetAppContainerConfig((uint)entries.Length, entries) == 0;
            }
            finally
            {
                foreach (var sid in sids)
                {
                    LocalFree(sid);
                }
            }
        }

        private static IEnumerable<string> GetExemptSids()
        {
            var result = new List<string>();
            if (NetworkIsolationGetAppContainerConfig(out uint count, out IntPtr array) != 0 || array == IntPtr.Zero)
            {
                return result;
            }
            var size = Marshal.SizeOf(typeof(SID_AND_ATTRIBUTES));
            for (int i = 0; i < count; i++)
            {
                var entry = (SID_AND_ATTRIBUTES)Marshal.PtrToStructure(new IntPtr(array.ToInt64() + i * size), typeof(SID_AND_ATTRIBUTES));
                if (ConvertSidToStringSid(entry.Sid, out var text))
                {
                    result.Add(Marshal.PtrToStringUni(text));
                    LocalFree(text);
                }
            }
            return result;
        }

        private static IEnumerable<AppContainer> EnumerateContainers()
        {
            var result = new List<AppContainer>();
            if (NetworkIsolationEnumAppContainers(NETISO_FLAG_FORCE_COMPUTE_BINARIES, out uint count, out IntPtr array) != 0 || array == IntPtr.Zero)
            {
                return result;
            }
            try
            {
                var size = Marshal.SizeOf(typeof(INET_FIREWALL_APP_CONTAINER));
                for (int i = 0; i < count; i++)
                {
                    var entry = (INET_FIREWALL_APP_CONTAINER)Marshal.PtrToStructure(new IntPtr(array.ToInt64() + i * size), typeof(INET_FIREWALL_APP_CONTAINER));
                    string sid = null;
                    if (ConvertSidToStringSid(entry.appContainerSid, out var text))
                    {
                        sid = Marshal.PtrToStringUni(text);
                        LocalFree(text);
                    }
                    result.Add(new AppContainer
                    {
                        appContainerName = entry.appContainerName,
                        displayName = entry.displayName,
                        appContainerSid = sid
                    });
                }
            }
            finally
            {
                NetworkIsolationFreeAppContainers(array);
            }
            return result;
        }

        private const uint NETISO_FLAG_FORCE_COMPUTE_BINARIES = 0x1;

        [StructLayout(LayoutKind.Sequential)]
        private struct SID_AND_ATTRIBUTES
        {
            public IntPtr Sid;
            public uint Attributes;
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct INET_FIREWALL_APP_CONTAINER
        {
            public IntPtr appContainerSid;
            public IntPtr userSid;
            [MarshalAs(UnmanagedType.LPWStr)] public string appContainerName;
            [MarshalAs(UnmanagedType.LPWStr)] public string displayName;
            [MarshalAs(UnmanagedType.LPWStr)] public string description;
            public IntPtr capabilitiesCount;
            public IntPtr capabilities;
            public IntPtr binariesCount;
            public IntPtr binaries;
            [MarshalAs(UnmanagedType.LPWStr)] public string workingDirectory;
            [MarshalAs(UnmanagedType.LPWStr)] public string packageFullName;
        }

        [DllImport("FirewallAPI.dll")]
        private static extern uint NetworkIsolationEnumAppContainers(uint Flags, out uint pdwNumPublicAppCs, out IntPtr ppPublicAppCs);

        [DllImport("FirewallAPI.dll")]
        private static extern uint NetworkIsolationFreeAppContainers(IntPtr pPublicAppCs);

        [DllImport("FirewallAPI.dll")]
        private static extern uint NetworkIsolationGetAppContainerConfig(out uint pdwNumPublicAppCs, out IntPtr appContainerSids);

        [DllImport("FirewallAPI.dll")]
        private static extern uint NetworkIsolationSetAppContainerConfig(uint dwNumPublicAppCs, SID_AND_ATTRIBUTES[] appContainerSids);

        [DllImport("advapi32.dll", SetLastError = true)]
        private static extern bool ConvertSidToStringSid(IntPtr pSid, out IntPtr ptrSid);

        [DllImport("advapi32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern bool ConvertStringSidToSid(string stringSid, out IntPtr ptrSid);

        [DllImport("kernel32.dll")]
        private static extern IntPtr LocalFree(IntPtr hMem);
    }
}
