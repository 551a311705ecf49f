/*
 * Code-behind for the response curve view, which only loads its XAML layout in the constructor.
 */
using System.Windows;
using System.Windows.Controls;

namespace SimHub.Plugins.GenericResponseFilters
{
    /// <summary>
    /// Logique d'interaction pour ResponseCurve.xaml
    /// </summary>
    public partial class ResponseCurve : UserControl
    {
        public ResponseCurve()
        {
            InitializeComponent();
        }
    }

}
