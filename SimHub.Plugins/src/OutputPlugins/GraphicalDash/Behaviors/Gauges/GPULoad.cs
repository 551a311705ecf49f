/*
 * Gauge behavior in the System category that shows the main GPU load on a fixed 0 to 100 scale.
 * The load is read from the SystemInfosProvider plugin, and the game data passed in is ignored.
 */
using System;
using GameReaderCommon;
using SimHub.Plugins.DataPlugins;
using SimHub.Plugins.Dashstudio.Behaviors.Core.Implementations;
using SimHub.Plugins.Dashstudio.Behaviors.Core.Interfaces;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.Behaviors.Gauges;

public class GPULoad : GaugeBehaviorBase<NoSettings>
{
    public override bool ControlsMaximum()
    {
        return true;
    }

    public override bool ControlsMinimum()
    {
        return true;
    }

    public override bool ControlsValue()
    {
        return true;
    }

    public override string GetBehaviorCategory()
    {
        return "System";
    }

    public override string GetBehaviorName()
    {
        return "GPU load";
    }

    public override double GetDefaultValue()
    {
        return 0;
    }

    public override double GetMaximum()
    {
        return 100;
    }

    public override double GetMinimum()
    {
        return 0;
    }

    protected override double GetValue(GameData data)
    {
        return Convert.ToDouble(PluginManager.Instance.GetPlugin<SystemInfosProvider>()?.Settings?.MainGPULoad
                                    ?.GetValue() ?? 0d);
    }
}
