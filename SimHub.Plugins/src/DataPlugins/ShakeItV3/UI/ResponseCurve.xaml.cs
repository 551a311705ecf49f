/*
 * Code-behind for a user control whose only logic is loading its XAML layout in the constructor.
 */
using System.Windows;
using System.Windows.Controls;

namespace SimHub.Plugins.DataPlugins.ShakeItV3.UI
{
    /// <summary>
    /// Interaction logic for ResponseCurve.xaml
    /// </summary>
    public partial class ResponseCurve : UserControl
    {
        public ResponseCurve()
        {
            InitializeComponent();            
        }
    }
}
