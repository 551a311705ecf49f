/*
 * Text behavior, always reported active, that shows the configured local speed unit. The default
 * text, the live value and the designer text all read that same setting.
 */
using GameReaderCommon;
using SimHub.Plugins.Dashstudio.Behaviors.Core.Interfaces;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.Behaviors.StringText.Imp;

public class SpeedUnit : StringBehaviorBase
{
    /// <summary>
    /// The default is read once at construction, while the provider rereads the setting on each
    /// call. A later unit change therefore shows in live values but not in the stored default.
    /// </summary>
    public SpeedUnit()
        : base("Telemetry", "Speed Unit", PluginManager.Instance.GameManager.GameUnitSettings.LocalSpeedUnit.ToString(),
            data => PluginManager.Instance.GameManager.GameUnitSettings.LocalSpeedUnit.ToString())
    {
    }

    public override bool IsActive(GameData data)
    {
        return true;
    }
    public override string GetDesignerText()
    {
        return PluginManager.Instance.GameManager.GameUnitSettings.LocalSpeedUnit.ToString();
    }
}
