/*
 * A WPF welcome overlay holds the motion plugin settings in a bindable dependency property. When
 * its primary button's click handler runs, it sets the WelcomeLayerDismissed flag on those same
 * settings. In the designer it collapses itself so it does not cover the design surface.
 */
using Newtonsoft.Json;
using Simhub.Plugins.Motion.Models.Configuration;
using Simhub.Plugins.Motion.Models.Effects;
using Simhub.Plugins.Motion.Models.System;
using Simhub.Plugins.Motion.Settings;
using SimHub.Plugins.Motion.Models.Configuration;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace SimHub.Plugins.Motion.UI;

public partial class WelcomeLayer : UserControl
{
    /// <summary>
    /// Motion plugin settings.
    /// </summary>
    public Simhub.Plugins.Motion.Settings.MotionPluginSettings MotionPluginSettings
    {
        get => (Simhub.Plugins.Motion.Settings.MotionPluginSettings)GetValue(MotionPluginSettingsProperty);
        set => SetValue(MotionPluginSettingsProperty, value);
    }

    // Registers MotionPluginSettings as a DependencyProperty on this UserControl and links it to the MotionPluginSettings class.
    public static readonly DependencyProperty MotionPluginSettingsProperty =
        DependencyProperty.Register(nameof(MotionPluginSettings), typeof(Simhub.Plugins.Motion.Settings.MotionPluginSettings), typeof(WelcomeLayer), new PropertyMetadata(null));


    public WelcomeLayer()
    {
        InitializeComponent();

        // This check runs only after InitializeComponent; at runtime this code leaves Visibility
        // untouched.
        if (DesignerProperties.GetIsInDesignMode(this))
        {
            this.Visibility = Visibility.Collapsed;
        }
    }

    private void SHButtonPrimary_Click(object sender, RoutedEventArgs e)
    {
        // This needs MotionPluginSettings to be set first; with the default null, this line throws
        // a NullReferenceException.
        MotionPluginSettings.WelcomeLayerDismissed = true;
    }
}
