using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using Newtonsoft.Json;
using PropertyChanged;
using Xceed.Wpf.Toolkit.PropertyGrid.Attributes;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.Models.SubProperties.Shared.BorderSize
{
    /// <summary>
    /// The border of a dashboard item: a width per side, a radius per corner and a colour. Only the
    /// sides, corners and colour are saved; the combined values are computed from them.
    /// </summary>
    [ExpandableObject]
    [AddINotifyPropertyChangedInterface]
    public class BorderStyle : SubPropertyBindingBase
    {
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        public int BorderTop { get; set; }

        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        public int BorderBottom { get; set; }

        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        public int BorderLeft { get; set; }

        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        public int BorderRight { get; set; }

        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        public int RadiusTopLeft { get; set; }

        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        public int RadiusTopRight { get; set; }

        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        public int RadiusBottomLeft { get; set; }

        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        public int RadiusBottomRight { get; set; }

        public Color BorderColor { get; set; } = Colors.Transparent;

        public bool ShouldSerializeBorderColor() => BorderColor != Colors.Transparent;

        /// <summary>
        /// The common width of the four sides, or null when they differ; setting it sets all four.
        /// </summary>
        [JsonIgnore]
        [PropertyOrder(-1)]
        [DependsOn(nameof(BorderTop), nameof(BorderBottom), nameof(BorderLeft), nameof(BorderRight))]
        public int? AllBorders
        {
            get => Same(BorderTop, BorderBottom, BorderLeft, BorderRight);
            set
            {
                if (value.HasValue)
                    BorderTop = BorderBottom = BorderLeft = BorderRight = value.Value;
            }
        }

        /// <summary>
        /// The common radius of the four corners, or null when they differ; setting it sets all four.
        /// </summary>
        [JsonIgnore]
        [PropertyOrder(-1)]
        [DependsOn(nameof(RadiusTopLeft), nameof(RadiusTopRight), nameof(RadiusBottomLeft), nameof(RadiusBottomRight))]
        public int? AllCornerRadius
        {
            get => Same(RadiusTopLeft, RadiusTopRight, RadiusBottomLeft, RadiusBottomRight);
            set
            {
                if (value.HasValue)
                    RadiusTopLeft = RadiusTopRight = RadiusBottomLeft = RadiusBottomRight = value.Value;
            }
        }

        [JsonIgnore, Browsable(false)]
        [DependsOn(nameof(BorderTop), nameof(BorderBottom), nameof(BorderLeft), nameof(BorderRight))]
        public Thickness Border => new Thickness(BorderLeft, BorderTop, BorderRight, BorderBottom);

        [JsonIgnore, Browsable(false)]
        [DependsOn(nameof(RadiusTopLeft), nameof(RadiusTopRight), nameof(RadiusBottomLeft), nameof(RadiusBottomRight))]
        public CornerRadius CornerRadius => new CornerRadius(RadiusTopLeft, RadiusTopRight, RadiusBottomRight, RadiusBottomLeft);

        [JsonIgnore, Browsable(false)]
        [DependsOn(nameof(RadiusTopLeft), nameof(RadiusTopRight), nameof(RadiusBottomLeft), nameof(RadiusBottomRight))]
        public bool UseRadius => RadiusTopLeft > 0 || RadiusTopRight > 0 || RadiusBottomLeft > 0 || RadiusBottomRight > 0;

        private static int? Same(params int[] values)
        {
            return values.All(v => v == values[0]) ? values[0] : null;
        }
    }
}
