/*
 * Settings panel for the belt tensioner, exposing the output it edits as a dependency property so
 * the view can bind to it.
 */
using System.Windows;
using System.Windows.Controls;

namespace SimHub.Plugins.Motion.Outputs.DIYSimHubBeltTensioner.UI;
/// <summary>
/// Logique d'interaction pour DIYSimHubBeltTensionnerSettings.xaml
/// </summary>
public partial class DIYSimHubBeltTensionerSettings : UserControl
{
    /// <summary>
    /// Defaults to null until the output assigns itself when it creates this control.
    /// </summary>
    public static readonly DependencyProperty OutputProperty = DependencyProperty.Register(nameof(Output), typeof(DIYSimHubBeltTensionerOutput), typeof(DIYSimHubBeltTensionerSettings), new PropertyMetadata(null));

    public DIYSimHubBeltTensionerSettings()
    {
        InitializeComponent();
    }

    public DIYSimHubBeltTensionerOutput Output
    {
        get => (DIYSimHubBeltTensionerOutput)GetValue(OutputProperty);
        set => SetValue(OutputProperty, value);
    }
}
