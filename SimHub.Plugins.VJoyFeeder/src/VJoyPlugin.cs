/*
 * A SimHub input plugin that creates a FeederCore for vJoy device 1 on Init and stops its loop
 * thread on End; it supplies no settings control.
 */
using System.Windows.Controls;

namespace SimHub.Plugins.VJoyFeeder
{
    [PluginDescription("Allow you to emulate a gamepad from any SimHub input")]
    [PluginAuthor("Cylarix")]
    [PluginName("VJoy Feeder")]
    class VJoyPlugin : IInputPlugin, IWPFSettings
    {

        public PluginManager PluginManager
        {
            get; set;
        }

        public FeederCore Core { get; private set; }

        public void End(PluginManager pluginManager)
        {
            Core.Stop();
        }

        public void Init(PluginManager pluginManager)
        {
            // If acquisition fails, Core still exists but its thread is never started.
            Core = new FeederCore(1, this);

            
        }

        public Control GetWPFSettingsControl(PluginManager pluginManager)
        {
            // Returning null means there is no settings UI.
            return null;
        }
    }
}
