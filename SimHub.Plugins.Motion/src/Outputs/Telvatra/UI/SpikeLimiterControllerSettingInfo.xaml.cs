/*
 * Code-behind for a WPF user control with no logic of its own; it only loads its markup.
 */
namespace SimHub.Plugins.Motion.Outputs.Telvatra.UI
{
    using PropertyChanged;
    using System.Windows.Controls;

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
