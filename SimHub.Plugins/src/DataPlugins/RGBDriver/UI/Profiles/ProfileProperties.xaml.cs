/*
 * Child window that edits a profile's name, game and description through bindings on the profile
 * set as DataContext. It does not apply changes itself. Save runs the OK callback supplied by the
 * caller and then closes, while cancel only closes, so the caller decides what is written back.
 */
using MahApps.Metro.SimpleChildWindow;
using SimHub.Plugins.DataPlugins.RGBDriver.Settings;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace SimHub.Plugins.DataPlugins.RGBDriver.UI.Profiles
{
    /// <summary>
    /// Logique d'interaction pour ProfileProperties.xaml
    /// </summary>
    public partial class ProfileProperties : ChildWindow
    {
        private Profile Profile;
        public Action OK;

        /// <summary>
        /// Parameterless constructor: scales the window but sets no profile, settings or game list.
        /// </summary>
        public ProfileProperties()
        {
            InitializeComponent();
            this.Scale();
        }

        /// <summary>
        /// The constructor used by callers, which fills the game list and binds the given profile;
        /// it does not call Scale.
        /// </summary>
        public ProfileProperties(Profile profile, LedsSettings settings)
        {
            InitializeComponent();
            Profile = profile;
            Settings = settings;

            var games = Configuration.Games.OrderBy(i => i.Name).Select(i => new KeyValuePair<string, string>(i.Code, i.Name)).ToList( );
            // A null code is placed first as "Any game", so a profile without a game code can
            // match the first entry; the other games are sorted by name.
            games.Insert(0, new KeyValuePair<string, string>(null, "Any game"));
           
            GL.ItemsSource = games;

            this.DataContext = profile;
        }

        public LedsSettings Settings { get; }

        private void cancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Defaults to false and is not set anywhere in this code.
        /// </summary>
        public static readonly DependencyProperty IsCreateModeProperty = DependencyProperty.Register("IsCreateMode", typeof(bool), typeof(ProfileProperties), new PropertyMetadata(false));

        public bool IsCreateMode
        {
            get { return (bool)GetValue(IsCreateModeProperty); }
            set { SetValue(IsCreateModeProperty, value); }
        }

        private void save_Click(object sender, RoutedEventArgs e)
        {
            // The callback runs before Close, so the caller applies the edit while this window is
            // still open.
            OK();
            Close();
        }
    }
}
