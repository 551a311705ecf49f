using System;
using System.Runtime.InteropServices;
using System.Text;

namespace TaltaZa
{
    /// <summary>
    /// 进程信息类
    /// </summary>
    public class ProcessInfos
    {
        /// <summary>
        /// PROCESS_QUERY_LIMITED_INFORMATION is enough for QueryFullProcessImageName and can be
        /// granted for processes where a fuller access right would be refused.
        /// </summary>
        private const int ProcessQueryLimitedInformation = 0x1000;
        // QueryLimitedInformation权限

        /// <summary>
        /// 打开进程
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Auto)]
        private static extern IntPtr OpenProcess(int desiredAccess, bool inheritHandle, int processId);

        /// <summary>
        /// 查询进程完整路径
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Auto)]
        private static extern bool QueryFullProcessImageName(IntPtr processHandle, int flags, StringBuilder exeName, ref int size);

        /// <summary>
        /// 关闭进程句柄
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool CloseHandle(IntPtr handle);

        /// <summary>
        /// 获取指定进程的完整路径
        /// </summary>
        public static string GetProcessPath(int processId)
        {
            // Returns null when the process cannot be opened, for example because it has exited or
            // access is denied.
            IntPtr processHandle = OpenProcess(ProcessQueryLimitedInformation, false, processId);
            if (processHandle == IntPtr.Zero)
                return null;

            try
            {
                var path = new StringBuilder(1024);
                // size goes in as the buffer capacity in chars and comes back as the path length.
                // Paths longer than 1024 chars make the call fail, and the method returns null.
                int size = path.Capacity;

                if (QueryFullProcessImageName(processHandle, 0, path, ref size))
                {
                    return path.ToString();
                }
            }
            finally
            {
                // The handle is closed on every path after a successful open, including when the
                // query fails.
                CloseHandle(processHandle);
            }

            return null;
        }
    }
}
