/*
 * Shows speed in the local unit; the unit text is read from the game manager's settings each time
 * the lambda runs, so it follows unit changes.
 */
using GameReaderCommon;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.Behaviors.DoubleText.Imp
{
    public class Speed : DoubleBehaviorBase
    {
        public Speed()
            : base("Telemetry",
                  "Speed",
                  0,
                (data) => data.NewData.SpeedLocal,
                () => {
                    return PluginManager.Instance.GameManager.GameUnitSettings.LocalSpeedUnit.ToString();
                    },
                true)
        {
            
        }
    }
}
