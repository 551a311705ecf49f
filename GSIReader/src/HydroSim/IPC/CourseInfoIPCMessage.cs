using System;
using System.Runtime.InteropServices;

namespace HydroSim.IPC
{
    /// <summary>
    /// The course: its id, display name, layout and length in miles, with its sectors, of which
    /// the first sectorCount are valid.
    /// </summary>
    [Serializable]
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 1)]
    public struct CourseInfoIPCMessage
    {
        public const int MaxSectors = 64;

        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
        public string course;

        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
        public string courseName;

        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
        public string layout;

        public float courseLength;

        public int sectorCount;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = MaxSectors)]
        public CourseSectorIPC[] sectors;
    }
}
