/*
 * Text behavior showing the traction control level as text, with "-" as the default text and "5"
 * as the designer sample.
 */
using GameReaderCommon;
using SimHub.Plugins.Dashstudio.Behaviors.Core.Implementations;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.Behaviors.StringText.Imp;

public class TCLevel : StringBehaviorBase
{
    public TCLevel() : base("Telemetry", "Traction control level", "-",
        data => $"{data.NewData.TCLevel}")
    {
    }

    public override string GetDesignerText()
    {
        return "5";
    }
}
