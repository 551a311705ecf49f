/*
 * Home page settings panel whose only member is a HomepageSettings dependency property, letting
 * its markup bind to the settings object it edits.
 */
using System.Windows;
using System.Windows.Controls;
using SimHubWPF.Models.Homepage;

namespace SimHubWPF.Controls;
/// <summary>
/// Logique d'interaction pour HomePageWidgetsSettings.xaml
/// </summary>
public partial class HomePageWidgetsSettings : UserControl
{
    public HomePageWidgetsSettings()
    {
        InitializeComponent();
    }

    public HomepageSettings HomepageSettings
    {
        get => (HomepageSettings)GetValue(HomepageSettingsProperty);
        set => SetValue(HomepageSettingsProperty, value);
    }

    /// <summary>
    /// Registered without default metadata, so the value stays null until a caller or binding sets
    /// it.
    /// </summary>
    public static readonly DependencyProperty HomepageSettingsProperty =
        DependencyProperty.Register(nameof(HomepageSettings), typeof(HomepageSettings), typeof(HomePageWidgetsSettings));
}
