/*
 * Loads the XAML layout of LedsEditorColors. The class adds no behaviour beyond the generated
 * InitializeComponent call.
 */
using System.Windows.Controls;

namespace SimHub.Plugins.DataPlugins.RGBDriver.UI
{
    /// <summary>
    /// Logique d'interaction pour LedsEditorColors.xaml
    /// </summary>
    public partial class LedsEditorColors : UserControl
    {
        public LedsEditorColors()
        {
            InitializeComponent();
        }
    }
}
