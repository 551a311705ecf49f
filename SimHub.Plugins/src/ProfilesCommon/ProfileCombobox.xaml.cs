/*
 * Code-behind for the profile combo box defined in XAML; it exposes a ProfileSettings dependency
 * property, null by default, so a host can bind a settings object to it.
 */
using System.Windows;
using System.Windows.Controls;

namespace SimHub.Plugins.ProfilesCommon
{
    /// <summary>
    /// Interaction logic for ProfileCombobox.xaml
    /// </summary>
    public partial class ProfileCombobox : UserControl
    {
        public ProfileCombobox()
        {
            InitializeComponent();
        }

        public IProfileSettings ProfileSettings
        {
            get => (IProfileSettings)GetValue(ProfileSettingsProperty);
            set => SetValue(ProfileSettingsProperty, value);
        }

        public static readonly DependencyProperty ProfileSettingsProperty = DependencyProperty.Register("ProfileSettings", typeof(IProfileSettings), typeof(ProfileCombobox), new PropertyMetadata(null));
    }
}
