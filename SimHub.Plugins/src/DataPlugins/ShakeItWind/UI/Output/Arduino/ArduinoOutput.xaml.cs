/*
 * Code-behind that only loads its XAML; it adds no handlers or state of its own.
 */
using SimHub.Plugins.DataPlugins.ShakeItWind.Outputs;
using System.Windows;
using System.Windows.Controls;

namespace SimHub.Plugins.DataPlugins.ShakeItWind.UI.Output.Arduino
{
    /// <summary>
    /// Interaction logic for ArduinoOutput.xaml
    /// </summary>
    public partial class ArduinoOutput : UserControl
    {
        public ArduinoOutput()
        {
            InitializeComponent();
        }
    }
}
