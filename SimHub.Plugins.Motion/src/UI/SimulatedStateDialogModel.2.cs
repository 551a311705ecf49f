/*
 * Holds the flags and range limits that a simulated motion-state dialog binds to, filled from a
 * motion geometry by LoadSettings. LoadSettings asks the geometry which input motion axes it
 * accepts, and sets a Show flag for each axis it checks. For axes that are present, it also reads
 * the axis maximum from the geometry. It then zeroes primary sway, surge or yaw in
 * SimulatedMotionState when the geometry lacks that axis. The combined ShowTL, ShowWind and
 * ShowBelt flags are derived from the per-side flags.
 */
using System.Linq;
using Newtonsoft.Json;
using PropertyChanged;
using Simhub.Plugins.Motion.Settings;
using SimHub.Plugins.Motion.Geometry;
using SimHub.Plugins.Motion.Geometry.Composites;
using SimHub.Plugins.Motion.Models;

namespace SimHub.Plugins.Motion.UI
{
    /// <summary>
    /// PropertyChanged.Fody weaves change notification into every auto-property, so the dialog's
    /// bindings update when LoadSettings assigns them.
    /// </summary>
    [AddINotifyPropertyChangedInterface]
    public class SimulatedStateDialogModel
    {
        public MotionEffectFilteredCollection DisplayCollection { get; set; }

        public double MaxPitch { get; set; }
        public double MaxRoll { get; set; }

        public double MaxBelt { get; set; }

        public double MaxHeave { get; set; }

        public double MaxPrimarySurge { get; set; }

        public double MaxPrimarySway { get; set; }

        public double MaxPrimaryYaw { get; set; }

        public double MaxSurge { get; set; }

        public double MaxSecondarySurge { get; set; }

        public double MaxDedicatedHeave { get; set; }

        public double MaxFrontTractionLoss { get; set; }

        public double MaxRearTractionLoss { get; set; }

        public double MaxTractionLoss { get; set; }

        public bool ShowSingleTL { get; set; }

        public bool ShowFrontTL { get; set; }

        public bool ShowRearTL { get; set; }

        public bool ShowPrimarySway { get; set; }

        public bool ShowPrimarySurge { get; set; }

        public bool ShowPrimaryYaw { get; set; }

        public bool ShowCenterWind { get; private set; }

        /// <summary>
        /// True when any traction-loss variant is present; for example, a geometry with only
        /// ExtraTLFrontMm gives ShowFrontTL true, so ShowTL is true.
        /// </summary>
        public bool ShowTL => ShowFrontTL || ShowRearTL || ShowSingleTL;

        public bool ShowWind => ShowCenterWind || ShowLeftWind || ShowRightWind;

        public bool ShowBelt => ShowCenterBelt || ShowLeftBelt || ShowRightBelt;

        public bool ShowCenterBelt { get; set; }

        public bool ShowLeftBelt { get; set; }

        public bool ShowRightBelt { get; set; }

        public bool ShowMainAxis { get; set; }

        /// <summary>
        /// Excluded from Newtonsoft.Json serialization; the other public properties, including the
        /// flags and maxima, are serialized.
        /// </summary>
        [JsonIgnore] public MotionDevice MotionDevice { get; set; }

        public bool ShowSurge { get; set; }

        public bool ShowDedicatedHeave { get; set; }

        public bool ShowSurgeSecondary { get; set; }

        public bool ShowSway { get; private set; }

        public SimulatedMotionState SimulatedMotionState { get; set; }

        public double MaxSway { get; private set; }

        public bool Visible { get; set; } = true;

        public bool ShowLeftWind { get; private set; }

        public bool ShowRightWind { get; private set; }

