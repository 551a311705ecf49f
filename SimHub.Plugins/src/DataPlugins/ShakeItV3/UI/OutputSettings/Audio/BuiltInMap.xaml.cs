/*
 * Code-behind for a control that lists effect-to-channel maps; each row's test button briefly
 * raises that channel's test flag.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using SimHub.Plugins.DataPlugins.ShakeItV3.Settings.Common;

namespace SimHub.Plugins.DataPlugins.ShakeItV3.UI.OutputSettings.Audio
{
    /// <summary>
    /// Logique d'interaction pour BuiltInMap.xaml
    /// </summary>
    public partial class BuiltInMap : UserControl
    {
        public BuiltInMap()
        {
            InitializeComponent();
        }

        private void testNow_Click(object sender, RoutedEventArgs e)
        {
            // Each row's data context must be a dictionary entry keyed by int; any other context
            // makes the cast throw.
            var dc = (KeyValuePair<int, EffectToChannel>)(sender as FrameworkElement).DataContext;
            dc.Value.TestChannel = true;
            // The flag is cleared about 500 ms later on a continuation. Each click schedules its
            // own reset, so a second click within that window is ended by the first click's timer.
            Task.Delay(500).ContinueWith(c => dc.Value.TestChannel = false);
        }
    }
}
