/*
 * Window showing a dummy output's state, with the state and the output held as bindable dependency
 * properties. Two handlers ask the output to simulate a failure or a not-found condition.
 */
using System.Windows;
using SimHub.Plugins.UI;

namespace SimHub.Plugins.Motion.Outputs.Dummy.UI;
/// <summary>
/// Logique d'interaction pour DummyStateUI.xaml
/// </summary>
public partial class DummyStateUI : SHMetroWindow
{
    public static readonly DependencyProperty DummyStateProperty = DependencyProperty.Register(nameof(DummyState), typeof(DummyState), typeof(DummyStateUI), new PropertyMetadata(null));
    public static readonly DependencyProperty DummyOutputProperty = DependencyProperty.Register(nameof(DummyOutput), typeof(DummyOutput), typeof(DummyStateUI), new PropertyMetadata(null));

    public DummyStateUI()
    {
        InitializeComponent();
    }

    public DummyState DummyState
    {
        get => (DummyState)GetValue(DummyStateProperty);
        set => SetValue(DummyStateProperty, value);
    }
    public DummyOutput DummyOutput
    {
        get => (DummyOutput)GetValue(DummyOutputProperty);
        set => SetValue(DummyOutputProperty, value);
    }
    /// <summary>
    /// DummyOutput must be set before this handler runs; while it is null the call throws.
    /// </summary>
    private void failuresimulate(object sender, RoutedEventArgs e)
    {
        DummyOutput.SimulateFailure();
    }

    /// <summary>
    /// Has the same null precondition on DummyOutput as the failure handler.
    /// </summary>
    private void notfoundsimulate(object sender, RoutedEventArgs e)
    {
        DummyOutput.SimulateNotFound();
    }
}
