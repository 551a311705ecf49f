/*
 * Shows a SplineFilter as a small response-curve plot that opens a modal editor when pressed.
 * After the editor closes, the plot is rebuilt from the filter, whether its points were saved or
 * restored.
 */
using SimHub.Plugins.DataPlugins.ShakeItV3.Filters;
using SimHub.Plugins.DataPlugins.ShakeItV3.UI.ResponseCurves;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace SimHub.Plugins.DataPlugins.ShakeItV3.UI
{
    /// <summary>
    /// Interaction logic for SplineResponseCurve.xaml
    /// </summary>
    public partial class SplineResponseCurve : UserControl
    {
        public SplineFilter Filter { get; }

        /// <summary>
        /// The filter must be set before RefreshModel, which builds the plot from it.
        /// </summary>
        public SplineResponseCurve(SplineFilter filter) : this()
        {
            Filter = filter;
            RefreshModel();
        }

        public void RefreshModel()
        {
            // Passes 8 here, where the editor passes 12.
            Plot1.Model = SplineResponseCurveHelper.GetEditableModel(Filter, this, 8);
        }

        public SplineResponseCurve()
        {
            InitializeComponent();
        }

        private void Bd_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // The editor shares this control's DataContext and is owned by and centered on the
            // containing window.
            var window = new SplineResponseCurveEditor(Filter)
            {
                DataContext = this.DataContext,
                WindowStartupLocation = WindowStartupLocation.CenterOwner,
                Owner = Window.GetWindow(this),
            };
            window.ShowDialog();
            // Runs after ShowDialog returns, so the plot reflects the filter as the editor left
            // it.
            RefreshModel();
        }
    }
}
