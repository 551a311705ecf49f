using System;
using TaltaZa.Extensions;

namespace SimHub.Plugins.UI.Axis
{
    /// <summary>
    /// An input axis read from a property of the program (for example a pedal axis), turned into a
    /// 0..1 value following its movement. Unassigned (no property, or movement None) reads as null.
    /// </summary>
    public class AxisAssignment
    {
        public string PropertyName { get; set; }

        public AxisMovement Movement { get; set; } = AxisMovement.MinToMax;

        /// <summary>
        /// Raw values of the property at both ends of the axis.
        /// </summary>
        public double Minimum { get; set; } = 0;

        public double Maximum { get; set; } = 100;

        public double? GetValue()
        {
            if (string.IsNullOrWhiteSpace(PropertyName) || Movement == AxisMovement.None || Maximum == Minimum)
                return null;

            object raw = PluginManager.Instance?.GetPropertyValue(PropertyName);
            double value;
            try
            {
                if (raw == null) return null;
                value = Convert.ToDouble(raw);
            }
            catch (Exception)
            {
                return null;
            }

            double t = ((value - Minimum) / (Maximum - Minimum)).Clamp(0, 1);
            switch (Movement)
            {
                case AxisMovement.MaxToMin: return 1 - t;
                case AxisMovement.CenterToMinimum: return ((0.5 - t) * 2).Clamp(0, 1);
                case AxisMovement.CenterToMax: return ((t - 0.5) * 2).Clamp(0, 1);
                default: return t;
            }
        }
    }
}
