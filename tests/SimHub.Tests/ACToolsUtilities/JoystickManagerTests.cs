using System;
using System.Collections.Generic;
using ACToolsUtilities;
using SharpDX.DirectInput;
using Xunit;

namespace SimHub.Tests.ACToolsUtilities
{
    public class JoystickManagerTests
    {
        [Fact]
        public void PolledControllersReportPressedInputsUnderUniqueNamesUntilUnplugged()
        {
            // Two devices with the same instance name check that each still gets a distinct
            // prefix.
            var wheel = new DeviceInstance { InstanceGuid = Guid.NewGuid(), InstanceName = "G29 Racing Wheel" };
            var second = new DeviceInstance { InstanceGuid = Guid.NewGuid(), InstanceName = "G29 Racing Wheel" };
            wheel.State.Buttons[3] = true;
            // POV values are hundredths of a degree: 4500 is 45°, up-right, and 18000 on the
            // second hat is 180°, down.
            wheel.State.PointOfViewControllers[0] = 4500;
            second.State.PointOfViewControllers[1] = 18000;
            var settings = new List<JoystickSettings>();
            var manager = new JoystickManagerSlimDX(settings);
            // AttachedDevices is a shared static list, so every change to it is made under its
            // lock.
            lock (DirectInput.AttachedDevices)
            {
                DirectInput.AttachedDevices.Add(wheel);
                DirectInput.AttachedDevices.Add(second);
            }
            try
            {
                Assert.Equal(new[] { "G29_Racing_Wheel_B03", "G29_Racing_Wheel_HATUpRight", "G29_Racing_Wheel_1_HAT2Down" }, manager.GetState());
                // Spaces become underscores and the second device of the same name gets the suffix
                // _1.
                Assert.Equal(new[] { "G29_Racing_Wheel", "G29_Racing_Wheel_1" }, settings.ConvertAll(i => i.Name));
                Assert.True(settings[0].LastConnectedAt.HasValue);

                // A press and release between two polls still shows once.
                wheel.PendingUpdates.Add(new JoystickUpdate { Offset = JoystickOffset.Buttons0 + 7, Value = 128, Timestamp = 1 });
                wheel.PendingUpdates.Add(new JoystickUpdate { Offset = JoystickOffset.Buttons0 + 7, Value = 0, Timestamp = 2 });
                second.PendingUpdates.Add(new JoystickUpdate { Offset = JoystickOffset.X, Value = 1200, Timestamp = 1 });
                // The state is set as well as the buffered update, since both X readings are
                // expected to be 1200.
                second.State.X = 1200;
                Assert.Equal(new[] { "G29_Racing_Wheel_B07", "G29_Racing_Wheel_B03", "G29_Racing_Wheel_HATUpRight", "G29_Racing_Wheel_1_HAT2Down" }, manager.GetState());
                var secondDevice = manager.GetDevices()[1];
                Assert.Equal(1200, secondDevice.AxisValues["X"]());
                // Y was never moved, so its reader gives null rather than 0.
                Assert.Null(secondDevice.AxisValues["Y"]());

                settings[1].Enabled = false;
                lock (DirectInput.AttachedDevices)
                {
                    DirectInput.AttachedDevices.Remove(wheel);
                }
                // With one device disabled and the other unplugged, no inputs are left to report.
                Assert.Empty(manager.GetState());
                Assert.NotNull(manager.GetDevices()[0].LastError);
                Assert.Null(secondDevice.Joystick);
            }
            finally
            {
                // Both devices are removed in finally so a failed assertion does not leave them
                // attached for other tests.
                lock (DirectInput.AttachedDevices)
                {
                    DirectInput.AttachedDevices.Remove(wheel);
                    DirectInput.AttachedDevices.Remove(second);
                }
                manager.End();
            }
        }
    }
}
