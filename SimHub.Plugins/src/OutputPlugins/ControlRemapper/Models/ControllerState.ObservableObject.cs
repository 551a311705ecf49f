/*
 * Live input state of one DirectInput joystick. Input-reading code calls the internal
 * ButtonStateChanged, POVStateChanged and AxisStateChanged methods, which only re-raise the
 * matching events to subscribers. Button and POV states sit in fixed 128-entry arrays. Axis states
 * sit in a private array indexed by the Axis enum value, read through GetAxisState in the other
 * half of this class.
 */
using Newtonsoft.Json;
using PropertyChanged;
using SimHub.Plugins.OutputPlugins.ControlRemapper.Helpers;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using TaltaZa;
using TaltaZa.Extensions;

namespace SimHub.Plugins.OutputPlugins.ControlRemapper.Models
{
    public sealed partial class ControllerState : INotifyPropertyChanged
    {
        #region Enumerator

        public delegate void ButtonStateChangedDelegate(int buttonId, bool isPressed);

        public delegate void POVStateChangedDelegate(int povId, POVDirection direction, bool isPressed);

        public delegate void AxisStateChangedDelegate(Axis axisName, Movement movement);

        public event ButtonStateChangedDelegate OnButtonStateChanged;

        public event POVStateChangedDelegate OnPOVStateChanged;

        public event AxisStateChangedDelegate OnAxisStateChanged;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Keyed by axis. It is created empty and this class never fills it.
        /// </summary>
        public Dictionary<Axis, int> AxisBufferedStates { get; } = new Dictionary<Axis, int>();

        public ControllerState()
        {
            // Sized to the largest Axis value plus one, so each axis is found by casting it to
            // int. If the largest value were 7 the array would hold 8 slots, and slots with no
            // matching enum value stay null.
            AxisStates = new AxisState[((Axis[])Enum.GetValues(typeof(Axis))).Cast<Axis>().Max(i => (int)i) + 1];
            foreach (var axis in (Axis[])Enum.GetValues(typeof(Axis)))
                AxisStates[(int)axis] = new AxisState { AxisName = axis };
        }

        private ControllerStatus controllerStatus;

        public ControllerStatus ControllerStatus
        {
            get { return controllerStatus; }
            set
            {
                if (controllerStatus == value)
                    return;

                controllerStatus = value;
            }
        }

        /// <summary>
        /// Debouncer created with 5000 (1000*5).
        /// </summary>
        public Debouncer AcquireDebouncer = new Debouncer(1000*5);

        /// <summary>
        /// Only the Acquired status counts as connected. Every other status reads as disconnected.
        /// </summary>
        public bool IsConnected => ControllerStatus == ControllerStatus.Acquired;

        private SharpDX.DirectInput.Joystick device;

        public SharpDX.DirectInput.Joystick Device
        {
            get => device;
            internal set
            {
                // Uses object.Equals, so assigning the same device again is a no-op, and null is
                // handled on either side.
                if (Equals(device, value))
                    return;

                device = value;
            }
        }

        private bool available = false;

        public bool Available
        {
            get => available;
            set
            {
                if (available == value)
                    return;

                available = value;
            }
        }

        internal void ButtonStateChanged(int buttonId, bool isPressed)
        {
            // Raise the event
            OnButtonStateChanged?.Invoke(buttonId, isPressed);
        }

        internal void POVStateChanged(int povId, POVDirection direction, bool isPressed)
        {
            // Raise the event
            OnPOVStateChanged?.Invoke(povId, direction, isPressed);
        }

        /// <summary>
        /// Lets callers check whether anyone listens before producing axis movement events.
        /// </summary>
        public bool HasAxisStateChangedListeners() => OnAxisStateChanged != null;

        internal void AxisStateChanged(Axis axisName, Movement movement)
        {
            // Raise the event
            OnAxisStateChanged?.Invoke(axisName, movement);
        }

        /// <summary>
        /// Both arrays have 128 entries, and their setters are internal so the reading code can
        /// swap in new arrays.
        /// </summary>
        [JsonIgnore] public bool[] ButtonsState { get; internal set; } = new bool[128];
        [JsonIgnore] public int[] PointOfViewControllersState { get; internal set; } = new int[128];

        [JsonIgnore] private AxisState[] AxisStates { get; }

        #endregion Enumerator
    }
}
