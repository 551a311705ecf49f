using System.Windows.Controls;

namespace SimHub.Plugins.DataPlugins.ShakeItV3.UI.Filters
{
    /// <summary>
    /// The editor of the gamma filter; its settings are bound from the data context.
    /// </summary>
    public partial class GammaFilter : UserControl
    {
        public GammaFilter()
        {
            InitializeComponent();
        }
    }
}
