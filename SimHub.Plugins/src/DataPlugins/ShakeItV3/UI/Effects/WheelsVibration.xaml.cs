using System.Windows.Controls;

namespace SimHub.Plugins.DataPlugins.ShakeItV3.UI.Effects
{
    /// <summary>
    /// The editor of the road vibration effect; its settings are bound from the data context.
    /// </summary>
    public partial class WheelsVibration : UserControl
    {
        public WheelsVibration()
        {
            InitializeComponent();
        }
    }
}
