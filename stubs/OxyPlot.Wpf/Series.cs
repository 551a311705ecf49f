// Stand-in for OxyPlot.Wpf's series elements (outside library, not served): a series holds the points it is
// given through ItemsSource; it draws nothing (the renderer is not stood in).
using System.Windows.Controls;

namespace OxyPlot.Wpf
{
    public abstract class Series : ItemsControl
    {
    }

    public class LineSeries : Series
    {
    }
}
