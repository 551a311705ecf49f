/*
 * Plots a gamma response curve. Each change of the Gamma dependency property recomputes a
 * GammaCurve table over 0 to 100 and refills ResponseCurve with 101 (input, output) points,
 * creating the collection on first use.
 */
using SimHub.Plugins.DataPlugins.ShakeItV3.Utilities;
using System.Windows;
using System.Windows.Controls;
using OxyPlot;

namespace SimHub.Plugins.UI
{
    public partial class GammaPreview : UserControl
    {
        public static readonly DependencyProperty ResponseCurveProperty =
            DependencyProperty.Register("ResponseCurve", typeof(BulkObservableCollection<DataPoint>),
                typeof(GammaPreview), new PropertyMetadata(null));

        /// <summary>
        /// The -1 default means the callback runs as soon as any other gamma is assigned.
        /// </summary>
        public static readonly DependencyProperty GammaProperty =
            DependencyProperty.Register("Gamma", typeof(double),
                typeof(GammaPreview), new PropertyMetadata(-1d, onGammachanged));

        public BulkObservableCollection<DataPoint> ResponseCurve
        {
            get { return (BulkObservableCollection<DataPoint>)GetValue(ResponseCurveProperty); }
            set { SetValue(ResponseCurveProperty, value); }
        }

        public double Gamma
        {
            get { return (double)GetValue(GammaProperty); }
            set { SetValue(GammaProperty, value); }
        }

        private static void onGammachanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            GammaPreview me = d as GammaPreview;
            me.UpdateGamma();
        }

        GammaCurve gammaCurve = new GammaCurve();

        public GammaPreview()
        {
            InitializeComponent();
        }

        private void UpdateGamma()
        {
            if (ResponseCurve == null)
            {
                ResponseCurve = new BulkObservableCollection<DataPoint>();
            }
            // A maxval of 100 keeps the output on the same 0 to 100 scale as the inputs; for
            // example, gamma 0.5 at i = 25 gives 0.5 * 100 + 0.5 = 50.5, plotted as 50.
            gammaCurve.SetGamma(Gamma, 100);

            ResponseCurve.DoBulk(() =>
            {
                // Clearing first keeps the curve at exactly 101 points instead of appending them
                // to the previous curve.
                ResponseCurve.Clear();

                for (int i = 0; i <= 100; i++)
                {
                    ResponseCurve.Add(new DataPoint(i, gammaCurve.Gamma(i)));
                }
            });
        }
    }
}
