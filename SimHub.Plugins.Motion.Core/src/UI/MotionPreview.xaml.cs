/*
 * Code-behind that only loads the XAML layout; MotionPlugin sets MainModel as its DataContext.
 */
using System.Windows;
using System.Windows.Controls;

namespace SimHub.Plugins.Motion.Core.UI
{
    /// <summary>
    /// Interaction logic for MotionPreview.xaml
    /// </summary>
    public partial class MotionPreview : UserControl
    {
        public MotionPreview()
        {
            InitializeComponent();
        }
    }
}
