/*
 * Code-behind for a user control that only loads its XAML; it adds no properties, state or logic.
 */
using System.Windows;
using System.Windows.Controls;

namespace SimHub.Plugins.Motion.Outputs.Telvatra.UI
{
    /// <summary>
    /// Interaction logic for SpikeLimiterControllerSettingInfo.xaml
    /// </summary>
    public partial class SpikeLimiterControllerSettingInfo : UserControl
    {
        public SpikeLimiterControllerSettingInfo()
        {
            InitializeComponent();
        }
    }
}
