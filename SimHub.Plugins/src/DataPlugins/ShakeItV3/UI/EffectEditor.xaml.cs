using System.Windows.Controls;
using SimHub.Plugins.DataPlugins.ShakeItV3.EffectsContainers;

namespace SimHub.Plugins.DataPlugins.ShakeItV3.UI
{
    /// <summary>
    /// The editor of an effect container in the main effects list; its settings are bound from the data context.
    /// </summary>
    public partial class EffectEditor : UserControl
    {
        public EffectEditor()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The container shown; it is the control's data context.
        /// </summary>
        public EffectsContainerBase EffectsContainerBase
        {
            get => DataContext as EffectsContainerBase;
            set => DataContext = value;
        }
    }
}
