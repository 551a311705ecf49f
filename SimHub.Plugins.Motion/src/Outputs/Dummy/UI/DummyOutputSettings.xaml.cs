/*
 * Settings panel for the dummy output, exposing the edited output as a bindable dependency
 * property.
 */
using System.Windows;
using System.Windows.Controls;

namespace SimHub.Plugins.Motion.Outputs.Dummy.UI;
/// <summary>
/// Logique d'interaction pour DummyOutputSettings.xaml
/// </summary>
public partial class DummyOutputSettings : UserControl
{
    /// <summary>
    /// Defaults to null until a caller sets it.
    /// </summary>
    public static readonly DependencyProperty OutputProperty = DependencyProperty.Register(nameof(Output), typeof(DummyOutput), typeof(DummyOutputSettings), new PropertyMetadata(null));

    public DummyOutputSettings()
    {
        InitializeComponent();
    }

    public DummyOutput Output
    {
        get => (DummyOutput)GetValue(OutputProperty);
        set => SetValue(OutputProperty, value);
    }
}
