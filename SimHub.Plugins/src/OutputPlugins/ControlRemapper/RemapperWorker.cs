// Written for the control remapper: the loop that reads the source controllers, turns
// their inputs into roles and drives the outputs; no file declared it. Built from its callers
// (ControllerSourceMapping, RemapperSettingsUI, the overlay window, ControlMapperPlugin) and the
// helpers it joins: SharpHelper (acquiring), MappingHelper (FN keys and press types), AxisHelper,
// VariantHelper, RemapperVJoyOutput, SimHubControllerRemapperBridgeOutput and KeyboardOutput.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using SharpDX.DirectInput;
using SimHub.Plugins.OutputPlugins.ControlRemapper.Helpers;
using SimHub.Plugins.OutputPlugins.ControlRemapper.Models;
using SimHub.Plugins.OutputPlugins.ControlRemapper.Variants;
using TaltaZa.Extensions;

namespace SimHub.Plugins.OutputPlugins.ControlRemapper
{
    /// <summary>
    /// One pass (Process) reads every enabled source controller, computes the active roles (from
    /// the inputs and from the roles started by the plugin) and the axis values by role, then sets
    /// the output mapping and sends it to the chosen output. The thread started by Start runs a pass
    /// every 5 ms and refreshes the screens every 100 ms.
    /// </summary>
    public class RemapperWorker : IDisposable
    {
        private readonly ControlMapperPluginSettings settings;
        /// <summary>
        /// The three delegates are called on every pass, from the thread that runs Process. The
        /// role and axis getters must never return null, or the pass throws and is only logged.
        /// </summary>
        private readonly Func<ICollection<string>> startedRoles;
        private readonly Func<IDictionary<string, double>> startedAxisRoles;
        private readonly Action<string, bool> roleChanged;
        private readonly VariantHelper variants;
        private DirectInput directInput = new DirectInput();
        private RemapperVJoyOutput vJoyOutput;
        private SimHubControllerRemapperBridgeOutput bridgeOutput;
        private KeyboardOutput keyboardOutput = new KeyboardOutput();
        /// <summary>
        /// This set is replaced each pass, never changed in place. ActiveRoles readers on other
        /// threads therefore always see one whole pass.
        /// </summary>
        private HashSet<string> lastRoles = new HashSet<string>();
        /// <summary>
        /// Volatile because it is set from settings and variant events on other threads and read by
        /// the worker loop.
        /// </summary>
        private volatile bool controllerListChanged = true;
        private Thread thread;
        private volatile bool running;
        private DateTime lastUIUpdate;

        public event EventHandler OnUpdateUI;

        /// <param name="startedRoles">roles started from outside (plugin actions, Stream Deck, web)</param>
        /// <param name="startedAxisRoles">axis roles started from outside, with their value (0..1)</param>
        /// <param name="roleChanged">told of each role that starts (true) or stops (false)</param>
        public RemapperWorker(ControlMapperPluginSettings settings, Func<ICollection<string>> startedRoles, Func<IDictionary<string, double>> startedAxisRoles, Action<string, bool> roleChanged)
        {
            this.settings = settings;
            this.startedRoles = startedRoles;
            this.startedAxisRoles = startedAxisRoles;
            this.roleChanged = roleChanged;
            variants = new VariantHelper(settings);
            // Both events only raise a flag, so the devices are enumerated again on the worker
            // thread at its next pass, not on the thread of the event.
            variants.VariantChanged += (s, e) => UpdateControllerList();
            settings.OnUpdateControllerList += (s, e) => UpdateControllerList();
        }

        /// <summary>
        /// The roles active after the last pass.
        /// </summary>
        public IReadOnlyCollection<string> ActiveRoles => lastRoles;

        /// <summary>
        /// Asks the next pass to enumerate the controllers again.
        /// </summary>
        public void UpdateControllerList()
        {
            controllerListChanged = true;
        }

