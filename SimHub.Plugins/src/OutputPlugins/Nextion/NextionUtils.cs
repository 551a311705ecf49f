// Written for the Nextion plugin: colours as the Nextion screens take them.
namespace SimHub.Plugins.OutputPlugins.Nextion
{
    public static class NextionUtils
    {
        /// <summary>
        /// RGB565: 5 bits of red, 6 of green, 5 of blue (e.g. red gives 63488).
        /// </summary>
        public static int To565Color(System.Windows.Media.Color color)
        {
            return (color.R >> 3) << 11 | (color.G >> 2) << 5 | color.B >> 3;
        }
    }
}
