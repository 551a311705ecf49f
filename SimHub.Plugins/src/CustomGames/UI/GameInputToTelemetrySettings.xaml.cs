/*
 * Tab content bound to a CustomSupportedGameManager, whose buttons switch test telemetry feeding
 * on and off through the manager's ActivateTest. Feeding is switched off when the control unloads,
 * so it does not keep running after the tab is left.
 */
using System;
using System.Windows;
namespace SimHub.Plugins.CustomGames.UI;

/// <summary>
/// Logique d'interaction pour GameInputToTelemetrySettings.xaml
/// </summary>
public partial class GameInputToTelemetrySettings
{
    public GameInputToTelemetrySettings()
    {
        InitializeComponent();
        Unloaded += GameInputToTelemetrySettings_Unloaded;
    }

    private void GameInputToTelemetrySettings_Unloaded(object sender, RoutedEventArgs e)
    {
        // Checks the running instance directly; when no ControllerGameManager is running there is
        // nothing to stop.
        if (CustomSupportedGameManager.Instance is ControllerGameManager cgm)
            cgm.ActivateTest = false;
    }

    public static readonly DependencyProperty CustomSupportedGameManagerProperty = DependencyProperty.Register(
        nameof(CustomSupportedGameManager), typeof(CustomSupportedGameManager), typeof(GameInputToTelemetrySettings), new PropertyMetadata(default(CustomSupportedGameManager)));

    public CustomSupportedGameManager CustomSupportedGameManager
    {
        get => (CustomSupportedGameManager)GetValue(CustomSupportedGameManagerProperty);
        set => SetValue(CustomSupportedGameManagerProperty, value);
    }

    private void EnableFeeding_Click(object sender, RoutedEventArgs e) { CustomSupportedGameManager.ActivateTest = true; }

    private void StopFeeding_Click(object sender, RoutedEventArgs e) { CustomSupportedGameManager.ActivateTest = false; }
}