        public void Start()
        {
            variants.Start();
            running = true;
            thread = new Thread(() =>
            {
                while (running)
                {
                    try
                    {
                        // A pass that throws is logged and the loop goes on. A fault that repeats
                        // is therefore logged about every 5 ms.
                        Process();
                    }
                    catch (Exception ex)
                    {
                        Logging.Current.Error("Control mapper: " + ex);
                    }
                    // The sleep comes on top of the pass time, so the loop runs at most about 200
                    // passes per second.
                    Thread.Sleep(5);
                }
            }) { IsBackground = true, Name = "Control mapper" };
            thread.Start();
        }

        /// <summary>
        /// Lists the attached game controllers: the mappings of attached ones become available,
        /// and the ones without a mapping are offered as unmapped.
        /// </summary>
        private void RefreshControllers()
        {
            // Cleared before enumerating, so a change asked for during enumeration is not lost and
            // triggers one more refresh.
            controllerListChanged = false;
            var devices = directInput.GetDevices(DeviceClass.GameControl, DeviceEnumerationFlags.AttachedOnly);
            var available = new List<ControllerDescription>();
            foreach (var device in devices)
            {
                var description = new ControllerDescription
                {
                    ControllerName = device.InstanceName,
                    ControllerID = device.InstanceGuid,
                    VendorID = device.VendorId,
                    ProductId = device.ProductId,
                    InterfacePath = device.InterfacePath,
                    Variant = variants.GetVariant(device.VendorId, device.ProductId)
                };
                // Only a device reporting exactly this vendor and product id pair gets VJoyId. It
                // counts as SimHub driven only while the output mode is VJoy.
                if (device.VendorId == 0x1234 && device.ProductId == 0xbead)
                {
                    description.VJoyId = settings.VJoyMapping.TargetVJoyId;
                    description.IsVJoySimHubDriven = settings.OutputMode == OutputMode.VJoy;
                }
                // The device fed by the VJoy output is kept off the source list unless
                // AllowVJOYAsAsource is set.
                if (description.IsVJoySimHubDriven && !settings.AllowVJOYAsAsource)
                    continue;
                available.Add(description);
            }

            foreach (var mapping in settings.ControllerMappings)
            {
                mapping.RemapperWorker = this;
                // The instance GUID is tried first. The vendor and product match is a fallback
                // only with MatchControllerOnPIDVID, and among identical devices the first one
                // enumerated wins.
                var found = available.FirstOrDefault(d => d.ControllerID == mapping.ControllerDescription.ControllerID)
                    ?? (mapping.MatchControllerOnPIDVID ? available.FirstOrDefault(d => d.VendorID == mapping.ControllerDescription.VendorID && d.ProductId == mapping.ControllerDescription.ProductId) : null);
                // Also true when no attached device has this pair, since the count is then 0.
                mapping.IsUniquePIDVID = available.Count(d => d.VendorID == mapping.ControllerDescription.VendorID && d.ProductId == mapping.ControllerDescription.ProductId) <= 1;
                mapping.Detected = found != null;
                mapping.ControllerState.Available = found != null;
                if (found != null && found.ControllerID != mapping.ControllerDescription.ControllerID)
                {
                    // Matched on the vendor and product ids: follows the device's new instance.
                    mapping.ControllerDescription.ControllerID = found.ControllerID;
                }
            }

            settings.AvailableControllers.Clear();
            settings.AvailableControllers.AddAll(available);
            settings.UnmappedControllers.Clear();
            // A mapping with no ControllerDescription never claims a device, so that device stays
            // unmapped.
            settings.UnmappedControllers.AddAll(available.Where(d => !settings.ControllerMappings.Any(m => m.ControllerDescription?.ControllerID == d.ControllerID)));
        }

