/*
 * Control for a single audio channel that binds its view to a model built from that channel's
 * settings. Its test button briefly raises the test flag on every map in the channel's global
 * channel settings.
 */
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using SimHub.Plugins.DataPlugins.ShakeItV3;
using SimHub.Plugins.DataPlugins.ShakeItV3.Settings.Common;
using SimHub.Plugins.DataPlugins.ShakeItV3.UI;
using SimHub.Plugins.DataPlugins.ShakeItV3.UI.OutputSettings.Audio;
using SimHub.Plugins.UI;

namespace SimHub.Plugins.DataPlugins.ShakeItV3.UI.OutputSettings.Audio
{
    public partial class BuiltInMapMono : UserControl
    {
        /// <summary>
        /// Set only by the constructor that takes settings; testNow_Click reads its maps.
        /// </summary>
        Settings.Audio.AudioChannelSettings audioChannelSettings;

        /// <summary>
        /// Leaves the settings field null, so the test button needs the other constructor to have
        /// been used.
        /// </summary>
        public BuiltInMapMono()
        {
            InitializeComponent();
        }
        public BuiltInMapMono(Settings.Audio.AudioChannelSettings audioChannelSettings)
        {
            InitializeComponent();
            this.audioChannelSettings = audioChannelSettings;
            // The view binds to a model wrapping the settings, not to the settings object itself.
            this.DataContext = new BuiltInMapMonoModel(audioChannelSettings);
        }

      
        private void testNow_Click(object sender, RoutedEventArgs e)
        {
            // The outer loop runs the whole pass twice, so each map is raised twice and gets two
            // scheduled resets.
            for (var i =0; i< 2;i++)
            foreach (var dc in audioChannelSettings.GlobalChannelsSettingsEx.Maps)
            {
                dc.Value.TestChannel = true;
                // Each iteration captures its own map entry, so every delayed reset clears the
                // flag of the map it was queued for.
                Task.Delay(500).ContinueWith(c => dc.Value.TestChannel = false);
            }
        }
    }
}
