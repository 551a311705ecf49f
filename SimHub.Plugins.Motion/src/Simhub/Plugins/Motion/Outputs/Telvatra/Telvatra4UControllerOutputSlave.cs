/*
 * Telvatra4U controller output configured as a secondary board. It clears the default actuator
 * roles, reports itself as not primary, accepts only the single board type listed, and does not
 * read the board type.
 */
using Newtonsoft.Json;
using SimHub.Plugins.Motion.Geometry;
using Simhub.Plugins.Motion.Models;
using System.Collections.Generic;

namespace SimHub.Plugins.Motion.Outputs.Telvatra
{
    [JsonObject(MemberSerialization.OptIn)]
    public class Telvatra4UControllerOutputSlave : Telvatra4UControllerOutput
    {
        public Telvatra4UControllerOutputSlave()
        {
            // Clears the default actuator roles so this secondary board starts with none assigned.
            Settings.ActuatorOrderingSettings.RemoveDefaultRoles();
        }

        [JsonIgnore]
        public override string Name => "Telvatra Telvatra4U Controller Slave";

        public override bool IsPrimary => false;

        protected override List<string> ExpectedTypes()
        {
            return new List<string> { "T4US" };
        }

        protected override bool ReadBoardType => false;

    }

}
