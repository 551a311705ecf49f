/*
 * Code-behind for a WPF control that only loads its XAML.
 */
using System.Windows.Controls;

namespace SimHub.Plugins.Motion.Geometry.Common.UI
{
    public partial class AxisDirectionTip : UserControl
    {
        public AxisDirectionTip()
        {
            InitializeComponent();
        }
    }
}
