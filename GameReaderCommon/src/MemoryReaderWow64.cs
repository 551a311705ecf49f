/*
 * Reads values from another running process, found by name, from a host that must itself run as
 * 32-bit. TryOpenProcess opens a handle, finds the target's bitness and main image base, and
 * afterwards swaps in a fresh handle once per refresh interval; while closed it retries at most
 * once per interval. The Read methods first resolve a pointer chain, which calls TryOpenProcess,
 * then copy bytes through ReadProcessMemory for a 32-bit target or the ntdll WOW64 64-bit calls
 * for a 64-bit one, returning null on any failure. Handle state is reset by SafeClose and locked
 * by _gate in TryOpenProcess and Dispose.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;

namespace GameReaderCommon
{
    public sealed class MemoryReaderWow64 : IDisposable
    {
        private readonly string _processName;
        /// <summary>
        /// Spaces open attempts while closed and sets how often an open handle is replaced.
        /// </summary>
        private readonly System.TimeSpan _refreshInterval;

        private IntPtr _hProcess = IntPtr.Zero;
        /// <summary>
        /// A _pid of -1 marks no known process; Reopen_NoThrow then closes instead of reopening.
        /// </summary>
        private int _pid = -1;

        /// <summary>
        /// Address of the target's main executable image; every fromBaseAddress chain starts here.
        /// </summary>
        private ulong _baseAddress;
        private bool _isOpen;
        /// <summary>
        /// Chooses 8-byte pointers and the 64-bit read calls; SafeClose leaves it as is and the
        /// next open sets it again.
        /// </summary>
        private bool _targetIs64Bit;
        private string _processPath;


        public string ProcessPath { get { return _processPath; } }

        private DateTime _lastAttemptUtc = DateTime.MinValue;
        private DateTime _lastRefreshUtc = DateTime.MinValue;
        private readonly object _gate = new object();

        // PROCESS_QUERY_INFORMATION 0x0400
        // PROCESS_VM_READ 0x0010
        const int PROCESS_QUERY_LIMITED_INFORMATION = 0x1000;
        const int PROCESS_QUERY_INFORMATION = 0x0400;
        const int PROCESS_VM_READ = 0x0010;
        /// <summary>
        /// STILL_ACTIVE is the exit code Windows reports for a process that is still running.
        /// </summary>
        const uint STILL_ACTIVE = 259;

        public MemoryReaderWow64(string processName, TimeSpan? refreshInterval = null)
        {
            if (processName == null)
            {
                throw new ArgumentNullException(nameof(processName));
            }

            _processName = processName;
            // With no interval given, attempts and refreshes happen at most every two seconds.
            _refreshInterval = refreshInterval ?? TimeSpan.FromSeconds(2);

            // A 64-bit host is rejected because the 64-bit target path relies on the WOW64-only
            // ntdll calls.
            if (Environment.Is64BitProcess)
            {
                throw new InvalidOperationException("This WOW64 reader is intended for x86 (WOW64) host processes.");
            }
        }

        public void Dispose()
        {
            lock (_gate)
            {
                SafeClose();
            }
        }

        /// <summary>
        /// Raised after each successful open from TryOpenProcess, including after the process
        /// reappears, since the only call passes initial: true; handlers run while _gate is held.
        /// </summary>
        public event EventHandler InitialConnect;

        // Try to open the target process. One attempt per refreshInterval.
        // Returns true if a handle is open and the base address is known.
        public bool TryOpenProcess()
        {
            lock (_gate)
            {
                var now = DateTime.UtcNow;

                // When open and the interval has passed, the handle is replaced and the result
                // reflects whether the process still exists. E.g. with 2 s: opened at t=0, calls
                // before t=2 return true at once and the call at t=2 reopens; after a failed
                // attempt at t=0, calls before t=2 return false without trying.
                if (_isOpen && (now - _lastRefreshUtc) >= _refreshInterval)
                {
                    Reopen_NoThrow();
                    _lastRefreshUtc = now;
                    return _isOpen;
                }

                if (!_isOpen && (now - _lastAttemptUtc) < _refreshInterval)
                {
                    return false;
                }

                _lastAttemptUtc = now;

                if (_isOpen)
                {
                    return true;
                }

                Open_NoThrow(initial: true);

                if (_isOpen)
                {
                    _lastRefreshUtc = now;
                }

                return _isOpen;
            }
        }

        // Read chain helpers.
        // If fromBaseAddress is true, the first offset is added to the module base.
        public int? ReadInt(bool fromBaseAddress, ulong[] chain)
        {
            // Values are decoded in the host's byte order, little-endian on Windows.
            return ReadPrim(fromBaseAddress, chain, 4, b => BitConverter.ToInt32(b, 0));
        }

        public float? ReadFloat(bool fromBaseAddress, ulong[] chain)
        {
            return ReadPrim(fromBaseAddress, chain, 4, b => BitConverter.ToSingle(b, 0));
        }

        public bool? ReadBool(bool fromBaseAddress, ulong[] chain)
        {
            return ReadPrim(fromBaseAddress, chain, 1, b => b[0] != 0);
        }

        public byte? ReadByte(bool fromBaseAddress, ulong[] chain)
        {
            return ReadPrim(fromBaseAddress, chain, 1, b => b[0]);
        }

        public byte[] ReadBytes(bool fromBaseAddress, ulong length, ulong[] chain)
        {
            // A zero length returns an empty array without opening or touching the process,
            // whereas a failed resolve or read returns null.
            if (length == 0)
            {
                return Array.Empty<byte>();
            }

            ulong addr;
            if (!TryResolve(fromBaseAddress, chain, out addr))
            {
                return null;
            }

            byte[] buf;
            if (!TryRead(addr, length, out buf))
            {
                return null;
            }

            return buf;
        }

        /// <summary>
        /// Shared by the fixed-size reads: resolves, reads exactly size bytes and converts them, or
        /// returns null if either step fails.
        /// </summary>
        private TOut? ReadPrim<TOut>(bool fromBaseAddress, ulong[] chain, ulong size, Func<byte[], TOut> conv)
            where TOut : struct
        {
            ulong addr;
            if (!TryResolve(fromBaseAddress, chain, out addr))
            {
                return null;
            }

            byte[] buf;
            if (!TryRead(addr, size, out buf))
            {
                return null;
            }

            return conv(buf);
        }

        // Resolve an absolute address from base or from a pointer chain.
        private bool TryResolve(bool fromBaseAddress, ulong[] chain, out ulong finalAddress)
        {
            // With a base, e.g. {0x100, 0x20, 0x8}: read at base+0x100 to get p1, read at p1+0x20
            // to get p2, result p2+0x8. Pointers are read as 8 bytes for a 64-bit target and 4
            // bytes for a 32-bit one.
            finalAddress = 0;

            // An empty or null chain, or a process that cannot be opened, gives false with
            // finalAddress 0.
            if (chain == null || chain.Length == 0)
            {
                return false;
            }

            // TryOpenProcess may also replace the handle here when the refresh interval has run
            // out.
            if (!TryOpenProcess())
            {
                return false;
            }

            ulong current;

            if (fromBaseAddress)
            {
                current = _baseAddress;

                // single offset
                if (chain.Length == 1)
                {
                    // Base plus one offset needs no read: {0x40} gives base+0x40.
                    finalAddress = current + chain[0];
                    return true;
                }

                // walk intermediate pointers
                for (int i = 0; i < chain.Length - 1; i++)
                {
                    ulong ptr = current + chain[i];
                    byte[] bytes;
                    if (!TryRead(ptr, _targetIs64Bit ? 8UL : 4UL, out bytes))
                    {
                        return false;
                    }
                    current = _targetIs64Bit ? BitConverter.ToUInt64(bytes, 0) : BitConverter.ToUInt32(bytes, 0);
                    // A null pointer anywhere in the chain stops the walk and fails the resolve.
                    if (current == 0)
                    {
                        return false;
                    }
                }

                finalAddress = current + chain[chain.Length - 1];
                return true;
            }
            else
            {
                // no base: first element is a pointer
                current = chain[0];
                if (chain.Length == 1)
                {
                    finalAddress = current;
                    return true;
                }

                // Without a base, chain[0] is the start address and chain[1] the first offset, so
                // {A, 0x10} gives A+0x10 with no read, and {A, 0x10, 0x8} reads a pointer p at
                // A+0x10 and gives p+0x8.
                for (int i = 1; i < chain.Length - 1; i++)
                {
                    ulong ptr = current + chain[i];
                    byte[] bytes;

                    if (!TryRead(ptr, _targetIs64Bit ? 8UL : 4UL, out bytes))
                    {
                        return false;
                    }

                    current = _targetIs64Bit ? BitConverter.ToUInt64(bytes, 0) : BitConverter.ToUInt32(bytes, 0);

                    if (current == 0)
                    {
                        return false;
                    }
                }

                finalAddress = current + chain[chain.Length - 1];
                return true;
            }
        }

        private void Open_NoThrow(bool initial)
        {
            // Resets all state first, so any early return below leaves _isOpen false.
            SafeClose();

            try
            {
                // With several processes of that name, the first one GetProcessesByName returns is
                // used.
                var proc = Process.GetProcessesByName(_processName).FirstOrDefault();
                if (proc == null || proc.HasExited)
                {
                    return;
                }

                _pid = proc.Id;

                _hProcess = OpenProcess(PROCESS_QUERY_LIMITED_INFORMATION | PROCESS_VM_READ, false, _pid);
                if (_hProcess == IntPtr.Zero)
                {
                    // Access denied or process gone. Leave closed. Parent will retry later.
                    return;
                }

                _processPath = TryGetProcessPath(_hProcess);


                // Addresses in a 64-bit target may lie beyond what this 32-bit host's
                // ReadProcessMemory can take, so its image base comes from its PEB through the
                // WOW64 64-bit query.
                _targetIs64Bit = IsTarget64Bit(_hProcess);

                if (_targetIs64Bit)
                {
                    var pbi = new PROCESS_BASIC_INFORMATION64();
                    int size = Marshal.SizeOf(typeof(PROCESS_BASIC_INFORMATION64));
                    // Information class 0 is the basic information block; a non-zero NTSTATUS
                    // closes the reader.
                    int status = NtWow64QueryInformationProcess64(_hProcess, 0, out pbi, (uint)size, IntPtr.Zero);
                    if (status != 0)
                    {
                        SafeClose();
                        return;
                    }

                    // PEB.ImageBaseAddress at offset 0x10
                    _baseAddress = ReadU64_Wow64(pbi.PebBaseAddress + 0x10);
                }
                else
                {
                    // For a 32-bit target the main module's base from Process is used directly.
                    _baseAddress = (ulong)proc.MainModule.BaseAddress.ToInt64();
                }

                // A base of 0 also covers ReadU64_Wow64 failing, and counts as a failed open.
                if (_baseAddress == 0)
                {
                    SafeClose();
                    return;
                }

                _isOpen = true;

                if(initial && InitialConnect != null)
                {
                    InitialConnect(this, EventArgs.Empty);
                }
            }
            catch
            {
                // Any exception closes the reader and leaves the retry to a later TryOpenProcess
                // call after the interval.
                SafeClose();
            }
        }

        /// <summary>
        /// Keeps the known pid, base address, bitness and path and only swaps the read handle, so
        /// it assumes the same process is still running; a gone process closes everything, which
        /// sends the next TryOpenProcess call through the throttled full open.
        /// </summary>
        private void Reopen_NoThrow()
        {
            // No valid PID known. Clean state and force callers to retry via TryOpenProcess.
            if (_pid == -1)
            {
                SafeClose();
                return;
            }

            IntPtr tempQuery = IntPtr.Zero;

            try
            {
                // Cheap existence/state check
                tempQuery = OpenProcess(PROCESS_QUERY_LIMITED_INFORMATION, false, _pid);
                if (tempQuery == IntPtr.Zero || IsProcessExited(tempQuery))
                {
                    SafeClose();
                    return;
                }

                // Open a new read/query handle
                var newH = OpenProcess(PROCESS_QUERY_LIMITED_INFORMATION | PROCESS_VM_READ, false, _pid);
                if (newH == IntPtr.Zero)
                {
                    SafeClose();
                    return;
                }

                // Swap handles
                try
                {
                    if (_hProcess != IntPtr.Zero)
                    {
                        CloseHandle(_hProcess);
                    }
                }
                catch { /* ignore */ }

                _hProcess = newH;
                _isOpen = true;
            }
            catch
            {
                SafeClose();
            }
            finally
            {
                // The check handle is closed on every path, including early returns and
                // exceptions.
                if (tempQuery != IntPtr.Zero)
                {
                    try
                    {
                        CloseHandle(tempQuery);
                    }
                    catch { }
                }
            }
        }

        private static IntPtr OpenProcessHandleForCheck(int pid)
        {
            // Prefer least-privileged things that still let us check exit code
            try
            {
                return OpenProcess(PROCESS_QUERY_LIMITED_INFORMATION, false, pid);
            }
            catch
            {
                return IntPtr.Zero;
            }
        }

        private static bool IsProcessExited(IntPtr hProcess)
        {
            if (hProcess == IntPtr.Zero)
            {
                return true; // no handle -> treat as exited/unknown
            }

            uint code;
            if (!GetExitCodeProcess(hProcess, out code))
            {
                // If this fails (rare), assume exited, so we re-open cleanly next tick
                return true;
            }

            return code != STILL_ACTIVE;
        }
        [DllImport("kernel32.dll")]
        static extern bool GetExitCodeProcess(IntPtr hProcess, out uint lpExitCode);

        /// <summary>
        /// Close errors are ignored so the fields are always reset; after this the reader reports
        /// closed and TryRead fails until a new open.
        /// </summary>
        private void SafeClose()
        {
            try
            {
                if (_hProcess != IntPtr.Zero)
                {
                    CloseHandle(_hProcess);
                }
            }
            catch { }

            _hProcess = IntPtr.Zero;
            _pid = -1;

            _baseAddress = 0;
            _isOpen = false;
            _processPath = null;
        }

        private bool TryRead(ulong address, ulong size, out byte[] buffer)
        {
            // The buffer is allocated before any check, so callers get a zeroed array of the asked
            // size even when false is returned.
            buffer = new byte[size];

            if (!_isOpen || address == 0)
            {
                return false;
            }

            try
            {
                if (_targetIs64Bit)
                {
                    ulong read;
                    int status = NtWow64ReadVirtualMemory64(_hProcess, address, buffer, size, out read);
                    // NTSTATUS 0 is success; a partial read also fails.
                    return status == 0 && read == size;
                }
                else
                {
                    int bytesRead;
                    // The checked cast throws for addresses above uint.MaxValue; the catch below
                    // turns that into false.
                    IntPtr ptr = new IntPtr(unchecked((int)checked((uint)address)));

                    // The unchecked int cast keeps the 32 address bits, so addresses at 0x80000000
                    // and above become negative ints that IntPtr passes through unchanged; a short
                    // read counts as failure.
                    if (ReadProcessMemory(_hProcess, ptr, buffer, (int)size, out bytesRead))
                    {
                        return bytesRead == (int)size;
                    }
                }
            }
            catch
            {
                // swallow
            }

            return false;
        }

        /// <summary>
        /// Decides whether pointers are 8 bytes and the 64-bit read calls are needed.
        /// </summary>
        private static bool IsTarget64Bit(IntPtr hProcess)
        {
            try
            {
                ushort processMachine, nativeMachine;
                if (IsWow64Process2(hProcess, out processMachine, out nativeMachine))
                {
                    // processMachine == 0  => target is native (same arch as the OS)
                    // non-zero => WOW64 target
                    return processMachine == 0 && Environment.Is64BitOperatingSystem;
                }
            }
            catch (EntryPointNotFoundException) { /* fall through to IsWow64Process */ }
            catch { /* fall through */ }

            // Fallback: classic WOW64 flag
            bool wow64;
            if (IsWow64Process(hProcess, out wow64))
            {
                // wow64 == true  => target is 32-bit under 64-bit OS
                // wow64 == false => target matches arch (either native x64 or native x86)
                return Environment.Is64BitOperatingSystem && !wow64;
            }

            // Last resort old behavior
            return Environment.Is64BitOperatingSystem;
        }

        private static string TryGetProcessPath(IntPtr hProcess)
        {
            // On entry size is the buffer's capacity; on success the call sets it to the path
            // length written, which bounds the ToString slice; on failure, such as a longer path,
            // null is returned.
            const int MAX_PATH = 1024;
            var sb = new StringBuilder(MAX_PATH);
            int size = sb.Capacity;
            // flags = 0 for Win32 path (vs native NT path)
            if (QueryFullProcessImageName(hProcess, 0, sb, ref size))
            {
                return sb.ToString(0, size);
            }
            return null;
        }

        /// <summary>
        /// Returns 0 for any failed or short read, which Open_NoThrow treats as no base address.
        /// </summary>
        private ulong ReadU64_Wow64(ulong address)
        {
            var buf = new byte[8];
            ulong read;
            int status = NtWow64ReadVirtualMemory64(_hProcess, address, buf, 8, out read);
            if (status != 0 || read != 8)
            {
                return 0;
            }

            return BitConverter.ToUInt64(buf, 0);
        }

        #region PInvoke
        // kernel32
        [DllImport("kernel32.dll", SetLastError = true)]
        static extern IntPtr OpenProcess(int access, bool inherit, int pid);

        [DllImport("kernel32.dll", SetLastError = true)]
        static extern bool CloseHandle(IntPtr hObject);

        [DllImport("kernel32.dll", SetLastError = true)]
        static extern bool ReadProcessMemory(
            IntPtr hProcess,
            IntPtr lpBaseAddress,
            [Out] byte[] lpBuffer,
            int nSize,
            out int lpNumberOfBytesRead);

        [DllImport("kernel32.dll", SetLastError = true)]
        static extern bool IsWow64Process2(IntPtr hProcess, out ushort processMachine, out ushort nativeMachine);

        [DllImport("kernel32.dll", SetLastError = true)]
        static extern bool IsWow64Process(IntPtr hProcess, out bool wow64);

        [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        static extern bool QueryFullProcessImageName(
            IntPtr hProcess,
            int flags,
            [Out] StringBuilder exeName,
            ref int size);

        // ntdll
        [StructLayout(LayoutKind.Sequential)]
        struct PROCESS_BASIC_INFORMATION64
        {
            /// <summary>
            /// Six 8-byte fields, 48 bytes in all, matching the 64-bit basic process information
            /// layout; only PebBaseAddress is read.
            /// </summary>
            public ulong Reserved1;
            public ulong PebBaseAddress;
            public ulong Reserved2_0;
            public ulong Reserved2_1;
            public ulong UniqueProcessId;
            public ulong Reserved3;
        }

        /// <summary>
        /// Called only for a 64-bit target; returns an NTSTATUS, 0 on success.
        /// </summary>
        [DllImport("ntdll.dll")]
        static extern int NtWow64QueryInformationProcess64(
            IntPtr processHandle,
            int processInformationClass,
            out PROCESS_BASIC_INFORMATION64 processInformation,
            uint processInformationLength,
            IntPtr returnLength);

        /// <summary>
        /// Takes 64-bit addresses and sizes, letting this 32-bit host read anywhere in a 64-bit
        /// target.
        /// </summary>
        [DllImport("ntdll.dll")]
        static extern int NtWow64ReadVirtualMemory64(
            IntPtr processHandle,
            ulong baseAddress,
            [Out] byte[] buffer,
            ulong size,
            out ulong numberOfBytesRead);

        #endregion
    }
}
