/*
 * Dialog content that holds four settings objects as dependency properties for its XAML to bind:
 * the SimuLight settings, scene correction, color correction and a ColorProcessor. None of them
 * has a change callback, so setting one only updates bindings. The constructor enables the OK
 * button. The single click handler opens a nested scene sensing editor on the same data context
 * and waits for it to close.
 */
using SimHub.Plugins.SimuLight.Core.Colors;
using SimHub.Plugins.SimuLight.Models;
using SimHub.Plugins.Styles;
using SimHub.Plugins.UI;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace SimHub.Plugins.SimuLight.UI;

public partial class ColorSettingsEditor : SHDialogContentBase
{
    /// <summary>
    /// These properties stay null until the code that opens the dialog sets them.
    /// </summary>
    public static readonly DependencyProperty SimulightSettingsProperty = DependencyProperty.Register(nameof(SimulightSettings), typeof(SimuLightSettings), typeof(ColorSettingsEditor), new PropertyMetadata(default));
    public static readonly DependencyProperty SceneCorrectionSettingsProperty = DependencyProperty.Register(nameof(SceneCorrectionSettings), typeof(SceneCorrectionSettings), typeof(ColorSettingsEditor), new PropertyMetadata(default));

    public ColorSettingsEditor()
    {
        InitializeComponent();
        ShowOk = true;
    }

    public SimuLightSettings SimulightSettings
    {
        get => (SimuLightSettings)GetValue(SimulightSettingsProperty);
        set => SetValue(SimulightSettingsProperty, value);
    }

    public SceneCorrectionSettings SceneCorrectionSettings
    {
        get => (SceneCorrectionSettings)GetValue(SceneCorrectionSettingsProperty);
        set => SetValue(SceneCorrectionSettingsProperty, value);
    }

    public static readonly DependencyProperty ColorCorrectionSettingsProperty = DependencyProperty.Register(nameof(ColorCorrectionSettings), typeof(ColorCorrectionSettings), typeof(ColorSettingsEditor), new PropertyMetadata(default));
    public ColorCorrectionSettings ColorCorrectionSettings
    {
        get => (ColorCorrectionSettings)GetValue(ColorCorrectionSettingsProperty);
        set => SetValue(ColorCorrectionSettingsProperty, value);
    }

    public static readonly DependencyProperty ColorProcessorProperty = DependencyProperty.Register(nameof(ColorProcessor), typeof(ColorProcessor), typeof(ColorSettingsEditor), new PropertyMetadata(default));
    public ColorProcessor ColorProcessor
    {
        get => (ColorProcessor)GetValue(ColorProcessorProperty);
        set => SetValue(ColorProcessorProperty, value);
    }
    public override string Title => "Color correction";

    private async void editArea_click(object sender, RoutedEventArgs e)
    {
        // Hands over this dialog's DataContext so the nested editor edits the same objects.
        // Awaiting keeps the handler pending until that resizable, large window closes, and async
        // void is the form a click handler needs.
        await new SceneSensingEditor()
        {
            DataContext = DataContext
        }.ShowDialogWindowAsync(this, DialogOptions.Resizable | DialogOptions.Large);
    }
}
