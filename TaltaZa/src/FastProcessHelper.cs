using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;

namespace TaltaZa
{
    /// <summary>
    /// 超高性能进程监控助手
    /// </summary>
    public static class FastProcessHelper
    {
        #region Native API Methods

        /// <summary>
        /// 使用NtQuerySystemInformation获取进程信息
        /// </summary>
        [DllImport("ntdll.dll", SetLastError = false)]
        private static extern int NtQuerySystemInformation(int query, IntPtr ptr, int length, out int size);

        #endregion

        #region Events

        /// <summary>
        /// 进程创建事件
        /// </summary>
        public static event Action<ProcessResult> ProcessCreated;

        /// <summary>
        /// 进程移除事件
        /// </summary>
        public static event Action<ProcessResult> ProcessRemoved;

        #endregion

        #region Fields

        // 增量更新相关字段
        private static readonly Dictionary<int, ProcessResult> processesById = new Dictionary<int, ProcessResult>();
        /// <summary>
        /// Keys are names without extension, compared case-insensitively. Each list holds every
        /// live process sharing that name, in the order they were added.
        /// </summary>
        private static readonly Dictionary<string, List<ProcessResult>> processesByName = new Dictionary<string, List<ProcessResult>>(StringComparer.OrdinalIgnoreCase);
        private static readonly object syncRoot = new object();
        /// <summary>
        /// Scratch set reused across refreshes and only touched under syncRoot; it is cleared at
        /// the start of each scan.
        /// </summary>
        private static readonly HashSet<int> seenProcessIds = new HashSet<int>();
        private static readonly List<int> removedProcessIds = new List<int>();

        // 内存管理
        private static IntPtr buffer = IntPtr.Zero;
        /// <summary>
        /// Only the starting size. After a length-mismatch status it is replaced by the size the
        /// system reports and never shrinks.
        /// </summary>
        private static int bufferLength = 65536; // 64KB初始缓冲区

        // 数据变更检测
        private static ulong lastChecksum = 0;

        // 定时器
        private static readonly Timer refreshTimer;
        /// <summary>
        /// Information class 5 returns a chain of SYSTEM_PROCESS_INFORMATION records, each linked
        /// to the next by NextEntryOffset.
        /// </summary>
        private const int SystemProcessInformationClass = 5; // SYSTEM_PROCESS_INFORMATION

        #endregion

        #region Structures

        /// <summary>
        /// SYSTEM_PROCESS_INFORMATION 结构
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct SystemProcessInformation
        {
            /// <summary>
            /// 到下一个条目的偏移量
            /// </summary>
            public uint NextEntryOffset;

            /// <summary>
            /// 线程数
            /// </summary>
            public uint NumberOfThreads;

            /// <summary>
            /// 未使用
            /// </summary>
            private long Reserved1;

            /// <summary>
            /// 未使用
            /// </summary>
            private long Reserved2;

            /// <summary>
            /// 未使用
            /// </summary>
            private long Reserved3;

            /// <summary>
            /// 创建时间
            /// </summary>
            public ulong CreateTime;

            /// <summary>
            /// 未使用
            /// </summary>
            public ulong UserTime;

            /// <summary>
            /// 未使用
            /// </summary>
            public ulong KernelTime;

            /// <summary>
            /// 进程名结构
            /// </summary>
            public UNICODE_STRING ImageName;

            /// <summary>
            /// 未使用
            /// </summary>
            public int BasePriority;

            /// <summary>
            /// 进程ID
            /// </summary>
            public IntPtr UniqueProcessId;

            /// <summary>
            /// 未使用
            /// </summary>
            public IntPtr InheritedFromUniqueProcessId;
        }

        /// <summary>
        /// UNICODE_STRING 结构
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct UNICODE_STRING
        {
            /// <summary>
            /// 字符串的字节长度
            /// </summary>
            public ushort Length;

            /// <summary>
            /// 字符串的最大长度
            /// </summary>
            public ushort MaximumLength;

            /// <summary>
            /// 字符串的指针
            /// </summary>
            public IntPtr Buffer;
        }

        #endregion

        #region Static Constructor

