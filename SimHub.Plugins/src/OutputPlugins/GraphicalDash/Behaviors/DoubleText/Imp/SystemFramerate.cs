/*
 * Shows the current frame rate in FPS from the system info plugin, ignoring the game data
 * argument. A null provider, settings, sensor or reading yields 0. IsActive always returns true,
 * so it shows without a game.
 */
using SimHub.Plugins.DataPlugins;
using System;
using GameReaderCommon;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.Behaviors.DoubleText.Imp
{
    public class SystemFramerate : DoubleBehaviorBase
    {
        public SystemFramerate() : base("System", "Framerate", 90, data => GetPluginValue(data), () => "FPS") { }
        private static double GetPluginValue(GameData data)
        {
            var provider = PluginManager.Instance.GetPlugin<SystemInfosProvider>();
            return Convert.ToDouble(provider?.Settings?.CurrentFrameRate?.GetValue() ?? 0d);
        }

        public override bool IsActive(GameData data)
        {
            return true;
        }
    }
}
