/*
 * Text behavior showing the ABS level as text, with "-" as the default text and "2" as the
 * designer sample.
 */
using GameReaderCommon;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.Behaviors.StringText.Imp;

public class ABSLevel : StringBehaviorBase
{
    public ABSLevel() : base("Telemetry", "ABS control level", "-",
        data => $"{data.NewData.ABSLevel}")
    {
    }

    public override string GetDesignerText()
    {
        return "2";
    }
}
