using System;
using System.Collections.Generic;
using SharpDX.DirectInput;

namespace ACToolsUtilities
{
    /// <summary>
    /// A game controller found by JoystickManagerSlimDX: the enumerated instance, its saved settings,
    /// the opened joystick (null while not connected), the connection retry state and the last read.
    /// </summary>
    public class JoystickDevice
    {
        public string Name { get; set; }

        public DeviceInstance DeviceInstance { get; set; }

        public JoystickSettings Settings { get; set; }

        public Joystick Joystick { get; set; }

        public JoystickDeviceProperties Properties { get; } = new JoystickDeviceProperties();

        /// <summary>
        /// When the last connection or read failed (UTC); null once connected.
        /// </summary>
        public DateTime? LastError { get; set; }

        /// <summary>
        /// Consecutive failed connection attempts.
        /// </summary>
        public int ErrorCount { get; set; }

        public JoystickState LastState { get; set; }

        public JoystickUpdate[] BufferedData { get; set; }

        /// <summary>
        /// Newest buffered value per input that has reported a change since the device connected.
        /// </summary>
        public Dictionary<JoystickOffset, int> AxisBufferedStates { get; } = new Dictionary<JoystickOffset, int>();

        /// <summary>
        /// Readers of each axis by name ("X", "RZ", "Slider0"…), set once the device connects.
        /// </summary>
        public Dictionary<string, Func<int?>> AxisValues { get; } = new Dictionary<string, Func<int?>>();

        /// <summary>
        /// The axis value from the last state, or null while the axis has never reported a change
        /// (an axis the device lacks, or one not moved yet).
        /// </summary>
        public int? GetValue(int value, JoystickOffset offset)
        {
            if (!AxisBufferedStates.ContainsKey(offset))
            {
                return null;
            }

            return value;
        }
    }

    /// <summary>
    /// What the opened joystick tells about the device.
    /// </summary>
    public class JoystickDeviceProperties
    {
        public int VendorId { get; set; }

        public int ProductId { get; set; }

        public string InstanceName { get; set; }

        public Guid InstanceGuid { get; set; }

        public string InterfacePath { get; set; }
    }
}
