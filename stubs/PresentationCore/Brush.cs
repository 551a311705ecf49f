// Run-time stand-in for PresentationCore's System.Windows.Media.Brush and SolidColorBrush, so that the web
// plugin's types holding a brush (BrushWrapper) load when the web server discovers its controllers under Mono
// in the tests; a solid brush keeps its colour.
namespace System.Windows.Media
{
    public abstract class Brush
    {
    }

    public sealed class SolidColorBrush : Brush
    {
        public SolidColorBrush(Color color)
        {
            Color = color;
        }

        public Color Color { get; set; }
    }
}