        /// <summary>
        /// SimulatedMotionState must be assigned before this call when the geometry is non-null,
        /// because missing primary axes write into it without a null check.
        /// </summary>
        public void LoadSettings(MotionDevice motionDevice, ICompositeGeometry geometry)
        {
            MotionDevice = motionDevice;

            // The device is stored even when there is no geometry. Only Visible and ShowMainAxis
            // are reset on this path; every other flag and maximum keeps its earlier value.
            if (geometry == null)
            {
                Visible = false;
                ShowMainAxis = false;
                return;
            }

            // Each flag re-queries the geometry's input axes, and the comparison with true turns a
            // null axis list into false.
            ShowSurge                = geometry?.GetInputMotionAxis()?.Any(i => i == MotionAxis.ExtraSurgeMm) == true;
            ShowDedicatedHeave       = geometry?.GetInputMotionAxis()?.Any(i => i == MotionAxis.ExtraHeaveMm) == true;

            ShowSurgeSecondary  = geometry?.GetInputMotionAxis()?.Any(i => i == MotionAxis.ExtraSurgeSecondaryMm) == true;
            ShowSway            = geometry?.GetInputMotionAxis()?.Any(i => i == MotionAxis.ExtraSwayMm) == true;
            
            ShowCenterBelt      = geometry?.GetInputMotionAxis()?.Any(i => i == MotionAxis.ExtraBeltTensionerCenterPercent) == true;
            ShowLeftBelt        = geometry?.GetInputMotionAxis()?.Any(i => i == MotionAxis.ExtraBeltTensionerLeftPercent) == true;
            ShowRightBelt       = geometry?.GetInputMotionAxis()?.Any(i => i == MotionAxis.ExtraBeltTensionerRightPercent) == true;

            // The null-object geometry hides the main axis while the model stays visible.
            ShowMainAxis        = !(geometry is GenericGeometryNull);

            // Extra-axis maxima are read only when the axis is present; otherwise the value from
            // an earlier load stays. A null maximum from the geometry becomes 0.
            if (ShowSurge)
                MaxSurge                = geometry.GetMotionAxisMaxValue(MotionAxis.ExtraSurgeMm) ?? 0;

            if (ShowSurgeSecondary)
                MaxSecondarySurge       = geometry.GetMotionAxisMaxValue(MotionAxis.ExtraSurgeSecondaryMm) ?? 0;

            if (ShowDedicatedHeave)
                MaxDedicatedHeave       = geometry.GetMotionAxisMaxValue(MotionAxis.ExtraHeaveMm) ?? 0;

            if (ShowSway)
                MaxSway                 = geometry.GetMotionAxisMaxValue(MotionAxis.ExtraSwayMm) ?? 0;

            ShowSingleTL        = geometry?.GetInputMotionAxis()?.Any(i => i == MotionAxis.ExtraTLDegrees) == true;
            ShowFrontTL         = geometry?.GetInputMotionAxis()?.Any(i => i == MotionAxis.ExtraTLFrontMm) == true;
            ShowRearTL          = geometry?.GetInputMotionAxis()?.Any(i => i == MotionAxis.ExtraTLRearMm) == true;

            ShowPrimarySway     = geometry?.GetInputMotionAxis()?.Any(i => i == MotionAxis.SwayMm) == true;
            ShowPrimarySurge    = geometry?.GetInputMotionAxis()?.Any(i => i == MotionAxis.SurgeMm) == true;
            ShowPrimaryYaw      = geometry?.GetInputMotionAxis()?.Any(i => i == MotionAxis.YawDegrees) == true;

            ShowCenterWind      = geometry?.GetInputMotionAxis()?.Any(i => i == MotionAxis.ExtraWindCenterPercent) == true;
            ShowLeftWind        = geometry?.GetInputMotionAxis()?.Any(i => i == MotionAxis.ExtraWindLeftPercent) == true;
            ShowRightWind       = geometry?.GetInputMotionAxis()?.Any(i => i == MotionAxis.ExtraWindRightPercent) == true;

            // Zeroing the simulated value means no offset is left on an axis that the geometry
            // does not accept and whose control is hidden.
            if (!ShowPrimarySway)
                SimulatedMotionState.SwayMm = 0;

            if (!ShowPrimarySurge)
                SimulatedMotionState.SurgeMm = 0;

            if (!ShowPrimaryYaw)
                SimulatedMotionState.YawDegrees = 0;

            // Single-value traction loss is in degrees, while front and rear traction loss are in
            // millimetres, so each has its own maximum.
            if (ShowSingleTL)
                MaxTractionLoss             = geometry.GetMotionAxisMaxValue(MotionAxis.ExtraTLDegrees) ?? 0;

            if (ShowFrontTL)
                MaxFrontTractionLoss        = geometry.GetMotionAxisMaxValue(MotionAxis.ExtraTLFrontMm) ?? 0;

            if (ShowRearTL)
                MaxRearTractionLoss         = geometry.GetMotionAxisMaxValue(MotionAxis.ExtraTLRearMm) ?? 0;
            
            // Main-axis maxima are always read, even for axes the geometry lacks; a missing
            // maximum becomes 0.
            MaxHeave                        = geometry.GetMotionAxisMaxValue(MotionAxis.HeaveMm) ?? 0;
            MaxPrimarySurge                 = geometry.GetMotionAxisMaxValue(MotionAxis.SurgeMm) ?? 0;
            MaxPrimarySway                  = geometry.GetMotionAxisMaxValue(MotionAxis.SwayMm) ?? 0;
            MaxPrimaryYaw                   = geometry.GetMotionAxisMaxValue(MotionAxis.YawDegrees) ?? 0;
            MaxPitch                        = geometry.GetMotionAxisMaxValue(MotionAxis.PitchDegrees) ?? 0;
            MaxRoll                         = geometry.GetMotionAxisMaxValue(MotionAxis.RollDegrees) ?? 0;
            // The belt tensioner axes are percentages, so their range is a fixed 100 and is not
            // read from the geometry.
            MaxBelt                         = 100;
        }
    }
}
