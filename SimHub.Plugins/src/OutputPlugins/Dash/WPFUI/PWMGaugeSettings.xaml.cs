/*
 * Code-behind for the PWM gauge settings control. All it does is load the control's XAML-defined
 * content.
 */
using SerialDash;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace SimHub.Plugins.OutputPlugins.Dash.WPFUI
{
    /// <summary>
    /// Interaction logic for PWMGaugeSettings.xaml
    /// </summary>
    public partial class PWMGaugeSettings : UserControl
    {
        public PWMGaugeSettings()
        {
            InitializeComponent();
        }
    }
}
