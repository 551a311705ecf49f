/*
 * Settings type for this display that adds nothing to BitmapDisplaySettings.
 */
using System.Windows;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash
{
    public class DalraTraSettings : BitmapDisplaySettings
    {
        public DalraTraSettings()
        {
        }
    }
}
