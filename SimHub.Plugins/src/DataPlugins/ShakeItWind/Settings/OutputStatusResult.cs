/*
 * Mutable holder for raw left, right and center levels, read by OutputStatus.CopyFromAndTruncate.
 */
using PropertyChanged;

namespace SimHub.Plugins.DataPlugins.ShakeItWind.Settings
{
    [AddINotifyPropertyChangedInterface]
    public class OutputStatusResult
    {
        public double Left { get; set; }
        public double Right { get; set; }
        public double Center { get; set; }
    }
}
