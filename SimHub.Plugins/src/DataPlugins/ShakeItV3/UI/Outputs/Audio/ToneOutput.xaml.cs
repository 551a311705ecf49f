using SimHub.Plugins.DataPlugins.ShakeItV3.Settings;
using System.Windows.Controls;
using System.Windows.Input;

namespace SimHub.Plugins.DataPlugins.ShakeItV3.UI.Outputs.Audio
{
    /// <summary>
    /// Logique d'interaction pour ToneOutput.xaml
    /// </summary>
    public partial class ToneOutput : UserControl
    {
        public ToneOutput()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Marking the press handled while the toggle is checked stops a click from unchecking it,
        /// so it can only be turned on.
        /// </summary>
        private void ToggleButton_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            //invalidate changes
            if((sender as System.Windows.Controls.Primitives.ToggleButton).IsChecked.GetValueOrDefault()==true)
            {
                e.Handled = true;
            }
        }
    }
}
