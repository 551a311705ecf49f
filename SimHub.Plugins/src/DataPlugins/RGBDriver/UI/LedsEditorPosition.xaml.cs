/*
 * Loads the XAML layout of LedsEditorPosition. The class adds no behaviour beyond the generated
 * InitializeComponent call.
 */
using System.Windows.Controls;

namespace SimHub.Plugins.DataPlugins.RGBDriver.UI
{
    /// <summary>
    /// Logique d'interaction pour LedsEditorPosition.xaml
    /// </summary>
    public partial class LedsEditorPosition : UserControl
    {
        public LedsEditorPosition()
        {
            InitializeComponent();
        }
    }
}