        /// <summary>
        /// One pass: read the controllers, compute the roles, drive the outputs.
        /// </summary>
        internal void Process()
        {
            if (controllerListChanged)
                RefreshControllers();

            // The started roles seed the pass. They are copied so that adding the inputs' roles
            // never changes the caller's collections.
            var roles = new HashSet<string>(startedRoles());
            var axisRoles = new Dictionary<string, double>(startedAxisRoles());

            // A copy is iterated so the mapping list can change while the mappings are processed.
            foreach (var mapping in settings.ControllerMappings.ToList())
            {
                if (!ReadController(mapping))
                    continue;
                ProcessInputs(mapping, roles, axisRoles);
            }

            // Start notices come before stop notices. Both are computed against the previous pass,
            // so a role held across passes raises nothing.
            foreach (var role in roles.Except(lastRoles))
                roleChanged?.Invoke(role, true);
            foreach (var role in lastRoles.Except(roles))
                roleChanged?.Invoke(role, false);
            lastRoles = roles;

            ProcessOutputs(roles, axisRoles);

            // Screens are refreshed at most every 100 ms. When Process runs from Start, these
            // calls and OnUpdateUI come from the worker thread.
            if ((DateTime.UtcNow - lastUIUpdate).TotalMilliseconds >= 100)
            {
                lastUIUpdate = DateTime.UtcNow;
                foreach (var mapping in settings.ControllerMappings.ToList())
                    mapping.UpdateUI();
                settings.OutputMapping.ControllerMapping.UpdateUI();
                OnUpdateUI?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Acquires the controller when needed and reads its state into ControllerState, raising
        /// its change events. False when it can't be read (not attached, disabled, lost).
        /// </summary>
        private bool ReadController(ControllerSourceMapping mapping)
        {
            var state = mapping.ControllerState;
            // Gets UpdateControllerList so that acquiring can ask for a new enumeration.
            if (!SharpHelper.AcquireController(directInput, mapping, variants, UpdateControllerList, settings.VJoyMapping.TargetVJoyId))
                return false;
            JoystickState js;
            try
            {
                state.Device.Poll();
                js = state.Device.GetCurrentState();
            }
            catch (Exception ex)
            {
                // On a failed read the device is released and marked unplugged, and a new
                // enumeration is requested. Later passes then try to acquire it again.
                Logging.Current.Info("Control mapper: controller lost " + mapping.ControllerDescription?.ControllerName + " " + ex.Message);
                state.Device.Dispose();
                state.Device = null;
                state.ControllerStatus = ControllerStatus.Unplugged;
                UpdateControllerList();
                return false;
            }

            var buttons = js.Buttons;
            // Bounded by both lengths: buttons beyond the stored state are ignored. An event fires
            // only when a button changes.
            for (int i = 0; i < state.ButtonsState.Length && i < buttons.Length; i++)
            {
                if (state.ButtonsState[i] != buttons[i])
                {
                    state.ButtonsState[i] = buttons[i];
                    state.ButtonStateChanged(i, buttons[i]);
                }
            }

            var povs = js.PointOfViewControllers;
            for (int i = 0; i < state.PointOfViewControllersState.Length && i < povs.Length; i++)
            {
                // The old direction is taken before the stored value is overwritten. Each of the
                // four directions is compared on its own, so moving from Up to Up+Right raises
                // only Right pressed.
                var old = state.PointOfViewControllersState[i].TOPovDirection();
                var now = povs[i].TOPovDirection();
                state.PointOfViewControllersState[i] = povs[i];
                foreach (POVDirection direction in new[] { POVDirection.Up, POVDirection.Down, POVDirection.Left, POVDirection.Right })
                {
                    if (old.IsSet(direction) != now.IsSet(direction))
                        state.POVStateChanged(i, direction, now.IsSet(direction));
                }
            }

            // Asked once per pass and used for every axis.
            var track = state.HasAxisStateChangedListeners();
            foreach (Axis axis in Enum.GetValues(typeof(Axis)))
            {
                var raw = GetRawAxis(js, axis);
                if (raw == null)
                    continue;
                // The raw 0..65535 value is scaled to 0..1; 32768 gives about 0.5.
                var axisState = state.GetAxisState(axis, raw.Value / 65535d);
                var movement = axisState.Update(raw.Value, track);
                if (movement != Movement.None)
                    state.AxisStateChanged(axis, movement);
            }
            return true;
        }

        private static int? GetRawAxis(JoystickState js, Axis axis)
        {
            switch (axis)
            {
                case Axis.X: return js.X;
                case Axis.Y: return js.Y;
                case Axis.Z: return js.Z;
                case Axis.Rx: return js.RotationX;
                case Axis.Ry: return js.RotationY;
                case Axis.Rz: return js.RotationZ;
                case Axis.Slider1: return js.Sliders[0];
                case Axis.Slider2: return js.Sliders[1];
                case Axis.VelocitySlider1: return js.VelocitySliders[0];
                case Axis.VelocitySlider2: return js.VelocitySliders[1];
                case Axis.AccelerationSlider1: return js.AccelerationSliders[0];
                case Axis.AccelerationSlider2: return js.AccelerationSliders[1];
                case Axis.AngularVelocityX: return js.AngularVelocityX;
                case Axis.AngularVelocityY: return js.AngularVelocityY;
                case Axis.AngularVelocityZ: return js.AngularVelocityZ;
                case Axis.AccelerationX: return js.AccelerationX;
                case Axis.AccelerationY: return js.AccelerationY;
                case Axis.AccelerationZ: return js.AccelerationZ;
                case Axis.AngularAccelerationX: return js.AngularAccelerationX;
                case Axis.AngularAccelerationY: return js.AngularAccelerationY;
                case Axis.AngularAccelerationZ: return js.AngularAccelerationZ;
                case Axis.ForceX: return js.ForceX;
                case Axis.ForceY: return js.ForceY;
                case Axis.ForceZ: return js.ForceZ;
                case Axis.TorqueX: return js.TorqueX;
                case Axis.TorqueY: return js.TorqueY;
                case Axis.TorqueZ: return js.TorqueZ;
                // Axes not listed give null, and the read loop skips them.
                default: return null;
            }
        }

        /// <summary>
        /// The value (0..1) of a source axis in the mapped direction, within its min/max range and
        /// through its response curve.
        /// </summary>
        private static double GetAxisValue(ControllerState state, AxisMap map)
        {
            var value = state.GetAxisState(map.AxisName, 0).CurrentValue;
            // RawValue holds the value before direction and correction are applied.
            map.RawValue = value;
            var directed = AxisHelper.MapAxisValue(value, map.Direction);
            return AxisHelper.Correct(directed, map.MinValue, map.MaxValue, map.UseSplineFilter ? map.SplineFilter : null);
        }

        private static void AddAxisRole(Dictionary<string, double> axisRoles, string role, double value)
        {
            // When several inputs share a role, the highest value wins: 0.3 and 0.7 give 0.7.
            // Because the starting value is 0, a result never falls below 0.
            axisRoles[role] = Math.Max(axisRoles.GetValueOrDefault(role, 0), value);
        }

        private static void ProcessInputs(ControllerSourceMapping source, HashSet<string> roles, Dictionary<string, double> axisRoles)
        {
            var state = source.ControllerState;
            var mapping = source.ControllerMapping;

            foreach (var map in mapping.AxisToButtons)
                map.ThresholdReached = AxisHelper.MapAxisValue(state.GetAxisState(map.AxisName, 0).CurrentValue, map.Direction) * 100 >= map.Threshold;

            // FN keys are gathered from all three input kinds first. An FN key held on any kind
            // therefore applies to the role mappings of every kind.
            var fnKeys = new HashSet<FNKey>(
                MappingHelper.ProcessFNMappings(mapping.Buttons, i => i.ButtonId, state.IsButtonPressed)
                .Concat(MappingHelper.ProcessFNMappings(mapping.POVDirections, i => new { i.PovId, i.POVDirection }, state.IsPovPressed))
                .Concat(MappingHelper.ProcessFNMappings(mapping.AxisToButtons, i => new { i.AxisName, i.Direction }, state.IsAxisPressed)));

            roles.UnionWith(MappingHelper.ProcessMappings(mapping.Buttons, i => i.ButtonId, state.IsButtonPressed, fnKeys).ToList());
            roles.UnionWith(MappingHelper.ProcessMappings(mapping.POVDirections, i => new { i.PovId, i.POVDirection }, state.IsPovPressed, fnKeys).ToList());
            roles.UnionWith(MappingHelper.ProcessMappings(mapping.AxisToButtons, i => new { i.AxisName, i.Direction }, state.IsAxisPressed, fnKeys).ToList());

            foreach (var axis in mapping.Axis)
            {
                axis.OutputValue = GetAxisValue(state, axis);
                if (axis.HasRoleAssigned)
                    AddAxisRole(axisRoles, axis.TargetRole, axis.OutputValue);
            }

            foreach (var group in mapping.AxisCombinations)
            {
                // Children are computed before GetOutput, which combines them.
                foreach (var child in group.ChildAxis)
                    child.OutputValue = GetAxisValue(state, child);
                group.OutputValue = group.GetOutput();
                if (group.HasRoleAssigned)
                    AddAxisRole(axisRoles, group.TargetRole, group.OutputValue);
            }
        }

        private void ProcessOutputs(HashSet<string> roles, Dictionary<string, double> axisRoles)
        {
            var target = settings.OutputMapping.ControllerMapping;
            bool anyButtonChanged = false;
            bool anyAxisChanged = false;

            foreach (var button in target.Buttons)
            {
                var pressed = button.HasRoleAssigned && roles.Contains(button.TargetRole);
                // Only buttons feed anyButtonChanged; keys and virtual buttons never do.
                anyButtonChanged |= pressed != button.IsPressed;
                button.IsPressed = pressed;
                button.IsTriggered = pressed;
            }

            foreach (var key in target.Keys)
            {
                key.IsPressed = key.HasRoleAssigned && roles.Contains(key.TargetRole);
                key.IsTriggered = key.IsPressed;
            }

            foreach (var virtualButton in target.VirtualButtons)
            {
                virtualButton.IsPressed = virtualButton.HasRoleAssigned && roles.Contains(virtualButton.TargetRole);
                virtualButton.IsTriggered = virtualButton.IsPressed;
            }

            foreach (var axis in target.Axis)
            {
                double value;
                if (!axis.HasRoleAssigned)
                    value = axis.getDefaultOutputValue();
                else if (axis.Centered)
                    value = 0.5 + (axisRoles.GetValueOrDefault(axis.GetPlusRole(), 0) - axisRoles.GetValueOrDefault(axis.GetMinusRole(), 0)) / 2;
                else
                    value = axisRoles.GetValueOrDefault(axis.TargetRole, 0);
                // Exact comparison: any difference at all counts as a change.
                anyAxisChanged |= value != axis.OutputValue;
                axis.OutputValue = value;
            }

            // Each output is created when its mode is chosen and released on the first pass after
            // the mode leaves. A runtime switch therefore frees the previous output.
            if (settings.OutputMode == OutputMode.VJoy)
            {
                vJoyOutput = vJoyOutput ?? new RemapperVJoyOutput();
                vJoyOutput.UpdateInputs(settings.VJoyMapping, target, anyButtonChanged, anyAxisChanged);
            }
            else if (vJoyOutput != null)
            {
                vJoyOutput.Dispose();
                vJoyOutput = null;
            }

            if (settings.OutputMode == OutputMode.Bridge)
            {
                bridgeOutput = bridgeOutput ?? new SimHubControllerRemapperBridgeOutput();
                bridgeOutput.UpdateInputs(settings.SimHubControllerRemapperBridgeMapping, target);
            }
            else if (bridgeOutput != null)
            {
                bridgeOutput.Dispose();
                bridgeOutput = null;
            }

            // Key states are still computed when disabled; they are only not sent.
            if (settings.IsEnabled)
                keyboardOutput.UpdateInputs(target);
        }

        public void Dispose()
        {
            // The loop is stopped and awaited before the devices and outputs are released, as a
            // running pass uses them.
            running = false;
            thread?.Join(1000);
            variants.Stop();
            foreach (var mapping in settings.ControllerMappings)
            {
                mapping.ControllerState.Device?.Dispose();
                mapping.ControllerState.Device = null;
            }
            vJoyOutput?.Dispose();
            bridgeOutput?.Dispose();
            keyboardOutput.Dispose();
            directInput.Dispose();
        }
    }
}
