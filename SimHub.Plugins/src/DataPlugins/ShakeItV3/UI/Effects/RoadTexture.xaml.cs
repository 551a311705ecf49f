using System.Windows.Controls;

namespace SimHub.Plugins.DataPlugins.ShakeItV3.UI.Effects
{
    /// <summary>
    /// The editor of the simulated road texture effect; its settings are bound from the data context.
    /// </summary>
    public partial class RoadTexture : UserControl
    {
        public RoadTexture()
        {
            InitializeComponent();
        }
    }
}
