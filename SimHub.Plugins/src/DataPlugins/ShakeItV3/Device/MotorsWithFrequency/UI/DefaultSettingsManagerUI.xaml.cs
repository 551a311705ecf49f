/*
 * Control that lets the user save a container's current settings as its default override. Dev mode
 * comes from the Motion\dev.txt file, resolved against the process's current directory.
 */
using SimHub.Plugins.DataPlugins.ShakeItV3.Effects;
using SimHub.Plugins.DataPlugins.ShakeItV3.EffectsContainers;
using System.IO;
using System.Windows;
using System.Windows.Controls;

namespace SimHub.Plugins.DataPlugins.ShakeItV3.Device.MotorsWithFrequency.UI
{
    public partial class DefaultSettingsManagerUI : UserControl
    {
        public static readonly DependencyProperty IsDevModeProperty =
            DependencyProperty.Register("IsDevMode", typeof(bool), typeof(DefaultSettingsManagerUI), new PropertyMetadata(false));

        public static readonly DependencyProperty EffectsContainerBaseProperty =
            DependencyProperty.Register("EffectsContainerBase", typeof(EffectsContainerBase), typeof(DefaultSettingsManagerUI), new PropertyMetadata(null));

        /// <summary>
        /// Checked once, when the type is first used; creating or deleting the file later has no
        /// effect until restart.
        /// </summary>
        public static bool DevMode { get; } = File.Exists("Motion\\dev.txt");

        public DefaultSettingsManagerUI()
        {
            InitializeComponent();
            // Copies the static flag into the bindable property so that XAML can bind to it.
            IsDevMode = DevMode;
        }

        public EffectsContainerBase EffectsContainerBase
        {
            get { return (EffectsContainerBase)GetValue(EffectsContainerBaseProperty); }
            set { SetValue(EffectsContainerBaseProperty, value); }
        }

        public bool IsDevMode
        {
            get { return (bool)GetValue(IsDevModeProperty); }
            set { SetValue(IsDevModeProperty, value); }
        }

        private void SHButtonSecondary_Click(object sender, RoutedEventArgs e)
        {
            // EffectsContainerBase must be set before the button is clicked.
            EffectsContainerBase.SaveDefaultOverride();
        }
    }
}