        /// <summary>
        /// The first snapshot is taken before any caller can subscribe, so processes already
        /// running never raise ProcessCreated.
        /// </summary>
        static FastProcessHelper()
        {
            RefreshCache();
            // The timer also fires at once and then every 2000 ms. Callbacks run on pool threads
            // and may overlap, which syncRoot serialises.
            refreshTimer = new Timer(state => RefreshCache(), null, 0, 2000);
            // The native buffer is unmanaged memory, so it is freed explicitly when the process
            // exits.
            AppDomain.CurrentDomain.ProcessExit += (sender, e) => ReleaseBuffer();
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// 根据进程名获取进程
        /// </summary>
        /// <param name="processName">进程名（不含扩展名）</param>
        /// <returns>进程信息，未找到返回null</returns>
        public static ProcessResult? GetProcessByName(string processName)
        {
            if (string.IsNullOrEmpty(processName))
                return null;

            // 将目标名称规范化，以确保大小写和后缀的兼容性
            string normalizedName = NormalizeProcessName(processName);

            lock (syncRoot)
            {
                // When several processes share a name, the first one added is returned; a list is
                // never left empty in the index.
                if (processesByName.TryGetValue(normalizedName, out List<ProcessResult> processes) && processes.Count > 0)
                {
                    return processes[0];
                }
            }
            return null;
        }

        /// <summary>
        /// 枚举指定名称列表的进程
        /// </summary>
        /// <param name="processNames">进程名称列表</param>
        /// <returns>匹配的进程枚举</returns>
        public static IEnumerable<ProcessResult?> GetProcesses(HashSet<string> processNames)
        {
            // The lock is held across every yield, so it stays held until the caller finishes or
            // disposes the enumeration. Refreshes block meanwhile, and a foreach on the same
            // thread that calls back in can re-enter it.
            lock (syncRoot)
            {
                // 遍历传入的列表中的每个目标名称
                foreach (var processName in processNames)
                {
                    // 将目标名称也规范化，以确保大小写和后缀的兼容性
                    string normalizedName = NormalizeProcessName(processName);
                    
                    // 从缓存字典中直接查找
                    if (processesByName.TryGetValue(normalizedName, out List<ProcessResult> processes))
                    {
                        foreach (var process in processes)
                        {
                            yield return process;
                        }
                    }
                }
            }
        }
        #endregion

        #region Private Methods

        /// <summary>
        /// 增量更新进程缓存 - 真正的高性能实现
        /// </summary>
        private static unsafe void RefreshCache()
        {
            // Event lists are filled under the lock but raised after it is released, so handlers
            // can call back into this class without holding syncRoot.
            List<ProcessResult> created = null;
            List<ProcessResult> removed = null;

            lock (syncRoot)
            {
                // 使用临时的集合来记录本次扫描到的所有进程
                seenProcessIds.Clear();

                int status;
                do
                {
                    EnsureBuffer();
                    // The buffer is allocated lazily. If the snapshot outgrows it, the status
                    // below reallocates to requiredLength and the loop retries until the call
                    // fits.
                    status = NtQuerySystemInformation(SystemProcessInformationClass, buffer, bufferLength, out int requiredLength);
                    // STATUS_INFO_LENGTH_MISMATCH.
                    if (status == unchecked((int)0xC0000004))
                    { // STATUS_INFO_LENGTH_MISMATCH
                        ResizeBuffer(requiredLength);
                    }
                    else if (status < 0)
                    {
                        // Any other failing NTSTATUS (negative value) is thrown as-is and stops
                        // the whole refresh.
                        throw new Win32Exception(status);
                    }
                }
                while (status == unchecked((int)0xC0000004));

                // 计算本次数据的校验和，用于检测数据是否指向不同的进程集合
                ulong checksum = 1469598103934665603UL;
                byte* entryPtr = (byte*)buffer;
                while (true)
                {
                    // Each record starts NextEntryOffset bytes after the previous one, and the
                    // last has offset 0. Records are variable length because thread data follows
                    // them, so sizeof cannot be used to step.
                    ref SystemProcessInformation entry = ref *(SystemProcessInformation*)entryPtr;
                    int pid = (int)entry.UniqueProcessId;
                    checksum ^= unchecked((ulong)pid);
                    checksum *= 1099511628211UL;
                    checksum ^= entry.CreateTime;
                    checksum *= 1099511628211UL;

                    if (entry.NextEntryOffset == 0) break;
                    entryPtr += entry.NextEntryOffset;
                }

                // 如果没有变化，则直接退出
                if (checksum == lastChecksum)
                {
                    // Returning here also means no events fire. The cache keeps the state from the
                    // last hash that differed.
                    return;
                }

                lastChecksum = checksum;
                byte* current = (byte*)buffer;
                while (true)
                {
                    ref SystemProcessInformation info = ref *(SystemProcessInformation*)current;
                    int processId = (int)info.UniqueProcessId;
                    ulong createTime = info.CreateTime;
                    seenProcessIds.Add(processId);

                    // Identity is PID plus create time. A PID seen again with a different create
                    // time is a reused ID, so it is reported as one removal and one creation.
                    if (processesById.TryGetValue(processId, out ProcessResult existing))
                    {
                        if (existing.CreateTime != createTime)
                        {
                            processesById.Remove(processId);
                            RemoveFromNameIndex(existing);

                            if (removed == null) removed = new List<ProcessResult>();
                            removed.Add(existing);
                            
                            string name = string.Empty;
                            if (info.ImageName.Buffer != IntPtr.Zero)
                            {
                                // Length is in bytes of UTF-16, so it is halved to get chars; e.g.
                                // Length 22 gives an 11-char name. A record with a null buffer
                                // gets an empty name.
                                name = Marshal.PtrToStringUni(info.ImageName.Buffer, info.ImageName.Length / 2);
                            }
                            var process = new ProcessResult(processId, name, createTime);
                            processesById[processId] = process;
                            AddToNameIndex(process);
                            if (created == null) created = new List<ProcessResult>();
                            created.Add(process);
                        }
                    }
                    else
                    {
                        string name = string.Empty;
                        if (info.ImageName.Buffer != IntPtr.Zero)
                        {
                            name = Marshal.PtrToStringUni(info.ImageName.Buffer, info.ImageName.Length / 2);
                        }
                        var process = new ProcessResult(processId, name, createTime);
                        processesById[processId] = process;
                        AddToNameIndex(process);
                        if (created == null) created = new List<ProcessResult>();
                        created.Add(process);
                    }

                    if (info.NextEntryOffset == 0) break;
                    current += info.NextEntryOffset;
                }

                // Removals are collected first and applied afterwards because processesById cannot
                // be modified while it is being enumerated.
                removedProcessIds.Clear();
                foreach (var kvp in processesById)
                {
                    if (!seenProcessIds.Contains(kvp.Key))
                    {
                        removedProcessIds.Add(kvp.Key);
                    }
                }

                for (int i = 0; i < removedProcessIds.Count; i++)
                {
                    int pidToRemove = removedProcessIds[i];
                    ProcessResult processToRemove = processesById[pidToRemove];
                    processesById.Remove(pidToRemove);
                    RemoveFromNameIndex(processToRemove);

                    if (removed == null) removed = new List<ProcessResult>();
                    removed.Add(processToRemove);
                }
            }

            // All creations are raised before all removals, even for a reused PID. An exception
            // from a handler stops the remaining events for this refresh.
            if (created != null && ProcessCreated != null)
            {
                for (int j = 0; j < created.Count; j++)
                {
                    ProcessCreated(created[j]);
                }
            }

            if (removed != null && ProcessRemoved != null)
            {
                for (int k = 0; k < removed.Count; k++)
                {
                    ProcessRemoved(removed[k]);
                }
            }
        }

        /// <summary>
        /// 添加进程到名称索引
        /// </summary>
        private static void AddToNameIndex(ProcessResult process)
        {
            // The image name is normalised the same way lookups normalise their input, so a name
            // like "app.exe" is stored as "app" and searched for as "app".
            string key = NormalizeProcessName(process.ProcessName);
            if (!processesByName.TryGetValue(key, out List<ProcessResult> processes))
            {
                processes = new List<ProcessResult>();
                processesByName[key] = processes;
            }
            processes.Add(process);
        }

        /// <summary>
        /// 从名称索引中移除进程
        /// </summary>
        private static void RemoveFromNameIndex(ProcessResult process)
        {
            string key = NormalizeProcessName(process.ProcessName);
            if (processesByName.TryGetValue(key, out List<ProcessResult> processes))
            {
                // Iterating backwards keeps indexes valid while entries are removed, and it
                // removes every entry with this PID.
                for (int i = processes.Count - 1; i >= 0; i--)
                {
                    if (processes[i].ProcessId == process.ProcessId)
                    {
                        processes.RemoveAt(i);
                    }
                }

                // Empty lists are dropped, so the index never holds a name with no processes.
                if (processes.Count == 0)
                {
                    processesByName.Remove(key);
                }
            }
        }

        /// <summary>
        /// 规范化进程名（移除扩展名）
        /// </summary>
        private static string NormalizeProcessName(string processName)
        {
            try
            {
                if (string.IsNullOrEmpty(processName)) return string.Empty;
                return Path.GetFileNameWithoutExtension(processName);
            }
            catch
            {
                // If path parsing throws on invalid characters, the raw input is used as the key
                // instead.
                return processName;
            }
        }

        /// <summary>
        /// 确保缓冲区已分配
        /// </summary>
        private static void EnsureBuffer()
        {
            if (buffer == IntPtr.Zero)
            {
                buffer = Marshal.AllocHGlobal(bufferLength);
            }
        }

        /// <summary>
        /// 重新分配更大的缓冲区
        /// </summary>
        private static void ResizeBuffer(int length)
        {
            if (buffer != IntPtr.Zero)
            {
                Marshal.FreeHGlobal(buffer);
            }
            // The old contents are discarded, which is fine because the query is always retried
            // into the new buffer.
            buffer = Marshal.AllocHGlobal(length);
            bufferLength = length;
        }

        /// <summary>
        /// 清理资源的内部方法
        /// </summary>
        private static void ReleaseBuffer()
        {
            if (buffer != IntPtr.Zero)
            {
                Marshal.FreeHGlobal(buffer);
                buffer = IntPtr.Zero;
            }
        }

        #endregion
    }
}
