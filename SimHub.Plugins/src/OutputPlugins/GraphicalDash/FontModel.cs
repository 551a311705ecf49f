/*
 * Pairs a font's name with its WPF font family.
 */
using System.Windows.Media;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash
{
    public class FontModel
    {
        public string Name { get; set; }
        public FontFamily Family { get; set; }
    }
}
