/*
 * Text behavior, always reported active, that shows the configured local fuel unit. The default
 * text, the live value and the designer text all read that same setting.
 */
using GameReaderCommon;
using SimHub.Plugins.Dashstudio.Behaviors.Core.Interfaces;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.Behaviors.StringText.Imp;

public class FuelUnit : StringBehaviorBase
{
    /// <summary>
    /// The default is read once at construction, while the provider rereads the setting on each
    /// call. A later unit change therefore shows in live values but not in the stored default.
    /// </summary>
    public FuelUnit() : base("Telemetry", "Fuel Unit",
        PluginManager.Instance.GameManager.GameUnitSettings.LocalFuelUnit.ToString(),
        data => PluginManager.Instance.GameManager.GameUnitSettings.LocalFuelUnit.ToString())
    {
    }

    public override bool IsActive(GameData data)
    {
        return true;
    }
    public override string GetDesignerText()
    {
        return PluginManager.Instance.GameManager.GameUnitSettings.LocalFuelUnit.ToString();
    }
}
