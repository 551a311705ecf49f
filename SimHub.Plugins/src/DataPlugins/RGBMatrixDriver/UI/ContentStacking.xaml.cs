/*
 * Code-behind for the ContentStacking control; it only loads the layout defined in its XAML.
 */
using System.Windows;
using System.Windows.Controls;


namespace SimHub.Plugins.DataPlugins.RGBMatrixDriver.UI
{
    /// <summary>
    /// Logique d'interaction pour ContentStacking.xaml
    /// </summary>
    public partial class ContentStacking : UserControl
    {
        public ContentStacking()
        {
            InitializeComponent();
        }
    }
}
