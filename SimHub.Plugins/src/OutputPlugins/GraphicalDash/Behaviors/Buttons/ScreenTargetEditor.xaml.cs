using System.Windows.Controls;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.Behaviors.Buttons
{
    /// <summary>
    /// Logica di interazione per ScreenTargetEditor.xaml
    /// </summary>
    public partial class ScreenTargetEditor : UserControl
    {
        /// <summary>
        /// Editor view for ScreenTargetSettings; its DataContext is set by whoever creates it.
        /// </summary>
        public ScreenTargetEditor()
        {
            InitializeComponent();
        }
    }
}
