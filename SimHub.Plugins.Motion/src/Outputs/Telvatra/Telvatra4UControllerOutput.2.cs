/*
 * Describes one Telvatra controller variant by overriding members of the generic Telvatra output
 * base. The constructor registers required connection and mapping review steps. The overrides
 * supply the display name, the two accepted type strings, a minimum firmware version string, an
 * axis count of 4 and a false board-type read flag.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using SimHub.Plugins.Motion.Setup.Review;

namespace SimHub.Plugins.Motion.Outputs.Telvatra
{
    [JsonObject(MemberSerialization.OptIn)]
    public class Telvatra4UControllerOutput : TelvatraControllerOutputBase<Telvatra4UControllerOutputSettings>
    {
        public Telvatra4UControllerOutput()
        {
            ReviewManager.Register(ReviewKey.Controller_Connection, ReviewDefaultBehaviour.Required);
            ReviewManager.Register(ReviewKey.Controller_Mapping, ReviewDefaultBehaviour.Required);
        }

        [JsonIgnore] public override string Name => "Telvatra Telvatra4U Controller";

        protected override List<string> ExpectedTypes() {
            // Builds a new list on each call, so a caller changing it does not affect later calls.
            return new List<string> {"T4UM", "T4US"};
        }

        protected override bool ReadBoardType => false;

        protected override string MinimumVersionForEnhancements => "1.02.9";

        protected override int AxisToCheck => 4;

    }
}
