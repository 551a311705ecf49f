// Stand-in for SharpDX.DirectInput (the managed DirectInput wrapper): the members that ACToolsUtilities'
// JoystickManagerSlimDX calls. No DirectInput is behind it, so it enumerates no game controller; a test
// stands in for a plugged controller by adding a DeviceInstance to DirectInput.AttachedDevices and setting
// its State and PendingUpdates. The offsets follow DirectInput's extended joystick state layout.
using System;
using System.Collections.Generic;
using System.Linq;

namespace SharpDX.DirectInput
{
    public enum DeviceClass
    {
        All = 0,
        GameControl = 4,
    }

    [Flags]
    public enum DeviceEnumerationFlags
    {
        AttachedOnly = 1,
    }

    [Flags]
    public enum CooperativeLevel
    {
        NonExclusive = 2,
        Background = 8,
    }

    public enum DeviceAxisMode
    {
        Absolute = 1,
    }

    /// <summary>
    /// Byte offset of each input in the joystick state; the 128 buttons are one byte each, so a
    /// button's number is its offset minus Buttons0.
    /// </summary>
    public enum JoystickOffset
    {
        X = 0, Y = 4, Z = 8, RotationX = 12, RotationY = 16, RotationZ = 20, Sliders0 = 24, Sliders1 = 28,
        Buttons0 = 48, Buttons127 = 175,
        AngularVelocityX = 188, AngularVelocityY = 192, AngularVelocityZ = 196,
        VelocitySliders0 = 200, VelocitySliders1 = 204,
        AccelerationX = 208, AccelerationY = 212, AccelerationZ = 216,
        AngularAccelerationX = 220, AngularAccelerationY = 224, AngularAccelerationZ = 228,
        AccelerationSliders0 = 232, AccelerationSliders1 = 236,
        ForceX = 240, ForceY = 244, ForceZ = 248,
        TorqueX = 252, TorqueY = 256, TorqueZ = 260,
        ForceSliders0 = 264, ForceSliders1 = 268,
    }

    /// <summary>
    /// An attached device as enumeration reports it. State and PendingUpdates are what the device
    /// would report when polled (set by whoever stands in for the device).
    /// </summary>
    public class DeviceInstance
    {
        public Guid InstanceGuid { get; set; }

        public string InstanceName { get; set; }

        public DeviceClass DeviceClass { get; set; } = DeviceClass.GameControl;

        public int VendorId { get; set; }

        public int ProductId { get; set; }

        public string InterfacePath { get; set; }

        public JoystickState State { get; set; } = new JoystickState();

        public List<JoystickUpdate> PendingUpdates { get; } = new List<JoystickUpdate>();
    }

    public class DirectInput : IDisposable
    {
        /// <summary>
        /// The devices this stand-in sees as plugged in: none unless a test adds one.
        /// </summary>
        public static List<DeviceInstance> AttachedDevices { get; } = new List<DeviceInstance>();

        internal bool IsDisposed { get; private set; }

        public IList<DeviceInstance> GetDevices(DeviceClass deviceClass, DeviceEnumerationFlags flags)
        {
            if (IsDisposed)
            {
                throw new ObjectDisposedException(nameof(DirectInput));
            }
            lock (AttachedDevices)
            {
                return AttachedDevices.Where(i => deviceClass == DeviceClass.All || i.DeviceClass == deviceClass).ToList();
            }
        }

        internal static DeviceInstance Find(Guid instanceGuid)
        {
            lock (AttachedDevices)
            {
                return AttachedDevices.FirstOrDefault(i => i.InstanceGuid == instanceGuid);
            }
        }

        public void Dispose()
        {
            IsDisposed = true;
        }
    }

    public class JoystickProperties
    {
        internal JoystickProperties(DeviceInstance device)
        {
            VendorId = device.VendorId;
            ProductId = device.ProductId;
            InterfacePath = device.InterfacePath;
        }

        public int VendorId { get; }

        public int ProductId { get; }

        public string InterfacePath { get; }

        public DeviceAxisMode AxisMode { get; set; }

        public int BufferSize { get; set; }
    }

