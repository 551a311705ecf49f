/*
 * Configures the shared Telvatra controller base for one board family. The constructor registers
 * the connection and mapping review items as required. The overrides supply the display name, the
 * two accepted type codes, a minimum version string of 1.02.9 and an AxisToCheck value of 4, and
 * they turn off reading the board type.
 */
using Newtonsoft.Json;
using SimHub.Plugins.Motion.Setup.Review;
using System.Collections.Generic;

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

        [JsonIgnore]
        public override string Name => "Telvatra Telvatra4U Controller";

        protected override List<string> ExpectedTypes() => new List<string> { "T4UM", "T4US" };

        protected override bool ReadBoardType => false;

        protected override string MinimumVersionForEnhancements => "1.02.9";

        protected override int AxisToCheck => 4;
    }
}
