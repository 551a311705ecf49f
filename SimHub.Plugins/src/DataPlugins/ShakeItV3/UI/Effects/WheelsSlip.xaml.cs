using System.Windows.Controls;

namespace SimHub.Plugins.DataPlugins.ShakeItV3.UI.Effects
{
    /// <summary>
    /// The editor of the wheels slip and lock effects; its settings are bound from the data context.
    /// </summary>
    public partial class WheelsSlip : UserControl
    {
        public WheelsSlip()
        {
            InitializeComponent();
        }
    }
}
