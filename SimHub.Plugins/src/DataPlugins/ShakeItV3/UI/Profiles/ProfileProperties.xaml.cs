/*
 * Code-behind for a dialog that edits a ShakeIt profile's properties. The two-argument constructor
 * binds the window to the profile and fills the game list GL with the configured games sorted by
 * name, after an "Any game" entry whose code is null. Cancel just closes the window; Save calls
 * the caller's OK action and then closes.
 */
using MahApps.Metro.SimpleChildWindow;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using SimHub.Plugins.DataPlugins.ShakeItV3.Settings;

namespace SimHub.Plugins.DataPlugins.ShakeItV3.UI.Profiles
{
    /// <summary>
    /// Logique d'interaction pour ProfileProperties.xaml
    /// </summary>
    public partial class ProfileProperties : ChildWindow
    {
        /// <summary>
        /// Defaults to false and is backed by this registration for binding.
        /// </summary>
        public static readonly DependencyProperty IsCreateModeProperty = DependencyProperty.Register("IsCreateMode", typeof(bool), typeof(ProfileProperties), new PropertyMetadata(false));

        /// <summary>
        /// Only scales the window; Profile, Settings and DataContext stay unset.
        /// </summary>
        public ProfileProperties()
        {
            InitializeComponent();
            this.Scale();
        }

        public ProfileProperties(ShakeItProfile profile, ShakeItSettings settings)
        {
            InitializeComponent();
            Profile = profile;
            Settings = settings;
            var supportedGames =
                Configuration.Games.OrderBy(i => i.Name).Select(i => new KeyValuePair<string, string>(i.Code, i.Name)).ToList();
            // Inserted at index 0, so "Any game" heads the list with a null key.
            supportedGames.Insert(0, new KeyValuePair<string, string>(null, "Any game"));
            GL.ItemsSource = supportedGames;
            DataContext = profile;
        }

        public bool IsCreateMode
        {
            get { return (bool)GetValue(IsCreateModeProperty); }
            set { SetValue(IsCreateModeProperty, value); }
        }

        public ShakeItSettings Settings { get; }

        private void cancel_Click(object sender, RoutedEventArgs e)
        {
           this.Close();
        }

        public Action OK;
        private ShakeItProfile Profile;

        private void save_Click(object sender, RoutedEventArgs e)
        {
            // OK must be assigned before Save is clicked; if it is null, the call throws before
            // Close runs.
            OK();
            this.Close();
        }
    }
}
