/*
 * Shows the main CPU fan speed in RPM from the system info plugin, ignoring the game data
 * argument. A null provider, settings, sensor or reading yields 0. IsActive always returns true,
 * whatever the game data.
 */
using SimHub.Plugins.DataPlugins;
using System;
using GameReaderCommon;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.Behaviors.DoubleText.Imp
{
    public class MainCPUFanSpeed : DoubleBehaviorBase
    {
        public MainCPUFanSpeed() : base("System", "Main CPU Fan Speed", 20, data => GetPluginValue(data), () => "RPM") { }
        private static double GetPluginValue(GameData data)
        {
            var provider = PluginManager.Instance.GetPlugin<SystemInfosProvider>();
            return Convert.ToDouble(provider?.Settings?.MainCPUFanSpeed?.GetValue() ?? 0d);
        }

        public override bool IsActive(GameData data)
        {
            return true;
        }
    }
}
