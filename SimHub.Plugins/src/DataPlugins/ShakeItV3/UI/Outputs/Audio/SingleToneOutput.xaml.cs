using SimHub.Plugins.DataPlugins.ShakeItV3.Settings;
using System.Windows.Controls;

namespace SimHub.Plugins.DataPlugins.ShakeItV3.UI.Outputs.Audio
{
    /// <summary>
    /// Logique d'interaction pour SingleToneOutput.xaml
    /// </summary>
    public partial class SingleToneOutput : UserControl
    {
        /// <summary>
        /// Layout and bindings come entirely from the XAML; there is no code-behind logic.
        /// </summary>
        public SingleToneOutput()
        {
            InitializeComponent();
        }
    }
}
