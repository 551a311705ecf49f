using System.Runtime.InteropServices;
using System.Text;

namespace PCarsSharedMemory
{
    // Types that the Project CARS 2 / 3 and Automobilista 2 shared memory ("$pcars2$", the games'
    // published SharedMemory.h layout, natural alignment) share.

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
    public struct PCarsString64
    {
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
        public string value;
    }

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
    public struct PCarsTyreCompoundStruct
    {
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 40)]
        public string value;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct PCarsVector3
    {
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
        public float[] value;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct PCars2ParticipantInfo
    {
        [MarshalAs(UnmanagedType.U1)]
        public bool mIsActive;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)]
        public byte[] mName;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
        public float[] mWorldPosition;
        public float mCurrentLapDistance;
        public uint mRacePosition;
        public uint mLapsCompleted;
        public uint mCurrentLap;
        public int mCurrentSector;

        public string GetName()
        {
            return PC2Helper.getNameFromBytes(mName);
        }
    }

    public static class PC2Helper
    {
        /// <summary>
        /// Names are NUL-padded UTF-8 buffers; the text stops at the first NUL. Null gives "".
        /// </summary>
        public static string getNameFromBytes(byte[] name)
        {
            if (name == null)
                return "";
            return Encoding.UTF8.GetString(name).Split('\0')[0];
        }
    }
}
