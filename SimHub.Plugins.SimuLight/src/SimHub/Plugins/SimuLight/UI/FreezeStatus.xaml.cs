/*
 * Panel that freezes or unfreezes capture by setting FreezeCapture on the shared
 * SimuLightSettings, either at once or after a countdown. For the delayed path, it asks
 * RetarderDelayDialog for a delay and then runs a polling loop. That loop drives RemainingSeconds
 * and TimerInProgress, which the XAML can bind to show progress. Clearing TimerInProgress from the
 * cancel button stops the loop before capture is frozen. SimuLightSettings must be set before any
 * button is clicked, because every handler dereferences it.
 */
using SimHub.Plugins.SimuLight.Models;
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace SimHub.Plugins.SimuLight.UI
{
    /// <summary>
    /// Interaction logic for FreezeStatus.xaml
    /// </summary>
    public partial class FreezeStatus : UserControl
    {
        /// <summary>
        /// Seconds left in the countdown. It changes only when the rounded-up whole number changes.
        /// </summary>
        public static readonly DependencyProperty RemainingSecondsProperty = DependencyProperty.Register(nameof(RemainingSeconds), typeof(double), typeof(FreezeStatus), new PropertyMetadata(0.0));
        public static readonly DependencyProperty TimerInProgressProperty = DependencyProperty.Register(nameof(TimerInProgress), typeof(bool), typeof(FreezeStatus), new PropertyMetadata(false));
        public static readonly DependencyProperty SimuLightSettingsProperty = DependencyProperty.Register(nameof(SimuLightSettings), typeof(SimuLightSettings), typeof(FreezeStatus), new PropertyMetadata(null));

        public FreezeStatus()
        {
            InitializeComponent();
        }

        public bool TimerInProgress
        {
            get { return (bool)GetValue(TimerInProgressProperty); }
            set { SetValue(TimerInProgressProperty, value); }
        }

        public double RemainingSeconds
        {
            get { return (double)GetValue(RemainingSecondsProperty); }
            set { SetValue(RemainingSecondsProperty, value); }
        }

        public SimuLightSettings SimuLightSettings
        {
            get { return (SimuLightSettings)GetValue(SimuLightSettingsProperty); }
            set { SetValue(SimuLightSettingsProperty, value); }
        }

        private void unfreeze_click(object sender, RoutedEventArgs e)
        {
            SimuLightSettings.FreezeCapture = false;
        }

        private void freeze_click(object sender, RoutedEventArgs e)
        {
            SimuLightSettings.FreezeCapture = true;
        }

        private async void freezeWithDelay_click(object sender, RoutedEventArgs e)
        {
            await Dispatcher.InvokeAsync(async () =>
            {
                var delayDialog = new RetarderDelayDialog() { Settings = SimuLightSettings };
                if (await delayDialog.ShowDialogWindowAsync(this) == System.Windows.Forms.DialogResult.OK)
                {
                    // The picked delay is truncated to whole seconds. The dialog only offers whole
                    // numbers, so nothing is lost here.
                    var timer = (int)delayDialog.PickedDelay;
                    RemainingSeconds = timer;
                    TimerInProgress = true;
                    try
                    {
                        var start = DateTime.UtcNow;
                        if (SimuLightSettings.TimerSounds)
                        {
                            PluginManager.Instance.GetPlugin<IAudioPlayPlugin>().Play("Sounds\\shutter-countdown.mp3");
                        }

                        // Polls every 10 ms and stops half a second early, or as soon as
                        // TimerInProgress is cleared. With a 5 s delay the loop ends at 4.5 s, and
                        // the 500 ms wait below brings the freeze to about 5 s.
                        while ((DateTime.UtcNow - start).TotalSeconds < timer - 0.5 && TimerInProgress)
                        {
                            // Rounding up keeps the display at 5 until a full second has passed.
                            // At 1.2 s elapsed, ceil(3.8) gives 4, which differs from 5, so one
                            // tick sound plays.
                            var remaining = Math.Ceiling(Math.Max(0, timer - (DateTime.UtcNow - start).TotalSeconds));
                            if (remaining != RemainingSeconds)
                            {
                                RemainingSeconds = remaining;
                                if (SimuLightSettings.TimerSounds)
                                {
                                    PluginManager.Instance.GetPlugin<IAudioPlayPlugin>().Play("Sounds\\shutter-countdown.mp3");
                                }
                            }
                            await Task.Delay(10);
                        }

                        // False here means the countdown was cancelled, so FreezeCapture is left
                        // unchanged.
                        if (TimerInProgress)
                        {
                            if (SimuLightSettings.TimerSounds)
                            {
                                PluginManager.Instance.GetPlugin<IAudioPlayPlugin>().Play("Sounds\\Shutter.mp3");
                            }
                            await Task.Delay(500);
                            SimuLightSettings.FreezeCapture = true;

                            if (SimuLightSettings.OpenSimHubAfterPauseDelay)
                            {
                                (Window.GetWindow(this) as Plugins.OutputPlugins.Dash.WPFUI.IMainWindow).Restore();

                                // Setting Topmost off and then on brings the window in front of
                                // others. The saved value is then put back, so the window's own
                                // setting is unchanged.
                                var topMost = Window.GetWindow(this).Topmost;
                                Window.GetWindow(this).Topmost = false;
                                Window.GetWindow(this).Topmost = true;
                                Window.GetWindow(this).Topmost = topMost;
                            }
                        }
                    }
                    finally
                    {
                        // Runs in a finally block, so the flag is cleared even when an exception
                        // escapes and the panel does not stay in the countdown state.
                        TimerInProgress = false;
                    }
                }
            }, System.Windows.Threading.DispatcherPriority.Render);
        }

        /// <summary>
        /// Cancels a running countdown. The loop sees the flag within about 10 ms, and the freeze
        /// is skipped.
        /// </summary>
        private void SHButtonPrimary_Click(object sender, RoutedEventArgs e)
        {
            TimerInProgress = false;
        }
    }
}
