/*
 * Code-behind for the launcher settings control: it exposes a Settings property and a browse
 * button that writes the chosen file into Settings.StartPath.
 */
using System;
using System.Windows;
namespace SimHub.Plugins.CustomGames.UI;

/// <summary>
/// Logique d'interaction pour CustomGameLauncherControl.xaml
/// </summary>
public partial class CustomGameLauncherControl
{
    public CustomGameLauncherControl()
    {
        InitializeComponent();
    }

    private void MainGamePathPick_Click(object sender, RoutedEventArgs e)
    {
        var dlg = new Microsoft.Win32.OpenFileDialog
        {
            DefaultExt = ".*",
            Filter = "All files|*.*"
        };
        // ShowDialog returns a nullable bool, so only an explicit confirm updates the path;
        // cancelling leaves StartPath as it was.
        if (dlg.ShowDialog() == true)
            Settings.StartPath = dlg.FileName;
    }
    /// <summary>
    /// DependencyProperty for Settings
    /// </summary>
    public static readonly DependencyProperty SettingsProperty = DependencyProperty.Register(
        nameof(Settings), typeof(CustomSupportedGameManagerSettings), typeof(CustomGameLauncherControl),
        new PropertyMetadata( default(CustomSupportedGameManagerSettings)));

    /// <summary>
    /// Gets or sets the Settings property.
    /// </summary>
    public CustomSupportedGameManagerSettings Settings
    {
        get { return (CustomSupportedGameManagerSettings)GetValue(SettingsProperty); }
        set { SetValue(SettingsProperty, value); }
    }
}
