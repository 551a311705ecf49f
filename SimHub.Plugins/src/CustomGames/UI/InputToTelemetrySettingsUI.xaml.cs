/*
 * Live preview of input-to-telemetry results. Whenever Settings gets a non-null value, a new
 * InputsToTelemetryWorker is built for it. A timer then polls the worker while the control is
 * loaded and publishes each result through InputsToTelemetryResult for binding.
 */
using System;
using System.Windows;
namespace SimHub.Plugins.CustomGames.UI;

/// <summary>
/// Logique d'interaction pour InputToTelemetrySettingsUI.xaml
/// </summary>
public partial class InputToTelemetrySettingsUI
{
    public InputToTelemetrySettingsUI()
    {
        InitializeComponent();
        // Polls every 10 ms at Render priority; Loaded starts the timer and Unloaded stops it, so
        // it only runs while the control is shown.
        Dispatchertimer = new System.Windows.Threading.DispatcherTimer(System.Windows.Threading.DispatcherPriority.Render)
        {
            Interval = TimeSpan.FromMilliseconds(10)
        };
        Dispatchertimer.Tick += Dispatchertimer_Tick;
        Loaded += InputToTelemetrySettingsUI_Loaded;
        Unloaded += InputToTelemetrySettingsUI_Unloaded;
    }

    private void InputToTelemetrySettingsUI_Unloaded(object sender, RoutedEventArgs e)
    {
        Dispatchertimer.Stop();
    }

    private void InputToTelemetrySettingsUI_Loaded(object sender, RoutedEventArgs e)
    {
        Dispatchertimer.Start();
    }

    private DateTime lastPulseDate;

    private void Dispatchertimer_Tick(object sender, EventArgs e)
    {
        if (Worker is {} w)
        {
            var r = w.GetResult();
            if (r.GearPulses > 0)
                lastPulseDate = DateTime.UtcNow;

            // Keeps a gear pulse visible for 50 ms, since a single tick may be too short to see.
            // For example, a pulse read at 0 ms makes the ticks at about 10 to 40 ms report
            // GearPulses 1 as well; from 50 ms on the worker's own value is shown.
            if ((DateTime.UtcNow - lastPulseDate).TotalMilliseconds < 50)
                r.GearPulses = 1;

            InputsToTelemetryResult = r;
        }
    }

    public static readonly DependencyProperty InputsToTelemetryResultProperty = DependencyProperty.Register(
        nameof(InputsToTelemetryResult), typeof(InputsToTelemetryResult), typeof(InputToTelemetrySettingsUI), new PropertyMetadata(default(InputsToTelemetryResult)));

    public InputsToTelemetryResult InputsToTelemetryResult
    {
        get => (InputsToTelemetryResult)GetValue(InputsToTelemetryResultProperty);
        set => SetValue(InputsToTelemetryResultProperty, value);
    }

    public static readonly DependencyProperty SettingsProperty = DependencyProperty.Register(
        nameof(Settings), typeof(InputsToTelemetrySettings), typeof(InputToTelemetrySettingsUI), new PropertyMetadata(default(InputsToTelemetrySettings), settingsChanged));

    public InputsToTelemetrySettings Settings
    {
        get => (InputsToTelemetrySettings)GetValue(SettingsProperty);
        set => SetValue(SettingsProperty, value);
    }

    public InputsToTelemetryWorker Worker { get; private set; }

    /// <summary>
    /// A null new value keeps the previous worker, so the preview goes on using the old settings.
    /// </summary>
    private static void settingsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (e.NewValue != null)
            ((d as InputToTelemetrySettingsUI)!).SetWorker(new InputsToTelemetryWorker(e.NewValue as InputsToTelemetrySettings));
    }

    private void SetWorker(InputsToTelemetryWorker inputsToTelemetryWorker)
    {
        Worker = inputsToTelemetryWorker;
    }

    public System.Windows.Threading.DispatcherTimer Dispatchertimer { get; }
}
