// Written for the control remapper: an on/off input or output with its press timing;
// no file declared it. Built from MappingHelper (the press-type rules read these timings),
// ControllerMapping (latching groups) and the mapper assistant.
using System;
using Newtonsoft.Json;

namespace SimHub.Plugins.OutputPlugins.ControlRemapper.Models
{
    /// <summary>
    /// A button-like input (button, POV direction, axis threshold, key, virtual button). Setting
    /// IsPressed stamps the press and release times that the press types are computed from;
    /// IsTriggered is the result once the press type is applied.
    /// </summary>
    public abstract class ButtonInputMap : InputMap
    {
        private bool isPressed;
        private DateTime? pressedAt;
        private DateTime? releasedAt;
        private TimeSpan lastPressDuration = TimeSpan.MaxValue;

        public PressType PressType { get; set; }

        /// <summary>
        /// The FN layer this input must be combined with (None: none).
        /// </summary>
        public FNKey FNCombo { get; set; }

        /// <summary>
        /// The FN layer this input defines when it is held (None: an ordinary input).
        /// </summary>
        public FNKey FNRole { get; set; }

        /// <summary>
        /// Milliseconds to hold for the delayed press types.
        /// </summary>
        public int HoldDuration { get; set; } = 1000;

        public event EventHandler OnLatchingGroupActivated;

        [JsonIgnore]
        public bool IsPressed
        {
            get => isPressed;
            set
            {
                if (isPressed == value)
                    return;
                var now = DateTime.UtcNow;
                isPressed = value;
                if (value)
                {
                    pressedAt = now;
                    if (GetMomentaryToLatchingGroup() >= 0)
                    {
                        LastLatchingState = !LastLatchingState;
                        if (LastLatchingState)
                            OnLatchingGroupActivated?.Invoke(this, EventArgs.Empty);
                    }
                }
                else
                {
                    releasedAt = now;
                    if (pressedAt.HasValue)
                        lastPressDuration = now - pressedAt.Value;
                }
            }
        }

        [JsonIgnore]
        public bool IsTriggered { get; set; }

        private bool uiIsTriggered;

        [JsonIgnore]
        public bool UIIsTriggered
        {
            get => uiIsTriggered;
            set
            {
                if (uiIsTriggered == value)
                    return;
                uiIsTriggered = value;
                RaisePropertyChanged(this, nameof(UIIsTriggered));
            }
        }

        public override void RefreshUI()
        {
            UIIsTriggered = IsTriggered;
        }

        private static double Since(DateTime? date) => date.HasValue ? (DateTime.UtcNow - date.Value).TotalMilliseconds : double.MaxValue;

        /// <summary>Milliseconds since the last press began (MaxValue: never pressed).</summary>
        [JsonIgnore] public double PressedSince => Since(pressedAt);

        /// <summary>Milliseconds since the last release (MaxValue: never released).</summary>
        [JsonIgnore] public double ReleasedSince => Since(releasedAt);

        /// <summary>Milliseconds since the last press or release.</summary>
        [JsonIgnore] public double ChangedSince => Math.Min(PressedSince, ReleasedSince);

        /// <summary>Milliseconds the current press has lasted (0 while released).</summary>
        [JsonIgnore] public double CurrentPressDuration => isPressed ? PressedSince : 0;

        /// <summary>Milliseconds the last finished press lasted.</summary>
        [JsonIgnore] public double LastPressDuration => lastPressDuration == TimeSpan.MaxValue ? double.MaxValue : lastPressDuration.TotalMilliseconds;

        /// <summary>The toggled state of the momentary-to-latching press types.</summary>
        [JsonIgnore] public bool LastLatchingState { get; private set; }

        [JsonIgnore] public bool LongLatchingToggleDone { get; set; }

        [JsonIgnore] public bool LongLatchingToggleState { get; set; }

        /// <summary>
        /// 0 for plain momentary-to-latching, 1 to 4 for the latching groups, -1 for the other
        /// press types.
        /// </summary>
        public int GetMomentaryToLatchingGroup()
        {
            switch (PressType)
            {
                case PressType.MomentaryToLatching: return 0;
                case PressType.MomentaryToLatchingGroup1: return 1;
                case PressType.MomentaryToLatchingGroup2: return 2;
                case PressType.MomentaryToLatchingGroup3: return 3;
                case PressType.MomentaryToLatchingGroup4: return 4;
                default: return -1;
            }
        }

        /// <summary>
        /// Releases a latched input, when another input of its latching group latches.
        /// </summary>
        public void Unlatch()
        {
            LastLatchingState = false;
        }
    }
}
