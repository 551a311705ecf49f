/*
 * Standalone dialog version of the joystick-to-telemetry settings for one manager. Opening it with
 * a manager marks that manager as being edited, and Closed clears the mark. Like the tab, its
 * buttons switch test feeding through ActivateTest, and unloading switches feeding off.
 */
using System;
using System.Windows;
using SimHub.Plugins.UI;

namespace SimHub.Plugins.CustomGames.UI;

/// <summary>
/// Logique d'interaction pour GameInputToTelemetrySettingsDialog.xaml
/// </summary>
public partial class GameInputToTelemetrySettingsDialog
{
    /// <summary>
    /// This constructor leaves the manager unset, which is why Closed and the unload handler check
    /// for null.
    /// </summary>
    public GameInputToTelemetrySettingsDialog()
    {
        InitializeComponent();
        Unloaded += GameInputToTelemetrySettings_Unloaded;
    }

    public override void Closed()
    {
        // Clears the IsEditing flag that the manager constructor set, so the manager is no longer
        // marked as being edited after the dialog goes away.
        if (CustomSupportedGameManager != null)
            CustomSupportedGameManager.IsEditing = false;
        base.Closed();
    }

    /// <summary>
    /// The title is formatted with the manager's name, and the manager is flagged as being edited
    /// until Closed runs.
    /// </summary>
    public GameInputToTelemetrySettingsDialog(CustomSupportedGameManager manager)
    {
        Title = string.Format(WelraLix.SLoc.GetValue("JoystickToTelemetrySettingsFor", "Joystick to telemetry settings for {0}"),manager.Name);
        ShowOk = true;
        CustomSupportedGameManager = manager;
        manager.IsEditing = true;
        InitializeComponent();
        Unloaded += GameInputToTelemetrySettings_Unloaded;
    }

    private void GameInputToTelemetrySettings_Unloaded(object sender, RoutedEventArgs e)
    {
        if (CustomSupportedGameManager?.Instance is ControllerGameManager cgm)
            cgm.ActivateTest = false;
    }

    public static readonly DependencyProperty CustomSupportedGameManagerProperty = DependencyProperty.Register(
        nameof(CustomSupportedGameManager), typeof(CustomSupportedGameManager), typeof(GameInputToTelemetrySettingsDialog), new PropertyMetadata(default(CustomSupportedGameManager)));

    public CustomSupportedGameManager CustomSupportedGameManager
    {
        get => (CustomSupportedGameManager)GetValue(CustomSupportedGameManagerProperty);
        set => SetValue(CustomSupportedGameManagerProperty, value);
    }

    private void EnableFeeding_Click(object sender, RoutedEventArgs e) { CustomSupportedGameManager.ActivateTest = true; }

    private void StopFeeding_Click(object sender, RoutedEventArgs e) { CustomSupportedGameManager.ActivateTest = false; }
}
