/*
 * Turns a Gamma value into a plotted response curve. Setting the Gamma dependency property runs
 * the change callback, which makes sure a ResponseCurve collection exists, passes Gamma and 100 to
 * the shared GammaCurve helper, and refills the collection with 101 sampled points in one bulk
 * operation.
 */
using Simhub.Plugins.SimuLight.Core;
using SimHub.Plugins.DataPlugins.ShakeItV3.Utilities;
using SimHub.Plugins.UI;
using System.Windows;
using System.Windows.Controls;

namespace Simhub.Plugins.SimuLight.UI
{
    /// <summary>
    /// Interaction logic for GammaPreview.xaml
    /// </summary>
    public partial class GammaPreview : UserControl
    {
        public static readonly DependencyProperty ResponseCurveProperty =
        DependencyProperty.Register("ResponseCurve", typeof(BulkObservableCollection<OxyPlot.DataPoint>), typeof(GammaPreview), new PropertyMetadata(null));

        public static readonly DependencyProperty GammaProperty =
        DependencyProperty.Register("Gamma", typeof(double), typeof(GammaPreview), new PropertyMetadata(-1.0, new PropertyChangedCallback(onGammachanged)));

        public GammaPreview()
        {
            InitializeComponent();
        }

        public BulkObservableCollection<OxyPlot.DataPoint> ResponseCurve
        {
            get { return (BulkObservableCollection<OxyPlot.DataPoint>)GetValue(ResponseCurveProperty); }
            set { SetValue(ResponseCurveProperty, value); }
        }


        public double Gamma
        {
            get { return (double)GetValue(GammaProperty); }
            set { SetValue(GammaProperty, value); }
        }

        GammaCurve gammaCurve = new GammaCurve();

        private static void onGammachanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as GammaPreview).UpdateGamma();
        }

        private void UpdateGamma()
        {
            // When nothing has been bound or assigned to ResponseCurve, a collection is created
            // here so the refill below always has a target.
            if (ResponseCurve == null)
            {
                ResponseCurve = new BulkObservableCollection<OxyPlot.DataPoint>();
            }

            gammaCurve.SetGamma(Gamma, 100);

            // The clear and all 101 adds run inside a single DoBulk call, so the old points are
            // removed before the new ones go in.
            ResponseCurve.DoBulk(() => {
                ResponseCurve.Clear();
                for (int i = 0; i <= 100; i++)
                {
                    // Each point pairs x = i, from 0 to 100 inclusive, with the helper's output
                    // for i.
                    ResponseCurve.Add(new OxyPlot.DataPoint(i, gammaCurve.Gamma(i)));
                }
            });
        }
    }
}
