/*
 * A control that shows options for one Simagic P1000 channel. A parent supplies the channel's
 * settings object through the Settings dependency property, so the XAML can bind to it.
 */
using SimHub.Plugins.DataPlugins.ShakeItV3.Settings.Vibrations;
using System.Windows;
using System.Windows.Controls;

namespace SimHub.Plugins.DataPlugins.ShakeItV3.UI.OutputSettings.Vibration
{
    /// <summary>
    /// Logique d'interaction pour P1000Options.xaml
    /// </summary>
    public partial class P1000Options : UserControl
    {
        /// <summary>
        /// The default is null until a parent sets or binds Settings.
        /// </summary>
        public static readonly DependencyProperty SettingsProperty =
DependencyProperty.Register("Settings", typeof(SimagicP1000ChannelSettings), typeof(P1000Options), new PropertyMetadata(null));

        public SimagicP1000ChannelSettings Settings
        {
            get { return (SimagicP1000ChannelSettings)GetValue(SettingsProperty); }
            set { SetValue(SettingsProperty, value); }
        }
        public P1000Options()
        {
            InitializeComponent();
        }
    }
}
