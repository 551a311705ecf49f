// Stand-in for vJoyInterfaceWrap's vJoy class (outside library, not served; the vJoy driver is a device): a plain
// in-process virtual joystick so the feeder runs. Devices 1 to 16 exist, start free, have the X, Y and Z axes
// (0 to 32767) and keep the axis values they are set to.
// The control remapper's output also presses their 128 buttons.
using System.Collections.Generic;

namespace vJoyInterfaceWrap
{
    public enum VjdStat
    {
        VJD_STAT_OWN,
        VJD_STAT_FREE,
        VJD_STAT_BUSY,
        VJD_STAT_MISS,
        VJD_STAT_UNKN
    }

    public enum HID_USAGES
    {
        HID_USAGE_X = 0x30,
        HID_USAGE_Y = 0x31,
        HID_USAGE_Z = 0x32,
        HID_USAGE_RX = 0x33,
        HID_USAGE_RY = 0x34,
        HID_USAGE_RZ = 0x35,
        HID_USAGE_WHL = 0x38
    }

    public class vJoy
    {
        private const long AxisMax = 32767;

        /// <summary>
        /// The virtual devices of the process: owner and axis values of each acquired id.
        /// </summary>
        internal static readonly Dictionary<uint, Dictionary<HID_USAGES, int>> Acquired = new Dictionary<uint, Dictionary<HID_USAGES, int>>();

        /// <summary>
        /// The buttons held down on each acquired id (1-based button numbers).
        /// </summary>
        internal static readonly Dictionary<uint, HashSet<uint>> Buttons = new Dictionary<uint, HashSet<uint>>();

        public struct JoystickState
        {
        }

        /// <summary>
        /// The driver version; this in-process device answers as version 2.1.9 (0x219).
        /// </summary>
        public short GetvJoyVersion()
        {
            return 0x219;
        }

        public bool isVJDExists(uint rID)
        {
            return rID >= 1 && rID <= 16;
        }

        /// <summary>
        /// Each device has 128 buttons.
        /// </summary>
        public int GetVJDButtonNumber(uint rID)
        {
            return isVJDExists(rID) ? 128 : 0;
        }

        public void RelinquishVJD(uint rID)
        {
            lock (Acquired)
            {
                Acquired.Remove(rID);
                Buttons.Remove(rID);
            }
        }

        /// <summary>
        /// Presses or releases a button (1 to 128) of an owned device; false when it is not owned.
        /// </summary>
        public bool SetBtn(bool Value, uint rID, uint nBtn)
        {
            lock (Acquired)
            {
                if (!Acquired.ContainsKey(rID) || nBtn < 1 || nBtn > 128) return false;
                if (!Buttons.TryGetValue(rID, out var held)) Buttons[rID] = held = new HashSet<uint>();
                if (Value) held.Add(nBtn); else held.Remove(nBtn);
                return true;
            }
        }

        public bool vJoyEnabled()
        {
            return true;
        }

        public VjdStat GetVJDStatus(uint rID)
        {
            if (rID < 1 || rID > 16) return VjdStat.VJD_STAT_MISS;
            lock (Acquired)
            {
                return Acquired.ContainsKey(rID) ? VjdStat.VJD_STAT_OWN : VjdStat.VJD_STAT_FREE;
            }
        }

        public bool AcquireVJD(uint rID)
        {
            if (GetVJDStatus(rID) != VjdStat.VJD_STAT_FREE) return false;
            lock (Acquired)
            {
                Acquired[rID] = new Dictionary<HID_USAGES, int>();
            }
            return true;
        }

        public bool GetVJDAxisExist(uint rID, HID_USAGES Axis)
        {
            return GetVJDStatus(rID) != VjdStat.VJD_STAT_MISS && (Axis == HID_USAGES.HID_USAGE_X || Axis == HID_USAGES.HID_USAGE_Y || Axis == HID_USAGES.HID_USAGE_Z);
        }

        public bool GetVJDAxisMax(uint rID, HID_USAGES Axis, ref long Max)
        {
            if (!GetVJDAxisExist(rID, Axis)) return false;
            Max = AxisMax;
            return true;
        }

        /// <summary>
        /// Puts every axis of every owned device back to 0.
        /// </summary>
        public void ResetAll()
        {
            lock (Acquired)
            {
                foreach (var axes in Acquired.Values) axes.Clear();
                foreach (var held in Buttons.Values) held.Clear();
            }
        }

        /// <summary>
        /// Sets an axis of an owned device; false when the device is not owned or has no such axis.
        /// </summary>
        public bool SetAxis(int Value, uint rID, HID_USAGES Axis)
        {
            lock (Acquired)
            {
                if (!Acquired.TryGetValue(rID, out var axes) || !GetVJDAxisExist(rID, Axis)) return false;
                axes[Axis] = Value;
                return true;
            }
        }
    }
}
