/*
 * Binds the shared two-actuator base to linear actuator settings and builds a settings screen tied
 * back to this geometry. Simulation, output mapping and preview replay come from the base, and
 * both reset hooks here do nothing.
 */
using SimHub.Plugins.Motion.Geometry.Common;
using SimHub.Plugins.Motion.Geometry.Common.SeatMovers;
using SimHub.Plugins.Motion.Geometry.SeatMovers.UI;
using System.Windows.Controls;

namespace SimHub.Plugins.Motion.Geometry.SeatMovers
{
    /// <summary>
    /// Two-actuator seat mover with linear actuators. Its settings screen is bound to this
    /// geometry.
    /// </summary>
    public class Geometry2DOFSeatMoverLinear : Geometry2DOFSeatMoverBase<Geometry2DOFSeatMoverLinearSettings>, ISeatMoverGeometry
    {
        public override bool IsPrimaryGeometry => true;
        public override string Name { get { return "2DOFs Linear SeatMover"; } }
        public override string PreviewIcon => "/SimHub.Plugins.Motion;component/Ressources/StewartRotaryPreview.png";

        /// <summary>
        /// Each read builds a new control, and JsonIgnore keeps it out of serialization.
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        public override Control SettingsControl => new LinearSeatMoverSettingsUI() { Geometry = this };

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