    /// <summary>
    /// A game controller opened by instance: it must be attached to open, acquired to be read, and
    /// reading it fails once it is unplugged.
    /// </summary>
    public class Joystick : IDisposable
    {
        readonly DeviceInstance device;
        bool acquired;
        bool disposed;

        public Joystick(DirectInput directInput, Guid instanceGuid)
        {
            if (directInput == null || directInput.IsDisposed)
            {
                throw new ArgumentException("DirectInput is not available", nameof(directInput));
            }
            device = DirectInput.Find(instanceGuid) ?? throw new InvalidOperationException("Device not registered: " + instanceGuid);
            Properties = new JoystickProperties(device);
        }

        public JoystickProperties Properties { get; }

        public CooperativeLevel CooperativeLevel { get; private set; }

        public void SetCooperativeLevel(IntPtr windowHandle, CooperativeLevel level)
        {
            CooperativeLevel = level;
        }

        public void Acquire()
        {
            CheckAttached();
            acquired = true;
        }

        public void Poll()
        {
            CheckReadable();
        }

        public JoystickState GetCurrentState()
        {
            CheckReadable();
            return device.State.Clone();
        }

        /// <summary>
        /// The changes since the last read, oldest first, at most BufferSize of them (the oldest
        /// beyond that are lost, as in an overflowing device buffer).
        /// </summary>
        public JoystickUpdate[] GetBufferedData()
        {
            CheckReadable();
            lock (device.PendingUpdates)
            {
                var updates = device.PendingUpdates.Skip(Math.Max(0, device.PendingUpdates.Count - Properties.BufferSize)).ToArray();
                device.PendingUpdates.Clear();
                return updates;
            }
        }

        void CheckAttached()
        {
            if (disposed)
            {
                throw new ObjectDisposedException(nameof(Joystick));
            }
            if (DirectInput.Find(device.InstanceGuid) == null)
            {
                throw new InvalidOperationException("Input lost: the device is not attached");
            }
        }

        void CheckReadable()
        {
            CheckAttached();
            if (!acquired)
            {
                throw new InvalidOperationException("The device is not acquired");
            }
        }

        public void Dispose()
        {
            acquired = false;
            disposed = true;
        }
    }

    public class JoystickState
    {
        public int X { get; set; }
        public int Y { get; set; }
        public int Z { get; set; }
        public int RotationX { get; set; }
        public int RotationY { get; set; }
        public int RotationZ { get; set; }
        public int[] Sliders { get; private set; } = new int[2];
        public int[] PointOfViewControllers { get; private set; } = new[] { -1, -1, -1, -1 };
        public bool[] Buttons { get; private set; } = new bool[128];
        public int AngularVelocityX { get; set; }
        public int AngularVelocityY { get; set; }
        public int AngularVelocityZ { get; set; }
        public int[] VelocitySliders { get; private set; } = new int[2];
        public int AccelerationX { get; set; }
        public int AccelerationY { get; set; }
        public int AccelerationZ { get; set; }
        public int AngularAccelerationX { get; set; }
        public int AngularAccelerationY { get; set; }
        public int AngularAccelerationZ { get; set; }
        public int[] AccelerationSliders { get; private set; } = new int[2];
        public int ForceX { get; set; }
        public int ForceY { get; set; }
        public int ForceZ { get; set; }
        public int TorqueX { get; set; }
        public int TorqueY { get; set; }
        public int TorqueZ { get; set; }
        public int[] ForceSliders { get; private set; } = new int[2];

        internal JoystickState Clone()
        {
            var copy = (JoystickState)MemberwiseClone();
            copy.Sliders = (int[])Sliders.Clone();
            copy.PointOfViewControllers = (int[])PointOfViewControllers.Clone();
            copy.Buttons = (bool[])Buttons.Clone();
            copy.VelocitySliders = (int[])VelocitySliders.Clone();
            copy.AccelerationSliders = (int[])AccelerationSliders.Clone();
            copy.ForceSliders = (int[])ForceSliders.Clone();
            return copy;
        }
    }

    /// <summary>
    /// One buffered change: which input, its new value (for a button, 128 pressed and 0 released)
    /// and when, in milliseconds.
    /// </summary>
    public struct JoystickUpdate
    {
        public JoystickOffset Offset { get; set; }

        public int Value { get; set; }

        public int Timestamp { get; set; }
    }
}
