/*
 * Defines the VNM motion output on the serial output base. The constructor registers required
 * connection and mapping review steps, and serialization is opt-in. The overrides supply the name,
 * the icon, a settings view bound to this instance and a protocol axis count of 9.
 */
using System.IO.Ports;
using System.Windows.Controls;
using Newtonsoft.Json;
using Simhub.Plugins.Motion.Models;
using SimHub.Plugins.Motion.Outputs.VNM.UI;
using SimHub.Plugins.Motion.Setup.Review;

namespace SimHub.Plugins.Motion.Outputs.VNM
{
    [JsonObject (MemberSerialization.OptIn)]
    public class VNMControllerOutput : SerialOutputBase<VNMControllerOutputSettings> {
        public VNMControllerOutput()
        {
            ReviewManager.Register(ReviewKey.Controller_Connection, ReviewDefaultBehaviour.Required);
            ReviewManager.Register(ReviewKey.Controller_Mapping, ReviewDefaultBehaviour.Required);
        }

        [JsonIgnore]
        public override string Name => "VNM Motion Controller";

        [JsonIgnore]
        public override string PreviewIcon => "/SimHub.Plugins.Motion;component/Ressources/BrandVNM.png";

        /// <summary>
        /// Builds a new view on every read, each with Output set to this instance, so two reads
        /// return two different controls.
        /// </summary>
        public override Control SettingsControl => new VNMControllerOutputSettings { Output = this };

        /// <summary>
        /// The settings constructor passes the same 9 to its base.
        /// </summary>
        protected override int ProtocolAxis => 9;
    }
}
