/*
 * Serial output for a VNM controller, built on SerialOutputBase with the VNM settings type. Its
 * constructor marks the connection and mapping reviews as required. Its overrides give the display
 * name and the preview icon, a ProtocolAxis value of 9, and a settings control bound to this
 * instance.
 */
using Newtonsoft.Json;
using SimHub.Plugins.Motion.Outputs.VNM.UI;
using SimHub.Plugins.Motion.Setup.Review;
using System.IO.Ports;
using System.Windows.Controls;

namespace SimHub.Plugins.Motion.Outputs.VNM
{
    [JsonObject(MemberSerialization.OptIn)]
    public class VNMControllerOutput : SerialOutputBase<VNMControllerOutputSettings>
    {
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
        /// Each read builds a new control, so callers should not expect the same instance twice.
        /// </summary>
        public override Control SettingsControl => new UI.VNMControllerOutputSettings() { Output = this };

        /// <summary>
        /// Same number as the 9 passed to the settings base constructor in
        /// VNMControllerOutputSettings.
        /// </summary>
        protected override int ProtocolAxis => 9;
    }
}
