using System.Windows.Controls;

namespace SimHub.Plugins.DataPlugins.ShakeItV3.UI
{
    /// <summary>
    /// The editor of an effects group; its settings are bound from the data context.
    /// </summary>
    public partial class EffectGroupEditor : UserControl
    {
        public EffectGroupEditor()
        {
            InitializeComponent();
        }
    }
}
