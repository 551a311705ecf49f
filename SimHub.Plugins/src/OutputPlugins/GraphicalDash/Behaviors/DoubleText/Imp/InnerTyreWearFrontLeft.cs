/*
 * Shows front-left tyre wear from game data in percent, previewing 20 in the designer.
 */
namespace SimHub.Plugins.OutputPlugins.GraphicalDash.Behaviors.DoubleText.Imp
{
    public class InnerTyreWearFrontLeft : DoubleBehaviorBase
    {
        public InnerTyreWearFrontLeft() : base("Telemetry", "Tyre Wear Front Left", 20, d => d.NewData.TyreWearFrontLeft, () => "%")
        {
            
        } 
    }
}
