/*
 * Code-behind for a speed-curving editor view; its only logic keeps a toggle button from being
 * switched off by mouse once checked.
 */
using Newtonsoft.Json.Linq;
using SimHub.Plugins.DataPlugins.ShakeItV3.Settings;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace SimHub.Plugins.DataPlugins.ShakeItV3.UI.Effects
{
    /// <summary>Interaction logic for SpeedCurving.xaml</summary>
    public partial class SpeedCurving : UserControl
    {
        public SpeedCurving()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Handling the preview event stops the click before the button toggles; unchecked buttons
        /// still receive it and can be checked.
        /// </summary>
        private void ToggleButton_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // Prevent toggle button from being unchecked.
            if ((sender as ToggleButton).IsChecked == true)
                e.Handled = true;
        }
    }
}
