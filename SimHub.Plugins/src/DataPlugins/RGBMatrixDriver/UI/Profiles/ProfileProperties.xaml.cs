/*
 * A child dialog for a profile's properties, bound directly to the profile instance it is given.
 * The game list holds the configured games sorted by name, with an "Any game" entry first. Save
 * invokes the caller's OK callback and then closes, while Cancel only closes.
 */
using MahApps.Metro.SimpleChildWindow;
using SimHub.Plugins.DataPlugins.RGBMatrixDriver.Settings;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace SimHub.Plugins.DataPlugins.RGBMatrixDriver.UI.Profiles
{
    /// <summary>
    /// Logique d'interaction pour ProfileProperties.xaml
    /// </summary>
    public partial class ProfileProperties : ChildWindow
    {
        public static readonly DependencyProperty IsCreateModeProperty = DependencyProperty.Register(nameof(IsCreateMode), typeof(bool), typeof(ProfileProperties), new PropertyMetadata(false));

        RGBMatrixProfile Profile;

        /// <summary>
        /// Must be assigned before Save is clicked, because save_Click calls it with no null check.
        /// </summary>
        public Action OK;
        public ProfileProperties()
        {
            InitializeComponent();
            this.Scale();
        }

        public ProfileProperties(RGBMatrixProfile profile, MatrixSettings settings)
        {
            InitializeComponent();
            Profile = profile;
            Settings = settings;

            var gameDictionary = new List<KeyValuePair<string, string>>(Configuration.Games.OrderBy(i => i.Name)
                .Select(i => new KeyValuePair<string, string>(i.Code, i.Name)));

            // The "Any game" entry at index 0 has a null code, unlike every entry built from the
            // configured games.
            gameDictionary.Insert(0, new KeyValuePair<string, string>(null, "Any game"));
            GL.ItemsSource = gameDictionary;

            DataContext = profile;
        }

        public MatrixSettings Settings
        {
            get;
        }


        private void cancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        public bool IsCreateMode
        {

            get => (bool)GetValue(IsCreateModeProperty);
            set => SetValue(IsCreateModeProperty, value);
        }

        private void save_Click(object sender, RoutedEventArgs e)
        {
            OK();
            Close();
        }
    }
}
