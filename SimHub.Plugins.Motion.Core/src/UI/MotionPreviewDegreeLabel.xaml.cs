/*
 * Code-behind that only loads the XAML for the degree label; the control has no logic of its own.
 */
using System.Windows;
using System.Windows.Controls;

namespace SimHub.Plugins.Motion.Core.UI
{
    /// <summary>
    /// Interaction logic for MotionPreviewDegreeLabel.xaml
    /// </summary>
    public partial class MotionPreviewDegreeLabel : UserControl
    {
        public MotionPreviewDegreeLabel()
        {
            InitializeComponent();
        }
    }
}
