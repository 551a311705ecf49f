/*
 * Home page control that passes its game list's ChangeGame and ApplyGameSettings events outward
 * unchanged, keeping the original sender, and hands the game settings button click to the hosting
 * MainWindow. Update builds a WidgetManager from the home page widget settings held in MainModel
 * and the plugin manager's plugins, then gives it to the widgets panel; MainModel must be set
 * before Update runs.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using SimHub.Plugins;
using SimHub.Plugins.HomeWidgets;

namespace SimHubWPF.Controls;

/// <summary>
/// Logique d'interaction pour HomePageWidgets.xaml
/// </summary>
public partial class HomePageWidgets : UserControl
{
    public static readonly DependencyProperty MainModelProperty =
        DependencyProperty.Register(nameof(MainModel), typeof(MainModel), typeof(HomePageWidgets));



    public HomePageWidgets()
    {
        this.InitializeComponent();
    }

    public MainModel MainModel
    {
        get => (MainModel)GetValue(MainModelProperty);
        set => SetValue(MainModelProperty, value);
    }

    public event EventHandler<SupportedGameManager> ChangeGame;

    public event EventHandler<SupportedGameManager> ApplyGameSettings;

    private void gameList_ChangeGame(object sender, SupportedGameManager e)
    {
        this.ChangeGame?.Invoke(sender, e);
    }

    private void GameList_ApplyGameSettings(object sender, SupportedGameManager e)
    {
        this.ApplyGameSettings?.Invoke(sender, e);
    }

    /// <summary>
    /// The control must be hosted in a MainWindow, whose ShowGameSettings_Click handles the click.
    /// </summary>
    private void ShowGameSettings_Click(object sender, RoutedEventArgs e)
    {
        (Window.GetWindow(this) as MainWindow).ShowGameSettings_Click(sender, e);
    }

    /// <summary>Shows the widgets of the home page's settings, each from the started plugin that provides it.</summary>
    public void Update(PluginManager manager)
    {
        // Each call creates a new manager that replaces the previous one rather than updating it.
        var widgetManager = new WidgetManager();
        widgetManager.Init(MainModel.Start.Settings.HomepageSettings.WidgetSettings, manager.GetPlugins());
        widgets.Manager = widgetManager;
    }
}
