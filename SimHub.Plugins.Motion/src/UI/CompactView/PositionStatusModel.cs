/*
 * Holds the on and off flags that PositionStatus sets from a device's input axes, one per axis or
 * axis group, for the window's markup to bind visibility against.
 */
using PropertyChanged;

namespace SimHub.Plugins.Motion.UI.CompactView
{
    /// <summary>
    /// The PropertyChanged weaver adds INotifyPropertyChanged and raises change events from each
    /// auto-property setter, so flags written after binding reach the UI.
    /// </summary>
    [AddINotifyPropertyChangedInterface]
    public class PositionStatusModel
    {

        /// <summary>
        /// Setters are internal, so only code in this assembly, such as PositionStatus.UpdateModel,
        /// can change a flag.
        /// </summary>
        public bool ShowPitch { get; internal set; }

        public bool ShowYaw { get; internal set; }

        public bool ShowRoll { get; internal set; }

        public bool ShowSway { get; internal set; }

        public bool ShowSurge { get; internal set; }

        public bool ShowHeave { get; internal set; }

        public bool ShowDedicatedSurge { get; internal set; }
        public bool ShowDedicatedSurgeSecondary { get; internal set; }
        public bool ShowDedicatedSway { get; internal set; }
        public bool ShowDedicatedHeave { get; internal set; }
        public bool ShowDedicatedPitch { get; internal set; }
        public bool ShowDedicatedRoll { get; internal set; }
        public bool ShowDedicatedYaw { get; internal set; }

        public bool ShowSingleTL { get; internal set; }
        public bool ShowDualTL { get; internal set; }

        public bool ShowSecondaryPitch { get; internal set; }
        public bool ShowSecondaryRoll { get; internal set; }

        public bool ShowBeltLeft { get; internal set; }
        public bool ShowBeltRight { get; internal set; }
        public bool ShowBeltCenter { get; internal set; }
        /// <summary>
        /// Not computed here; PositionStatus sets it to the OR of the three belt flags, so it only
        /// agrees with them after that method runs.
        /// </summary>
        public bool ShowBelt { get; internal set; }

    }
}
