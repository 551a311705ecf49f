/*
 * Effects list control whose code-behind routes user actions on individual effects to the effect
 * group bound as its data context. The duplicate, reset and copy header events pass their sender,
 * cast to EffectsContainerBase, to the matching IContainerGroup method. The enable button instead
 * resolves the effect from its own data context. Settings is exposed as a bindable dependency
 * property.
 */
using SimHub.Plugins.DataPlugins.ShakeItV3.EffectsContainers;
using System;
using System.Windows;
using System.Windows.Controls;

namespace SimHub.Plugins.DataPlugins.ShakeItV3.UI
{
    /// <summary>
    /// Interaction logic for EffectsList.xaml
    /// </summary>
    public partial class EffectsList : UserControl
    {


        public EffectsList()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Registered as a dependency property so the XAML host can bind ShakeItSettings into this
        /// control; it defaults to null until bound.
        /// </summary>
        public static readonly DependencyProperty SettingsProperty =
            DependencyProperty.Register("Settings", typeof(Settings.ShakeItSettings), typeof(EffectsList), new PropertyMetadata(null));

        public Settings.ShakeItSettings Settings
        {
            get => (Settings.ShakeItSettings)GetValue(SettingsProperty);
            set => SetValue(SettingsProperty, value);
        }

        private void EffectListHeader_DuplicateClicked(object sender, EventArgs e)
        {
            // The event sender is the effect itself, so a sender of any other type reaches
            // CloneEffect as null.
            this.GetDataContext<IContainerGroup>().CloneEffect(sender as EffectsContainerBase);
        }

        /// <summary>
        /// The clicked button's own data context is the effect, so no group lookup is needed here,
        /// and the null-conditional skips the call when no effect is found.
        /// </summary>
        private void EnableEffectButton_Click(object sender, RoutedEventArgs e)
        {
            (sender as FrameworkElement).GetDataContext<EffectsContainerBase>()?.Enable();
        }

        private void EffectListHeader_ResetClicked(object sender, EventArgs e)
        {
            this.GetDataContext<IContainerGroup>().ResetEffect(sender as EffectsContainerBase);
        }

        private void EffectListHeader_CopyClicked(object sender, EventArgs e)
        {
            this.GetDataContext<IContainerGroup>().CopyEffect(sender as EffectsContainerBase);
        }
    }
}
