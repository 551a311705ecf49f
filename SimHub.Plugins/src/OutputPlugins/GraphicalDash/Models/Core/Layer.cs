using System.ComponentModel;
using Newtonsoft.Json;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.Models
{
    /// <summary>
    /// A group of items of a screen drawn above or below the others; a layer can be repeated (each
    /// copy shifted by RepeatLeftOffset/RepeatTopOffset).
    /// </summary>
    public class Layer : ContainerItemBase
    {
        private double repeatLeftOffset;
        private double repeatTopOffset;
        private int repetitions = 1;

        [Browsable(false)]
        public override string ComponentTypeName => "Layer";

        [Category("Repetition")]
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        public double RepeatLeftOffset
        {
            get => repeatLeftOffset;
            set
            {
                if (repeatLeftOffset == value)
                    return;
                repeatLeftOffset = value;
                RaisePropertyChanged(nameof(RepeatLeftOffset));
            }
        }

        [Category("Repetition")]
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        public double RepeatTopOffset
        {
            get => repeatTopOffset;
            set
            {
                if (repeatTopOffset == value)
                    return;
                repeatTopOffset = value;
                RaisePropertyChanged(nameof(RepeatTopOffset));
            }
        }

        /// <summary>
        /// How many copies of the layer are drawn (bindable through RepetitionsBinding).
        /// </summary>
        [Category("Repetition")]
        public int Repetitions
        {
            get => repetitions;
            set
            {
                if (repetitions == value)
                    return;
                repetitions = value;
                RaisePropertyChanged(nameof(Repetitions));
            }
        }
    }
}
