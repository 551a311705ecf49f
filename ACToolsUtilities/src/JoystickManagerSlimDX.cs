/*
 * Polls DirectInput game controllers and turns their pressed buttons and hat directions into name
 * strings, such as a device name followed by _B03 or _HATUp. GetState drives everything. It
 * creates the DirectInput instance on first use, runs a throttled rescan of attached controllers,
 * and opens each enabled device within retry limits. It then polls each device and reads its
 * buttons and hats into the shared currentButtons list. A USB change notification or a read
 * failure only sets a redetect flag and timestamp, so the rescan runs in a later GetState call at
 * least five seconds after the request.
 */
using SharpDX.DirectInput;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using TaltaZa.Extensions;

namespace ACToolsUtilities
{
    public class JoystickManagerSlimDX
    {
        /// <summary>
        /// Raised after a rescan that added or removed devices, with a read-only view of the live
        /// device list.
        /// </summary>
        public event EventHandler<IList<JoystickDevice>> JoystickChanged;
        /// <summary>
        /// Raised each time Acquire opens a device, including reopening after an error.
        /// </summary>
        public event EventHandler<JoystickDevice> JoystickConnected;

        /// <summary>
        /// Starts true so the first GetState call runs detection; mustRedetectDate then holds
        /// DateTime.MinValue, so the five-second wait does not hold back that first scan.
        /// </summary>
        private bool mustRedetect = true;
        /// <summary>
        /// Time of the last detection request; DetectJoysticks waits until five seconds after it.
        /// </summary>
        private DateTime mustRedetectDate;
        /// <summary>
        /// Cleared and refilled on every GetState call; GetState removes repeated names before
        /// returning.
        /// </summary>
        private List<string> currentButtons = new List<string>(128);
        /// <summary>
        /// A lock on this list guards the places where entries are added, removed or cleared.
        /// </summary>
        private List<JoystickDevice> detectedDevices = new List<JoystickDevice>();

        /// <summary>
        /// Created by the first GetState call and disposed by End.
        /// </summary>
        private DirectInput directInput;
        /// <summary>
        /// The caller's settings list; GetDeviceSettings appends an entry for each controller
        /// instance GUID not found in it.
        /// </summary>
        private IList<JoystickSettings> joystickSettings;

        /// <summary>
        /// Subscribes to USB change notifications at once; End removes this handler again.
        /// </summary>
        public JoystickManagerSlimDX(IList<JoystickSettings> joystickSettings)
        {

            TaltaZa.USBChangeDetectorService.DevicesChanged += USBChangeDetectorService_DeviceChanged;
            this.joystickSettings = joystickSettings;
        }

        /// <summary>
        /// Unsubscribes first so no notification re-arms detection. It then disposes each open
        /// joystick and empties the list under its lock, and finally disposes DirectInput.
        /// </summary>
        public void End()
        {
            TaltaZa.USBChangeDetectorService.DevicesChanged -= USBChangeDetectorService_DeviceChanged;
            lock (detectedDevices)
            {
                foreach (JoystickDevice device in detectedDevices)
                {
                    device.Joystick?.Dispose();
                    device.Joystick = null;
                }
                detectedDevices.Clear();
            }
            directInput?.Dispose();
        }

        /// <summary>
        /// Returns a read-only wrapper over the live list, not a copy, so later detections show
        /// through it; the lock covers only creating the wrapper.
        /// </summary>
        public ReadOnlyCollection<JoystickDevice> GetDevices()
        {
            lock (detectedDevices)
            {
                return detectedDevices.AsReadOnly();
            }
        }

        /// <summary>
        /// Each device is acquired if needed, then polled; reads run only when no error is pending
        /// and a joystick is open. Returns the distinct control names active now: a device named
        /// Wheel with button 3 held and its hat at 9000 gives Wheel_B03 and Wheel_HATRight.
        /// </summary>
        public List<string> GetState()
        {
            if (directInput == null)
            {
                directInput = new DirectInput();
            }

            // Detection is throttled by the redetect flag and timestamp, so most calls return from
            // it at once.
            DetectJoysticks();
            currentButtons.Clear();

            foreach (var device in detectedDevices)
            {
                // Acquire may dispose the joystick of a disabled device, or leave it null while
                // backing off after an error, so the check below has to come after it.
                Acquire(device);
                if (!device.LastError.HasValue && device.Joystick != null)
                {
                    try
                    {
                        // ReadState must run before ReadButtons and ReadPovs, because both read
                        // the LastState and BufferedData it sets.
                        device.Joystick.Poll();
                        ReadState(device);
                        ReadButtons(device);
                        ReadPovs(device);
                    }
                    catch (Exception eX)
                    {
                        // A read failure is treated as a lost device. The error time makes Acquire
                        // wait six seconds before reopening, the joystick is dropped, and a rescan
                        // is requested so an unplugged controller gets removed; ErrorCount is not
                        // raised here.
                        SimHub.Logging.Current.Error($"JoystickManager : Error during reading of {device.Name} : device lost.");
                        SimHub.Logging.Current.Debug($"JoystickManager : Error during reading of {device.Name} {eX}");
                        device.LastError = DateTime.UtcNow;
                        device.Joystick?.Dispose();
                        device.Joystick = null;
                        TriggerDetection();
                    }
                }
            }

            // Distinct keeps the first occurrence of each name in its original order.
            return currentButtons.Distinct().ToList();
        }

