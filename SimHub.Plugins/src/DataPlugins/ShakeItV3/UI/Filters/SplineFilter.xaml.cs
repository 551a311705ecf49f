using System.Windows.Controls;

namespace SimHub.Plugins.DataPlugins.ShakeItV3.UI.Filters
{
    /// <summary>
    /// The editor of the spline (response curve) filter; its settings are bound from the data context.
    /// </summary>
    public partial class SplineFilter : UserControl
    {
        public SplineFilter()
        {
            InitializeComponent();
        }
    }
}
