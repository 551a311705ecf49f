/*
 * Settings panel for the crash filter of the bound motion effects profile. Its handlers read and
 * change that profile directly, so CurrentProfile must be set before the user interacts.
 * ShowAllSettings defaults to false.
 */
using Simhub.Plugins.Motion.Settings;
using System.Windows;
using System.Windows.Controls;
using SimHub.Plugins.Styles;

namespace SimHub.Plugins.Motion.UI
{
    /// <summary>
    /// Логика взаимодействия для ProfileSettingsCrashFilter.xaml
    /// </summary>
    public partial class ProfileSettingsCrashFilter : UserControl
    {
        public static readonly DependencyProperty ShowAllSettingsProperty = DependencyProperty.Register(nameof(ShowAllSettings), typeof(bool), typeof(ProfileSettingsCrashFilter), new PropertyMetadata(false));

        public static readonly DependencyProperty CurrentProfileProperty = DependencyProperty.Register(nameof(CurrentProfile), typeof(Simhub.Plugins.Motion.Settings.MotionEffectsProfile), typeof(ProfileSettingsCrashFilter), new PropertyMetadata(null));

        public ProfileSettingsCrashFilter()
        {
            InitializeComponent();
        }

        public Simhub.Plugins.Motion.Settings.MotionEffectsProfile CurrentProfile
        {
            get => (Simhub.Plugins.Motion.Settings.MotionEffectsProfile)GetValue(CurrentProfileProperty);
            set => SetValue(CurrentProfileProperty, value);
        }

        public bool ShowAllSettings
        {
            get => (bool)GetValue(ShowAllSettingsProperty);
            set => SetValue(ShowAllSettingsProperty, value);
        }

        /// <summary>
        /// Unchecking detection is vetoed when the profile settings say it cannot be removed, which
        /// leaves the checkbox on; turning detection on is never blocked here.
        /// </summary>
        private void Detection_Toggling(object sender, SimHub.Plugins.Styles.CheckboxTogglingEventArgs e)
        {
            if (!e.NewValue && !this.CurrentProfile.ProfileSettings.CanRemoveDetection)
            {
                e.Cancel = true;
            }
        }

        private void SHButtonChromeless_Click(object sender, RoutedEventArgs e)
        {
        }

        private void ToggleSound_Click(object sender, RoutedEventArgs e)
        {
            // Flips the flag in place on the profile settings. This method raises no event, so the
            // view updates only if those settings notify changes themselves.
            CurrentProfile.Settings.CrashDetectionSound = !CurrentProfile.Settings.CrashDetectionSound;
        }
    }
}
