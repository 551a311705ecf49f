using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;

// The gauge's default template is in this assembly's Themes/Generic.xaml.
[assembly: ThemeInfo(ResourceDictionaryLocation.None, ResourceDictionaryLocation.SourceAssembly)]

namespace CircularGauge
{
    /// <summary>
    /// Parts of the gauge that a property change puts out of date; OnChanged ORs them into the pending
    /// set and OnRender redraws and clears them one by one.
    /// </summary>
    [Flags]
    public enum AffectedPart
    {
        None = 0,
        Scale = 1,
        BackGround = 2,
        Glass = 4,
        Range = 8,
        Radial = 16,
        CurrentValue = 32,
        Needle = 64,
        Pointer = 128,
        PointerCap = 256,
        HideArcs = 512,
    }

    /// <summary>
    /// Colours of one band of the scale (below, inside or above the optimal range): the band's arc,
    /// and, where enabled, the colours of its ticks and labels in place of the gauge-wide ones.
    /// </summary>
    public class RangeStyle
    {
        public Color RangeColor { get; set; }

        public bool EnableMajorColor { get; set; }

        public Color MajorTickColor { get; set; }

        public bool EnableMinorColor { get; set; }

        public Color MinorTickColor { get; set; }

        public bool EnableLabelColor { get; set; }

        public Color LabelColor { get; set; }
    }

    /// <summary>
    /// How the scale labels are drawn: distance from the centre, font, colour, and the smallest box
    /// a label is centred in.
    /// </summary>
    public class ScaleLabelStyle
    {
        public double ScaleLabelRadius { get; set; }

        public FontFamily ScaleLabelFont { get; set; }

        public double ScaleLabelFontSize { get; set; } = 12;

        public FontStyle ScaleLabelFontStyle { get; set; } = FontStyles.Normal;

        public FontWeight ScaleLabelFontWeight { get; set; } = FontWeights.Normal;

        public Size ScaleLabelSize { get; set; }

        public Color ScaleLabelForeground { get; set; } = Colors.White;
    }

    /// <summary>
    /// A second label style; when enabled it is used for every other label (the 1st, 3rd, 5th…).
    /// </summary>
    public class AlternateScaleLabelStyle : ScaleLabelStyle
    {
        public bool Enabled { get; set; }
    }

    /// <summary>
    /// Sizes the template's circles: a radius gives a diameter of twice its value.
    /// </summary>
    public class RadiusToDiameterConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is double radius ? radius * 2 : 0d;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is double diameter ? diameter / 2 : 0d;
        }
    }
}
