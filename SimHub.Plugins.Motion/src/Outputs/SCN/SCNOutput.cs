// Stand-in for the SCN controller output, which is not in the repo: it drives the controller through the
// vendor's native SCN library (the calls of SCNDLLContracts), which is not here either. It lets the output
// list and its hyper axis variant run: started, it reports the controller as not found and sends nothing.
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using Simhub.Plugins.Motion.Models;
using SimHub.Plugins.Motion.Contracts;
using SimHub.Plugins.Motion.Geometry;

namespace SimHub.Plugins.Motion.Outputs.SCN
{
    public class SCNOutputSettings : ActuatorOrderingSettingsBase
    {
        public SCNOutputSettings() : base(true, 1)
        {
        }
    }

    public class SCNOutput : MotionOutputBase<SCNOutputSettings>
    {
        public override string Name => "Dyadic SCN";

        public override string PreviewIcon => "/SimHub.Plugins.Motion;component/Ressources/BrandSCN.png";

        public virtual bool IsHyperAxisSCN => false;

        public override Control SettingsControl => null;

        protected override IEnumerable<string> GetOutputConfigurationErrorsInternal(bool ignoreAxisAssignment) => Enumerable.Empty<string>();

        public override IEnumerable<string> GetReservedSerialPorts() => Enumerable.Empty<string>();

        protected override void StartInternal()
        {
            ConnectionState = OutputConnectionState.NotFound;
        }

        public override void StopInternal()
        {
            ConnectionState = OutputConnectionState.Disconnected;
        }

        protected override void KeepAliveInternal(CompositeGeometryResult geometryResult)
        {
        }

        protected override void UpdateInternal(CompositeGeometryResult geometryResult, SCNOutputSettings currentSettings)
        {
        }
    }
}
