using System;
using System.Linq;
using System.Threading;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using CircularGauge;
using SimHub.Tests.WelraLix;
using Xunit;

namespace SimHub.Tests.CircularGauge
{
    public class CircularGaugeTests
    {
        [WpfFact]
        public void TheScaleSetsTheNeedleAngleAndColoursLabelsByRangeAndAlternateStyle()
        {
            // WPF controls need an STA thread.
            StaThread.Run(() =>
            {
                var gauge = new CircularGaugeControl
                {
                    Radius = 150,
                    MinValue = 0,
                    MaxValue = 100,
                    ScaleStartAngle = 135,
                    ScaleSweepAngle = 270,
                    MajorDivisionsCount = 50,
                    CurrentValue = 25,
                    OptimalRangeStartValue = 40,
                    OptimalRangeEndValue = 70,
                    ScaleLabelStyle = new ScaleLabelStyle { ScaleLabelForeground = Colors.White },
                    AlternateScaleLabelStyle = new AlternateScaleLabelStyle { Enabled = true, ScaleLabelForeground = Colors.Yellow },
                    AboveOptimalRangeStyle = new RangeStyle { EnableLabelColor = true, LabelColor = Colors.Red },
                };
                // The template must be applied before its named parts can be found.
                Assert.True(gauge.ApplyTemplate());

                gauge.RefreshScaleInternal();

                var pointer = (Path)gauge.Template.FindName("Pointer", gauge);
                // 135 + 270 × (25 − 0) / (100 − 0) = 202.5 degrees.
                Assert.Equal(202.5, ((RotateTransform)((TransformGroup)pointer.RenderTransform).Children[0]).Angle, 3);
                var ticks = (Grid)gauge.Template.FindName("TicksHost", gauge);
                var labels = ticks.Children.OfType<TextBlock>().ToList();
                Assert.Equal(new[] { "0", "50", "100" }, labels.Select(i => i.Text));
                // 100 is above the optimal range end of 70 and takes AboveOptimalRangeStyle's red.
                // 0 takes the alternate yellow and 50 the plain white.
                Assert.Equal(new[] { Colors.Yellow, Colors.White, Colors.Red }, labels.Select(i => ((SolidColorBrush)i.Foreground).Color));
            });
        }
    }
}
