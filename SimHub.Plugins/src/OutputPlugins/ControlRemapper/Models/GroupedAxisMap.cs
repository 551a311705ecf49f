/*
 * Axis mapping that carries a weight for combining it within a group of axes.
 */
using PropertyChanged;

namespace SimHub.Plugins.OutputPlugins.ControlRemapper.Models
{
    [AddINotifyPropertyChangedInterface]
    public class GroupedAxisMap : AxisMap
    {
        /// <summary>
        /// New maps start at a weight of 100.
        /// </summary>
        private double _Weight = 100d;

        public double Weight
        {
            get => _Weight;
            set
            {
                if (_Weight == value) return;
                _Weight = value;
            }
        }
    }
}