        /// <summary>
        /// Opens a device only when it is enabled, has no joystick, its last error is more than six
        /// seconds old and ErrorCount is under six. A device that never failed has LastError null,
        /// which GetValueOrDefault turns into DateTime.MinValue, so the wait passes. Each failure
        /// raises ErrorCount, and only a rescan that adds or removes a device resets the counts.
        /// </summary>
        private void Acquire(JoystickDevice device)
        {
            // Disabling a device in its settings closes its handle on the next poll; re-enabling
            // it reopens the device on a later poll.
            if (!device.Settings.Enabled)
            {
                device.Joystick?.Dispose();
                device.Joystick = null;
                return;
            }

            if (device.Joystick == null)
            {
                // Example: a failure at 10:00:00 UTC blocks new attempts until after 10:00:06 UTC.
                if (device.LastError.GetValueOrDefault().AddSeconds(6) < DateTime.UtcNow)
                {
                    if (device.ErrorCount < 6)
                    {
                        try
                        {
                            AcquireCore(device);
                            SetAxisValues(device);
                            // Marks the device as XInput when its upper-cased interface path
                            // contains one of the four markers &IG_00# to &IG_03#; any other path,
                            // or a null path, gives false.
                            device.Settings.IsXinput = device.Properties.InterfacePath?.ToUpper()?.Contains("&IG_00#") == true
                                || device.Properties.InterfacePath?.ToUpper()?.Contains("&IG_01#") == true
                                || device.Properties.InterfacePath?.ToUpper()?.Contains("&IG_02#") == true
                                || device.Properties.InterfacePath?.ToUpper()?.Contains("&IG_03#") == true;

                            // Local time, unlike the UTC times used for error back-off.
                            device.Settings.LastConnectedAt = DateTime.Now;

                            // Raised inside the try, so an exception from a handler is counted as
                            // a connection failure and closes the device.
                            JoystickConnected?.Invoke(this, device);

                        }
                        catch (Exception eX)
                        {
                            device.LastError = DateTime.UtcNow;
                            device.ErrorCount++;
                            // Dispose is wrapped so that the joystick reference is cleared even
                            // when disposal throws.
                            try
                            {
                                device.Joystick?.Dispose();
                            }
                            finally
                            {
                                device.Joystick = null;
                            }

                            SimHub.Logging.Current.Error($"JoystickManager : Error during connection to {device.Name} {eX}");
                            if (device.ErrorCount >= 4)
                            {
                                SimHub.Logging.Current.Error($"JoystickManager : Error during connection to {device.Name}, controller connection failed 4 times in a row, connection attempts are now stopped");
}
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Opens the joystick on a worker task and waits at most five seconds, so a hanging open
        /// cannot stall polling longer than that. Errors inside the task are swallowed and show
        /// only as result false, which becomes a generic exception; a timeout throws its own
        /// exception. On success the device takes the joystick, its error state is reset and a
        /// first state is read. On any failure the half-opened joystick is disposed and the
        /// exception goes back to Acquire.
        /// </summary>
        private void AcquireCore(JoystickDevice device)
        {
            Joystick joystick = null;
            try
            {
                bool result = false;

                if (!Task.Run(async () =>
                {
                    try
                    {
                        // Properties are copied before configuration, so they are filled in even
                        // when acquiring fails later.
                        joystick = new Joystick(directInput, device.DeviceInstance.InstanceGuid);

                        device.Properties.VendorId = joystick.Properties.VendorId;
                        device.Properties.ProductId = joystick.Properties.ProductId;
                        device.Properties.InstanceName = device.DeviceInstance.InstanceName;
                        device.Properties.InstanceGuid = device.DeviceInstance.InstanceGuid;
                        device.Properties.InterfacePath = joystick.Properties.InterfacePath;

                        // Background, non-exclusive access with no window handle lets reading
                        // continue without focus and shares the device with other applications.
                        joystick.SetCooperativeLevel(IntPtr.Zero, CooperativeLevel.Background | CooperativeLevel.NonExclusive);
                        joystick.Properties.AxisMode = DeviceAxisMode.Absolute;
                        // The 128-entry buffer lets GetBufferedData return changes made between
                        // polls, so a short press between two polls is not lost.
                        joystick.Properties.BufferSize = 128;
                        joystick.Acquire();

                        result = true;

                    }
                    catch
                    {

                    }
                }).Wait(5000))
                {
                    throw new Exception("JoystickManager : Timeout during controller connection");
                }

                if (result)
                {
                    device.Joystick = joystick;
                    device.LastError = null;
                    device.ErrorCount = 0;

                    // Reads once right away so LastState is set before the axis readers or the
                    // button readers use it.
                    ReadState(device);
                }
                else
                {
                    throw new Exception("JoystickManager : Error during controller connection");
                }
            }
            catch
            {
                try
                {
                    joystick?.Dispose();
                }
                catch
                {

                }
                // Rethrows to Acquire, which records the failure time and count.
                throw;
            }

        }

        /// <summary>
        /// GetCurrentState gives the instant snapshot, and GetBufferedData returns the events since
        /// the last call. Events are applied oldest first, so AxisBufferedStates keeps the latest
        /// value for each offset.
        /// </summary>
        private void ReadState(JoystickDevice device)
        {
            device.LastState = device.Joystick.GetCurrentState();
            device.BufferedData = device.Joystick.GetBufferedData();
            foreach (var state in device.BufferedData.OrderBy(i => i.Timestamp))
            {
                device.AxisBufferedStates[state.Offset] = state.Value;
            }
        }

        /// <summary>
        /// Runs only when a redetect was requested and five seconds have passed since that request,
        /// so a burst of USB events leads to one rescan. The flag is cleared before scanning, so a
        /// failed scan is not retried until another request arrives. Devices with new instance
        /// GUIDs are added with their settings; vanished ones are disposed and removed.
        /// </summary>
        private void DetectJoysticks()
        {
            if (!mustRedetect)
                return;

            if (mustRedetectDate.AddSeconds(5) > DateTime.UtcNow)
                return;

            mustRedetect = false;

            var changed = false;
            try
            {
                SimHub.Logging.Current.Debug($"JoystickManager : Starting game controllers detection");

                var didevices = directInput.GetDevices(DeviceClass.GameControl, DeviceEnumerationFlags.AttachedOnly);
                // ToList fixes the set of new devices before the loop adds to detectedDevices,
                // which the Where filter reads.
                foreach (var i in didevices.Where(i => !detectedDevices.Any(j => j.DeviceInstance.InstanceGuid == i.InstanceGuid)).ToList())
                {
                    var device = new JoystickDevice();
                    device.DeviceInstance = i;

                    var settings = GetDeviceSettings(i, device);

                    device.Settings = settings;
                    device.Name = settings.Name;

                    lock (detectedDevices)
                    {
                        detectedDevices.Add(device);
                    }
                    changed = true;
                }

                // ToList is needed here because the loop removes from the same list it filters.
                foreach (var device in detectedDevices.Where(j => !didevices.Any(i => j.DeviceInstance.InstanceGuid == i.InstanceGuid)).ToList())
                {
                    lock (detectedDevices)
                    {
                        device.Joystick?.Dispose();
                        detectedDevices.Remove(device);
                    }

                    changed = true;
                }

                // Any change resets every ErrorCount, so devices that reached the retry limit get
                // fresh attempts after a plug or unplug.
                if (changed)
                {
                    foreach (var device in detectedDevices)
                    {
                        device.ErrorCount = 0;
                    }

                    if (detectedDevices.Any())
                    {
                        SimHub.Logging.Current.Info($"JoystickManager : Found {string.Join(", ", detectedDevices.Select(i => i.Name))}");
                    }
                    else
                    {
                        SimHub.Logging.Current.Info($"JoystickManager : End of detection");
                    }

                    // Passes a live read-only view of the list, not a snapshot.
                    JoystickChanged?.Invoke(this, detectedDevices.AsReadOnly());
                }
            }
            catch (Exception eX)
            {
                SimHub.Logging.Current.Error($"JoystickManager : Error during detection {eX}");
            }
        }

        /// <summary>
        /// Looks up saved settings by instance GUID. Otherwise it creates settings named after the
        /// instance name and adds them to the shared settings list. A name that clashes with a
        /// detected device gets a suffix _1, _2 and so on: two unsaved pads both named Pad become
        /// Pad and Pad_1.
        /// </summary>
        private JoystickSettings GetDeviceSettings(DeviceInstance deviceInstance, JoystickDevice item)
        {
            var deviceSettings = joystickSettings.FirstOrDefault(i => i.InstanceId == item.DeviceInstance.InstanceGuid);
            if (deviceSettings == null)
            {
                deviceSettings = new JoystickSettings() { Name = GetName(deviceInstance.InstanceName, 0), InstanceId = item.DeviceInstance.InstanceGuid };
                int idx = 1;
                while (detectedDevices.Any(i => i.Name == deviceSettings.Name))
                {
                    deviceSettings.Name = GetName(deviceInstance.InstanceName, idx);
                    idx++;
                }

                joystickSettings.Add(deviceSettings);
            }

            return deviceSettings;
        }

        private string GetName(string name, int idx)
        {
            // Removes null characters and turns spaces into underscores, so My Pad with index 2
            // gives My_Pad_2, and index 0 gives My_Pad.
            name = name.Replace("\0", "").Replace(" ", "_");
            if (idx == 0)
            {
                return name;
            }

            return $"{name}_{idx}";
        }

        /// <summary>
        /// Joins button presses from the buffered events with the buttons held in the current
        /// snapshot, so a press released between polls still appears. Buffered offsets become
        /// button indexes by subtracting Buttons0, and the HashSet drops duplicates. Names use at
        /// least two digits: button 5 gives Name_B05 and button 100 gives Name_B100.
        /// </summary>
        private void ReadButtons(JoystickDevice j)
        {
            var buttons = new HashSet<int>();
            buttons.AddAll(
                j.BufferedData.Where(i => i.Offset >= JoystickOffset.Buttons0 && i.Offset <= JoystickOffset.Buttons127 && i.Value > 0)
                .Select(i => i.Offset - JoystickOffset.Buttons0)
                );

            var lastState = j.LastState.Buttons;
            for (int i = 0; i < lastState.Length; i++)
            {
                if (lastState[i])
                {
                    buttons.Add(i);
                }
            }

            foreach (var button in buttons)
            {
                currentButtons.Add($"{j.Name}_B{button:00}");
            }
        }

        /// <summary>
        /// Hat values are in hundredths of a degree, with -1 meaning centred; dividing by 100 gives
        /// degrees, and only exact multiples of 45 produce a name. The first hat carries no number
        /// and later hats are numbered from 2, so hat index 1 at 27000 gives Name_HAT2Left. Any
        /// other angle adds nothing.
        /// </summary>
        private void ReadPovs(JoystickDevice j)
        {
            var state = j.LastState;
            for (int i = 0; i < state.PointOfViewControllers.Length; i++)
            {
                var pov = state.PointOfViewControllers[i];
                if (pov != -1)
                {
                    var prefix = j.Name + "_HAT";
                    if (i > 0)
                    {
                        prefix = j.Name + "_HAT" + (i + 1);
                    }

                    var dir = pov / 100;
                    if (dir == 0)
                    {
                        currentButtons.Add(prefix + "Up");
                    }

                    if (dir == 45)
                    {
                        currentButtons.Add(prefix + "UpRight");
                    }

                    if (dir == 90)
                    {
                        currentButtons.Add(prefix + "Right");
                    }

                    if (dir == 135)
                    {
                        currentButtons.Add(prefix + "DownRight");
                    }

                    if (dir == 180)
                    {
                        currentButtons.Add(prefix + "Down");
                    }

                    if (dir == 225)
                    {
                        currentButtons.Add(prefix + "DownLeft");
                    }

                    if (dir == 270)
                    {
                        currentButtons.Add(prefix + "Left");
                    }

                    if (dir == 315)
                    {
                        currentButtons.Add(prefix + "UpLeft");
                    }
                }
            }
        }

        /// <summary>
        /// Registers readers that compute each axis from LastState only when invoked, so they see
        /// the latest poll. Each one passes its value and JoystickOffset to the device's GetValue,
        /// and reacquiring overwrites the same keys.
        /// </summary>
        private void SetAxisValues(JoystickDevice j)
        {
            j.AxisValues["X"] = () => j.GetValue(j.LastState.X, JoystickOffset.X);
            j.AxisValues["Y"] = () => j.GetValue(j.LastState.Y, JoystickOffset.Y);
            j.AxisValues["Z"] = () => j.GetValue(j.LastState.Z, JoystickOffset.Z);
            j.AxisValues["RX"] = () => j.GetValue(j.LastState.RotationX, JoystickOffset.RotationX);
            j.AxisValues["RY"] = () => j.GetValue(j.LastState.RotationY, JoystickOffset.RotationY);
            j.AxisValues["RZ"] = () => j.GetValue(j.LastState.RotationZ, JoystickOffset.RotationZ);
            j.AxisValues["Slider0"] = () => j.GetValue(j.LastState.Sliders[0], JoystickOffset.Sliders0);
            j.AxisValues["Slider1"] = () => j.GetValue(j.LastState.Sliders[1], JoystickOffset.Sliders1);
            j.AxisValues["AccelerationSlider0"] = () => j.GetValue(j.LastState.AccelerationSliders[0], JoystickOffset.AccelerationSliders0);
            j.AxisValues["AccelerationSlider1"] = () => j.GetValue(j.LastState.AccelerationSliders[1], JoystickOffset.AccelerationSliders1);
            j.AxisValues["VelocitySlider0"] = () => j.GetValue(j.LastState.VelocitySliders[0], JoystickOffset.VelocitySliders0);
            j.AxisValues["VelocitySlider1"] = () => j.GetValue(j.LastState.VelocitySliders[1], JoystickOffset.VelocitySliders1);
            j.AxisValues["ForceSliders0"] = () => j.GetValue(j.LastState.ForceSliders[0], JoystickOffset.ForceSliders0);
            j.AxisValues["ForceSliders1"] = () => j.GetValue(j.LastState.ForceSliders[1], JoystickOffset.ForceSliders1);
            j.AxisValues["AccelerationX"] = () => j.GetValue(j.LastState.AccelerationX, JoystickOffset.AccelerationX);
            j.AxisValues["AccelerationY"] = () => j.GetValue(j.LastState.AccelerationY, JoystickOffset.AccelerationY);
            j.AxisValues["AccelerationZ"] = () => j.GetValue(j.LastState.AccelerationZ, JoystickOffset.AccelerationZ);
            j.AxisValues["AngularVelocityX"] = () => j.GetValue(j.LastState.AngularVelocityX, JoystickOffset.AngularVelocityX);
            j.AxisValues["AngularVelocityY"] = () => j.GetValue(j.LastState.AngularVelocityY, JoystickOffset.AngularVelocityY);
            j.AxisValues["AngularVelocityZ"] = () => j.GetValue(j.LastState.AngularVelocityZ, JoystickOffset.AngularVelocityZ);
            j.AxisValues["AngularAccelerationX"] = () => j.GetValue(j.LastState.AngularAccelerationX, JoystickOffset.AngularAccelerationX);
            j.AxisValues["AngularAccelerationY"] = () => j.GetValue(j.LastState.AngularAccelerationY, JoystickOffset.AngularAccelerationY);
            j.AxisValues["AngularAccelerationZ"] = () => j.GetValue(j.LastState.AngularAccelerationZ, JoystickOffset.AngularAccelerationZ);
            j.AxisValues["ForceX"] = () => j.GetValue(j.LastState.ForceX, JoystickOffset.ForceX);
            j.AxisValues["ForceY"] = () => j.GetValue(j.LastState.ForceY, JoystickOffset.ForceY);
            j.AxisValues["ForceZ"] = () => j.GetValue(j.LastState.ForceZ, JoystickOffset.ForceZ);
            j.AxisValues["TorqueX"] = () => j.GetValue(j.LastState.TorqueX, JoystickOffset.TorqueX);
            j.AxisValues["TorqueY"] = () => j.GetValue(j.LastState.TorqueY, JoystickOffset.TorqueY);
            j.AxisValues["TorqueZ"] = () => j.GetValue(j.LastState.TorqueZ, JoystickOffset.TorqueZ);

        }

        /// <summary>
        /// Only sets the flag and the timestamp; the rescan itself happens in a later GetState
        /// call.
        /// </summary>
        private void TriggerDetection()
        {
            this.mustRedetectDate = DateTime.UtcNow;
            this.mustRedetect = true;
        }

        /// <summary>
        /// Each USB change restarts the five-second wait, so the rescan runs once the changes
        /// settle.
        /// </summary>
        private void USBChangeDetectorService_DeviceChanged(object sender, EventArgs e)
        {
            TriggerDetection();
        }
    }
}
