/*
 * Dialog content that exposes a ColorCorrectionSettings object and a ShowBrightness flag as
 * dependency properties for its XAML to bind. The constructor turns on the dialog's OK button.
 */
using SimHub.Plugins.SimuLight.Core.Colors;
using SimHub.Plugins.UI;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace SimHub.Plugins.SimuLight.UI;

public partial class ColorCorrectionSettingsEditor : SHDialogContentBase
{
    public static readonly DependencyProperty ColorCorrectionSettingsProperty = DependencyProperty.Register(nameof(ColorCorrectionSettings), typeof(ColorCorrectionSettings), typeof(ColorCorrectionSettingsEditor), new PropertyMetadata(default));

    /// <summary>
    /// Defaults to false, so a caller must set it to true explicitly.
    /// </summary>
    public static readonly DependencyProperty ShowBrightnessProperty = DependencyProperty.Register(nameof(ShowBrightness), typeof(bool), typeof(ColorCorrectionSettingsEditor), new PropertyMetadata(false));

    public ColorCorrectionSettingsEditor()
    {
        InitializeComponent();
        ShowOk = true;
    }

    public ColorCorrectionSettings ColorCorrectionSettings
    {
        get => (ColorCorrectionSettings)GetValue(ColorCorrectionSettingsProperty);
        set => SetValue(ColorCorrectionSettingsProperty, value);
    }

    public bool ShowBrightness
    {
        get => (bool)GetValue(ShowBrightnessProperty);
        set => SetValue(ShowBrightnessProperty, value);
    }

    /// <summary>
    /// Uses the same title as ColorSettingsEditor.
    /// </summary>
    public override string Title =>"Color correction";
}
