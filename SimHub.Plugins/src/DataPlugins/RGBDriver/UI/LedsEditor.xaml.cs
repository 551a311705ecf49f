using System.Windows.Controls;

namespace SimHub.Plugins.DataPlugins.RGBDriver.UI
{
    /// <summary>
    /// Logique d'interaction pour LedsEditor.xaml
    /// </summary>
    public partial class LedsEditor : UserControl
    {
        /// <summary>
        /// This control is laid out entirely in its XAML and has no code-behind logic.
        /// </summary>
        public LedsEditor()
        {
            InitializeComponent();
        }
    }
}
