/*
 * Defines the hyper-axis variant of the SCN output, which changes only the display name, the icon
 * and the IsHyperAxisSCN flag.
 */
namespace SimHub.Plugins.Motion.Outputs.SCN
{
    public class SCNHyperAxisOutput : SCNOutput
    {
        public override string Name
        {
            get { return "Dyadic Hyper Axis (100mm)"; }
        }

        public override string PreviewIcon => "/SimHub.Plugins.Motion;component/Ressources/BrandSCN.png";


        public override bool IsHyperAxisSCN
        {
            get { return true; }
        }
    }
}
