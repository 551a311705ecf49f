/*
 * Binds the shared two-actuator base to rotary crank settings and builds a settings screen tied
 * back to this geometry. Simulation, output mapping and preview replay come from the base, and
 * both reset hooks here are empty.
 */
using SimHub.Plugins.Motion.Geometry.Common;
using SimHub.Plugins.Motion.Geometry.Common.SeatMovers;
using SimHub.Plugins.Motion.Geometry.SeatMovers.UI;
using System.Windows.Controls;
using SimHub.Plugins.Motion.Geometry.G2Actuators;

namespace SimHub.Plugins.Motion.Geometry.SeatMovers
{
    /// <summary>
    /// Two-actuator seat mover with rotary crank actuators, sharing the base simulation and output
    /// mapping.
    /// </summary>
    public class Geometry2DOFSeatMoverRotary : Geometry2DOFSeatMoverBase<Geometry2DOFSeatMoverRotarySettings>, ISeatMoverGeometry
    {
        public override bool IsPrimaryGeometry => true;
        /// <summary>
        /// Matches the name string the base already returns.
        /// </summary>
        public override string Name { get { return "6DOFs Rotary SeatMover"; } }
        public override string PreviewIcon => "/SimHub.Plugins.Motion;component/Ressources/StewartRotaryPreview.png";

        /// <summary>
        /// Each read builds a new control, and JsonIgnore keeps it out of serialization.
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        public override Control SettingsControl => new RotarySeatMoverSettingsUI() { Geometry = this };

        public override void ResetSetupWarnings()
        {
            
        }

        public override void ResetStatesBeforeStarting()
        {
            
        }

        /// <summary>
        /// Returns no summary text.
        /// </summary>
        public override string SettingsResume { get => null; }
    }
}
