/*
 * Root of the persisted Nextion settings, one entry for each display slot.
 */
using SimHub.Plugins.OutputPlugins.Dash.GLCDTemplating;
using System.Collections.Generic;

namespace SimHub.Plugins.OutputPlugins.Nextion
{
    public class NextionPluginSettings
    {
        public List<NextionDisplaySettings> Displays { get; set; }
    }
}
