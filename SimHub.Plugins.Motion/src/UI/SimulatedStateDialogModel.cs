/*
 * Holds the state behind a dialog for simulating motion: which axis controls to show, and the
 * lower and upper range of each one. LoadSettings is the single entry point that fills it: it
 * stores the device, reads the geometry's input axes to set the Show flags, reads per-axis limits
 * for the flags that are on, and resets primary values on the simulated state when their axis is
 * missing. The combined ShowTL, ShowWind and ShowBelt properties are derived from those flags.
 * SimulatedMotionState must be assigned before LoadSettings is called with a geometry.
 */
namespace SimHub.Plugins.Motion.UI
{
    using System.Linq;
    using Newtonsoft.Json;
    using PropertyChanged;
    using SimHub.Plugins.Motion.Geometry;
    using SimHub.Plugins.Motion.Geometry.Composites;
    using SimHub.Plugins.Motion.Models;
    using Simhub.Plugins.Motion.Settings;

    /// <summary>
    /// PropertyChanged.Fody weaves INotifyPropertyChanged into every auto-property here, and it
    /// also raises change notifications for the computed Show properties when the flags they read
    /// change.
    /// </summary>
    [AddINotifyPropertyChangedInterface]
    public class SimulatedStateDialogModel
    {
        public MotionEffectFilteredCollection? DisplayCollection { get; set; }

        /// <summary>
        /// Paired Min/Max ranges are written by LoadSettings from the geometry's axis limits, and a
        /// limit the geometry does not report is stored as 0.
        /// </summary>
        public double MaxPitch { get; set; }

        public double MinPitch { get; set; }

        public double MaxRoll { get; set; }

        public double MinRoll { get; set; }

        public double MaxBelt { get; set; }

        public double MaxHeave { get; set; }

        public double MinHeave { get; set; }

        public double MaxPrimarySurge { get; set; }

        public double MinPrimarySurge { get; set; }

        public double MaxPrimarySway { get; set; }

        public double MinPrimarySway { get; set; }

        public double MaxPrimaryYaw { get; set; }

        public double MinPrimaryYaw { get; set; }

        /// <summary>
        /// These single-sided maxima are only written when their matching Show flag is true, so a
        /// hidden axis keeps whatever value it had before.
        /// </summary>
        public double MaxSurge { get; set; }

        public double MaxSecondarySurge { get; set; }

        public double MaxDedicatedHeave { get; set; }

        public double MaxDedicatedPitch { get; set; }

        public double MaxDedicatedRoll { get; set; }

        public double MaxDedicatedYaw { get; set; }

        public double MinDedicatedYaw { get; set; }

        public double MaxFrontTractionLoss { get; set; }

        public double MaxRearTractionLoss { get; set; }

        public double MaxTractionLoss { get; set; }

        public bool ShowSingleTL { get; set; }

        public bool ShowFrontTL { get; set; }

        public bool ShowRearTL { get; set; }

        public bool ShowPrimarySway { get; set; }

        public bool ShowPrimarySurge { get; set; }

        public bool ShowPrimaryYaw { get; set; }

        /// <summary>
        /// This flag, ShowSway, MaxSway and the left and right wind flags have private setters, so
        /// only LoadSettings changes them.
        /// </summary>
        public bool ShowCenterWind { get; private set; }

        /// <summary>
        /// This is true when any of the three traction-loss flags is set; for example, with only
        /// ShowRearTL true it is still true.
        /// </summary>
        public bool ShowTL => this.ShowFrontTL || this.ShowRearTL || this.ShowSingleTL;

        public bool ShowWind => this.ShowCenterWind || this.ShowLeftWind || this.ShowRightWind;

        public bool ShowBelt => this.ShowCenterBelt || this.ShowLeftBelt || this.ShowRightBelt;

        public bool ShowCenterBelt { get; set; }

        public bool ShowLeftBelt { get; set; }

        public bool ShowRightBelt { get; set; }

        public bool ShowMainAxis { get; set; }

        /// <summary>
        /// The device reference is left out of Newtonsoft.Json serialization.
        /// </summary>
        [JsonIgnore]
        public MotionDevice? MotionDevice { get; set; }

        public bool ShowSurge { get; set; }

        public bool ShowDedicatedHeave { get; set; }

        public bool ShowDedicatedPitch { get; set; }

        public bool ShowDedicatedRoll { get; set; }

        public bool ShowDedicatedYaw { get; set; }

        public bool ShowSurgeSecondary { get; set; }

        public bool ShowSway { get; private set; }

