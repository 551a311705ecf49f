using System;
using System.ComponentModel;
using Newtonsoft.Json;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.Models
{
    /// <summary>
    /// A bar gauge filled along its length: Value is the filled part in percent (0 to 100), Percent
    /// the same as a fraction clamped to 0..1, and PAW the filled length in pixels along
    /// ProcessLength. Percent and PAW are kept until Value changes or they are set to -1 (e.g. when
    /// the orientation changes), which asks for them to be computed again.
    /// </summary>
    public abstract class LinearGaugeItemBase : DrawableItem
    {
        private double value;
        private double percent = -1;
        private double paw = -1;

        [Category("Linear Gauge")]
        public virtual double Value
        {
            get => value;
            set
            {
                if (this.value == value)
                    return;
                this.value = value;
                Percent = -1;
                PAW = -1;
                OnPropertyChanged(nameof(Value));
            }
        }

        /// <summary>
        /// The length the gauge fills along (its width or its height).
        /// </summary>
        protected abstract double ProcessLength { get; }

        [JsonIgnore, Browsable(false), WebIgnore]
        public double Percent
        {
            get => percent < 0 ? (percent = Math.Max(0, Math.Min(1, Value / 100d))) : percent;
            set
            {
                percent = value;
                OnPropertyChanged(nameof(Percent));
            }
        }

        [JsonIgnore, Browsable(false), WebIgnore]
        public double PAW
        {
            get => paw < 0 ? (paw = ProcessLength * Percent) : paw;
            set
            {
                paw = value;
                OnPropertyChanged(nameof(PAW));
            }
        }
    }
}
