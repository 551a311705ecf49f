using System.Globalization;
using System.Windows;
using System.Windows.Media;
using SimHub.Tests.WelraLix;
using TaltaZa.WPF.Converters;
using Xunit;

namespace SimHub.Tests.TaltaZa
{
    public class TaltaZaWpfTests
    {
        // SolidColorBrush.Freeze is WindowsBase's Freezable.Freeze, which Mono's WindowsBase does not implement: runs where WPF is.
        [WpfFact]
        public void TextBrushContrastsWithTheBackground()
        {
            var converter = new BackgroundToTextBrushConverter();
            // Dark red gets white text and yellow gets black. Null falls back to white.
            Assert.Equal(Colors.White, ((SolidColorBrush)converter.Convert(System.Drawing.Color.FromArgb(200, 0, 0), typeof(Brush), null, CultureInfo.InvariantCulture)).Color);
            Assert.Equal(Colors.Black, ((SolidColorBrush)converter.Convert(Colors.Yellow, typeof(Brush), null, CultureInfo.InvariantCulture)).Color);
            Assert.Equal(Colors.White, ((SolidColorBrush)converter.Convert(null, typeof(Brush), null, CultureInfo.InvariantCulture)).Color);
        }

        [Fact]
        public void NumberConvertersRoundAndThreshold()
        {
            Assert.Equal(2.35, new DoubleRounding2DP().Convert(2.3456, typeof(double), null, CultureInfo.InvariantCulture));
            // Input that is not a number is passed back unchanged.
            Assert.Equal("n/a", new DoubleRounding0DP().Convert("n/a", typeof(double), null, CultureInfo.InvariantCulture));

            var threshold = new IsMoreThanVisibilityConverter { TriggerValue = 3, Hide = true };
            Assert.Equal(Visibility.Visible, threshold.Convert(4, typeof(Visibility), null, CultureInfo.InvariantCulture));
            // 3 is not more than 3, so it is hidden. Hide gives Hidden rather than Collapsed.
            Assert.Equal(Visibility.Hidden, threshold.Convert(3.0, typeof(Visibility), null, CultureInfo.InvariantCulture));
        }
    }
}