        /// <summary>
        /// LoadSettings writes into this object with a null-forgiving dereference when a primary
        /// axis is absent, so it has to be set before LoadSettings runs.
        /// </summary>
        public SimulatedMotionState? SimulatedMotionState { get; set; }

        public double MaxSway { get; private set; }

        /// <summary>
        /// The dialog starts visible, and within this class it is only set to false, by a null
        /// geometry.
        /// </summary>
        public bool Visible { get; set; } = true;

        public bool ShowLeftWind { get; private set; }

        public bool ShowRightWind { get; private set; }

        /// <summary>
        /// Fills the model in this order: the dedicated-axis flags, then their ranges, then
        /// traction-loss, primary and wind flags, then the resets of primary values, then the
        /// traction-loss ranges, and finally the primary ranges, which are read whether or not
        /// their axis is shown.
        /// </summary>
        public void LoadSettings(MotionDevice motionDevice, ICompositeGeometry geometry)
        {
            this.MotionDevice = motionDevice;

            // With no geometry, only Visible and ShowMainAxis change, and every other flag and
            // range keeps its previous value.
            if (geometry == null)
            {
                this.Visible = false;
                this.ShowMainAxis = false;
                return;
            }

            // Each flag is true when the geometry's input axis list contains that axis, and a null
            // list gives false; the list is fetched again for every flag.
            this.ShowSurge = geometry.GetInputMotionAxis(true, true)?.Any(i => i == MotionAxis.ExtraSurgeMm) ?? false;
            this.ShowDedicatedHeave = geometry.GetInputMotionAxis(true, true)?.Any(i => i == MotionAxis.ExtraHeaveMm) ?? false;
            this.ShowDedicatedPitch = geometry.GetInputMotionAxis(true, true)?.Any(i => i == MotionAxis.ExtraPitchDegrees) ?? false;
            this.ShowDedicatedRoll = geometry.GetInputMotionAxis(true, true)?.Any(i => i == MotionAxis.ExtraRollDegrees) ?? false;
            this.ShowDedicatedYaw = geometry.GetInputMotionAxis(true, true)?.Any(i => i == MotionAxis.ExtraYawDegrees) ?? false;
            this.ShowSurgeSecondary = geometry.GetInputMotionAxis(true, true)?.Any(i => i == MotionAxis.ExtraSurgeSecondaryMm) ?? false;
            this.ShowSway = geometry.GetInputMotionAxis(true, true)?.Any(i => i == MotionAxis.ExtraSwayMm) ?? false;
            this.ShowCenterBelt = geometry.GetInputMotionAxis(true, true)?.Any(i => i == MotionAxis.ExtraBeltTensionerCenterPercent) ?? false;
            this.ShowLeftBelt = geometry.GetInputMotionAxis(true, true)?.Any(i => i == MotionAxis.ExtraBeltTensionerLeftPercent) ?? false;
            this.ShowRightBelt = geometry.GetInputMotionAxis(true, true)?.Any(i => i == MotionAxis.ExtraBeltTensionerRightPercent) ?? false;

            // Any geometry other than GenericGeometryNull shows the main axis controls.
            this.ShowMainAxis = geometry is not GenericGeometryNull;

            // A missing maximum becomes 0, so a shown axis whose geometry reports no limit gets a
            // 0 to 0 range.
            if (this.ShowSurge)
            {
                this.MaxSurge = geometry.GetMotionAxisMaxValue(MotionAxis.ExtraSurgeMm) ?? 0;
            }

            if (this.ShowSurgeSecondary)
            {
                this.MaxSecondarySurge = geometry.GetMotionAxisMaxValue(MotionAxis.ExtraSurgeSecondaryMm) ?? 0;
            }

            if (this.ShowDedicatedHeave)
            {
                this.MaxDedicatedHeave = geometry.GetMotionAxisMaxValue(MotionAxis.ExtraHeaveMm) ?? 0;
            }

            if (this.ShowDedicatedPitch)
            {
                this.MaxDedicatedPitch = geometry.GetMotionAxisMaxValue(MotionAxis.ExtraPitchDegrees) ?? 0;
            }

            if (this.ShowDedicatedRoll)
            {
                this.MaxDedicatedRoll = geometry.GetMotionAxisMaxValue(MotionAxis.ExtraRollDegrees) ?? 0;
            }

            // Dedicated yaw is the only dedicated axis that also reads a minimum; the others keep
            // a single upper bound.
            if (this.ShowDedicatedYaw)
            {
                this.MaxDedicatedYaw = geometry.GetMotionAxisMaxValue(MotionAxis.ExtraYawDegrees) ?? 0;
                this.MinDedicatedYaw = geometry.GetMotionAxisMinValue(MotionAxis.ExtraYawDegrees) ?? 0;
            }

            if (this.ShowSway)
            {
                this.MaxSway = geometry.GetMotionAxisMaxValue(MotionAxis.ExtraSwayMm) ?? 0;
            }

            this.ShowSingleTL = geometry.GetInputMotionAxis(true, true)?.Any(i => i == MotionAxis.ExtraTLDegrees) ?? false;
            this.ShowFrontTL = geometry.GetInputMotionAxis(true, true)?.Any(i => i == MotionAxis.ExtraTLFrontMm) ?? false;
            this.ShowRearTL = geometry.GetInputMotionAxis(true, true)?.Any(i => i == MotionAxis.ExtraTLRearMm) ?? false;
            this.ShowPrimarySway = geometry.GetInputMotionAxis(true, true)?.Any(i => i == MotionAxis.SwayMm) ?? false;
            this.ShowPrimarySurge = geometry.GetInputMotionAxis(true, true)?.Any(i => i == MotionAxis.SurgeMm) ?? false;
            this.ShowPrimaryYaw = geometry.GetInputMotionAxis(true, true)?.Any(i => i == MotionAxis.YawDegrees) ?? false;
            this.ShowCenterWind = geometry.GetInputMotionAxis(true, true)?.Any(i => i == MotionAxis.ExtraWindCenterPercent) ?? false;
            this.ShowLeftWind = geometry.GetInputMotionAxis(true, true)?.Any(i => i == MotionAxis.ExtraWindLeftPercent) ?? false;
            this.ShowRightWind = geometry.GetInputMotionAxis(true, true)?.Any(i => i == MotionAxis.ExtraWindRightPercent) ?? false;

            // When sway, surge or yaw is not an input axis, its simulated value is cleared to 0,
            // so a value left over from an earlier geometry does not remain on an axis that has no
            // control.
            if (!this.ShowPrimarySway)
            {
                this.SimulatedMotionState!.SwayMm = 0;
            }

            if (!this.ShowPrimarySurge)
            {
                this.SimulatedMotionState!.SurgeMm = 0;
            }

            if (!this.ShowPrimaryYaw)
            {
                this.SimulatedMotionState!.YawDegrees = 0;
            }

            if (this.ShowSingleTL)
            {
                this.MaxTractionLoss = geometry.GetMotionAxisMaxValue(MotionAxis.ExtraTLDegrees) ?? 0;
            }

            if (this.ShowFrontTL)
            {
                this.MaxFrontTractionLoss = geometry.GetMotionAxisMaxValue(MotionAxis.ExtraTLFrontMm) ?? 0;
            }

            if (this.ShowRearTL)
            {
                this.MaxRearTractionLoss = geometry.GetMotionAxisMaxValue(MotionAxis.ExtraTLRearMm) ?? 0;
            }

            // Heave, primary surge, sway, yaw, pitch and roll ranges are read unconditionally; if
            // the geometry returns null for an axis, both ends become 0.
            this.MaxHeave = geometry.GetMotionAxisMaxValue(MotionAxis.HeaveMm) ?? 0;
            this.MinHeave = geometry.GetMotionAxisMinValue(MotionAxis.HeaveMm) ?? 0;

            this.MaxPrimarySurge = geometry.GetMotionAxisMaxValue(MotionAxis.SurgeMm) ?? 0;
            this.MinPrimarySurge = geometry.GetMotionAxisMinValue(MotionAxis.SurgeMm) ?? 0;

            this.MaxPrimarySway = geometry.GetMotionAxisMaxValue(MotionAxis.SwayMm) ?? 0;
            this.MinPrimarySway = geometry.GetMotionAxisMinValue(MotionAxis.SwayMm) ?? 0;

            this.MaxPrimaryYaw = geometry.GetMotionAxisMaxValue(MotionAxis.YawDegrees) ?? 0;
            this.MinPrimaryYaw = geometry.GetMotionAxisMinValue(MotionAxis.YawDegrees) ?? 0;

            this.MaxPitch = geometry.GetMotionAxisMaxValue(MotionAxis.PitchDegrees) ?? 0;
            this.MinPitch = geometry.GetMotionAxisMinValue(MotionAxis.PitchDegrees) ?? 0;

            this.MaxRoll = geometry.GetMotionAxisMaxValue(MotionAxis.RollDegrees) ?? 0;
            this.MinRoll = geometry.GetMotionAxisMinValue(MotionAxis.RollDegrees) ?? 0;

            // Belt ranges are fixed at 100 rather than read from the geometry.
            this.MaxBelt = 100;
        }
    }
}
