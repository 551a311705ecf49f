using System.Collections.Generic;
using System.Drawing;
using SimHub.Plugins.OutputPlugins.GraphicalDash.UI;

namespace SimHub.Plugins.Devices.Registry.DescriptorBuilder.LEDS
{
    /// <summary>
    /// What the run-time buttons editor gives a logical button: its LED model among all the device's models
    /// and its default colour among the device's default colours.
    /// </summary>
    public class RunTimeContext
    {
        public DefaultLedModel DefaultLedModel { get; set; }

        public List<DefaultLedModel> LedModels { get; set; }

        public Color[] DefaultColors { get; set; }

        public Color DefaultColor { get; set; }
    }
}
