// Stand-in for OxyPlot.Wpf's Plot and its axis elements (outside library, not served): a plain control holding
// the axes and series declared in XAML; it draws nothing (the renderer is not stood in).
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;

namespace OxyPlot.Wpf
{
    public class Plot : Control
    {
        public ObservableCollection<Axis> Axes { get; } = new ObservableCollection<Axis>();

        public ObservableCollection<Series> Series { get; } = new ObservableCollection<Series>();
    }

    public abstract class Axis : FrameworkElement
    {
        public static readonly DependencyProperty ExtraGridlinesProperty =
            DependencyProperty.Register(nameof(ExtraGridlines), typeof(double[]), typeof(Axis), new PropertyMetadata(null));

        public double[] ExtraGridlines
        {
            get => (double[])GetValue(ExtraGridlinesProperty);
            set => SetValue(ExtraGridlinesProperty, value);
        }
    }

    public class LinearAxis : Axis
    {
    }
}
