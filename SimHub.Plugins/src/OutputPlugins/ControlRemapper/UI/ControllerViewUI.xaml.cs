/*
 * Code-behind for a controller view whose on-screen buttons press and release mapping roles
 * through ControlMapperPlugin, always tagging the calls with the source "UI". Left mouse down and
 * up on a button resolve a role from the element's data context: TargetRole for an InputMap, or
 * the minus or plus role of an AxisOutputMap. With UseDeferredPress off, down starts the role and
 * up stops it at once. With it on, down runs a three-second countdown that publishes IncomingRole,
 * ProgressionBefore and RemainingTime for the view, then sends a 500 ms press; mouse up is
 * ignored. CancelRole sets a flag that the countdown polls.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using SimHub.Plugins.OutputPlugins.ControlRemapper.Models;

namespace SimHub.Plugins.OutputPlugins.ControlRemapper.UI
{
    /// <summary>
    /// Logique d'interaction pour ControllerViewUI.xaml
    /// </summary>
    public partial class ControllerViewUI : UserControl
    {
        /// <summary>
        /// Whether or not to simulate the button press after a delay
        /// </summary>
        public bool UseDeferredPress
        {
            get { return (bool)GetValue(UseDeferredPressProperty); }
            set { SetValue(UseDeferredPressProperty, value); }
        }

        public ControllerMappingBase ControllerMapping
        {
            get { return (ControllerMappingBase)GetValue(ControllerMappingProperty); }
            set { SetValue(ControllerMappingProperty, value); }
        }
        
        /// <summary>
        /// Whether or not to show the usual buttons for the triggers
        /// </summary>
        public bool ShowTriggerButtons
        {
            get { return (bool)GetValue(ShowTriggerButtonsProperty); }
            set { SetValue(ShowTriggerButtonsProperty, value); }
        }

        /// <summary>
        /// The role that is about to play
        /// </summary>
        /// <remarks>
        /// This is non-null when a button has been pressed but has not played its top yet
        /// </remarks>
        public string IncomingRole
        {
            get { return (string)GetValue(IncomingRoleProperty); }
            protected set { SetValue(IncomingRoleProperty, value); }
        }


        /// <summary>
        /// The progression before the incoming role is confirmed (0-1)
        /// </summary>
        public double ProgressionBefore
        {
            get { return (double)GetValue(ProgressionBeforeProperty); }
            set { SetValue(ProgressionBeforeProperty, value); }
        }


        /// <summary>
        /// Remaining time before incoming role is played
        /// </summary>
        public double RemainingTime
        {
            get { return (double)GetValue(RemainingTimeProperty); }
            set { SetValue(RemainingTimeProperty, value); }
        }

        /// <summary>
        /// Defaults to false, so presses are forwarded immediately unless the view turns the delay
        /// on.
        /// </summary>
        public static readonly DependencyProperty UseDeferredPressProperty = DependencyProperty.Register(nameof(UseDeferredPress), typeof(bool), typeof(ControllerViewUI), new PropertyMetadata(defaultValue: false));
        public static readonly DependencyProperty ControllerMappingProperty = DependencyProperty.Register(nameof(ControllerMapping), typeof(ControllerMappingBase), typeof(ControllerViewUI), new PropertyMetadata(null));


        public static readonly DependencyProperty ShowTriggerButtonsProperty = DependencyProperty.Register(nameof(ShowTriggerButtons), typeof(bool), typeof(ControllerViewUI), new PropertyMetadata(false));

        /// <summary>
        /// Null whenever no countdown is running; it is set at the start of a deferred press and
        /// cleared in StartRole's finally block.
        /// </summary>
        public static readonly DependencyProperty IncomingRoleProperty = DependencyProperty.Register(nameof(IncomingRole), typeof(string), typeof(ControllerViewUI), new PropertyMetadata(null));

        public static readonly DependencyProperty ProgressionBeforeProperty = DependencyProperty.Register(nameof(ProgressionBefore), typeof(double), typeof(ControllerViewUI), new PropertyMetadata(0.0));
        public static readonly DependencyProperty RemainingTimeProperty = DependencyProperty.Register(nameof(RemainingTime), typeof(double), typeof(ControllerViewUI), new PropertyMetadata(0.0));

        public ControllerViewUI()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Shared between CancelRole and the running countdown; StartRole resets it at the start
        /// and again in finally.
        /// </summary>
        private bool cancel = false;

        /// <summary>
        /// In deferred mode the returned task completes only after the countdown and the 500 ms
        /// hold, or earlier on cancel.
        /// </summary>
        private async System.Threading.Tasks.Task StartRole(string role)
        {
            // Immediate mode: the role stays active until the matching mouse-up handler calls
            // StopRole.
            if (!UseDeferredPress)
            {
                PluginManager.Instance.GetPlugin<ControlMapperPlugin>().StartRole(role, "UI");
                return;
            }

            // Delay in milliseconds; the progress and remaining-time values are derived from it.
            int executionDelay = 3000; // 3s
            // Set before the loop so the view shows the full countdown and the incoming role at
            // once.
            RemainingTime = executionDelay;
            IncomingRole = role;
            // Clears any cancel left over, so an earlier CancelRole does not abort this press.
            cancel = false;
            try
            {
                var begin = DateTime.UtcNow;
                // Polls about every 50 ms; at 1200 ms elapsed, ProgressionBefore is 0.4 and
                // RemainingTime is ceil(0.6 * 3000 / 1000) = 2 seconds.
                while ((DateTime.UtcNow - begin).TotalMilliseconds < executionDelay)
                {
                    ProgressionBefore = (DateTime.UtcNow - begin).TotalMilliseconds / executionDelay;
                    // Max keeps the value from going negative, and Ceiling turns it into whole
                    // seconds for display.
                    RemainingTime = Math.Ceiling(Math.Max(0, (1 - ProgressionBefore)*executionDelay/1000));
                    if (cancel)
                        return;
                    await System.Threading.Tasks.Task.Delay(50);
                }

                // Checked again because CancelRole may have run during the last 50 ms delay.
                if (cancel)
                    return;

                RemainingTime = 0;
                ProgressionBefore = 1;
                // The activation occurs after a delay. If we cancel in the meantime, the hold period is not taken into account.
                PluginManager.Instance.GetPlugin<ControlMapperPlugin>().StartRole(role, "UI");
                // Holds the simulated press for 500 ms; cancel is not checked here, so a cancel
                // during the hold is simply cleared in finally.
                await System.Threading.Tasks.Task.Delay(500);
                PluginManager.Instance.GetPlugin<ControlMapperPlugin>().StopRole(role, "UI");
            }
            finally
            {
                // Runs on every exit path, whether the press completed, was cancelled or threw, so
                // the view returns to its idle state.
                cancel = false;
                ProgressionBefore = 0;
                IncomingRole = null;
            }
        }

        /// <summary>
        /// Only immediate mode acts here; in deferred mode the simulated press releases itself.
        /// </summary>
        private async System.Threading.Tasks.Task StopRole(string role)
        {
            if (!UseDeferredPress)
            {
                PluginManager.Instance.GetPlugin<ControlMapperPlugin>().StopRole(role, "UI");
                return;
            }
        }

        private async void SHButtonSecondary_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // The pressed element's data context supplies the role to press.
            var mapping = (sender as FrameworkElement).GetDataContext<InputMap>();
            await StartRole(mapping.TargetRole);
        }

        private async void SHButtonSecondary_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            var mapping = (sender as FrameworkElement).GetDataContext<InputMap>();
            await StopRole(mapping.TargetRole);
        }

        /// <summary>
        /// Axis outputs have separate minus and plus buttons, each pressing its own role.
        /// </summary>
        private async void SHButtonSecondary_PreviewMouseLeftButtonDownMinus(object sender, MouseButtonEventArgs e)
        {
            var mapping = (sender as FrameworkElement).GetDataContext<AxisOutputMap>();
            await StartRole(mapping.GetMinusRole());
        }

        private async void SHButtonSecondary_PreviewMouseLeftButtonUpMinus(object sender, MouseButtonEventArgs e)
        {
            var mapping = (sender as FrameworkElement).GetDataContext<AxisOutputMap>();
            await StopRole(mapping.GetMinusRole());
        }

        private async void SHButtonSecondary_PreviewMouseLeftButtonDownPlus(object sender, MouseButtonEventArgs e)
        {
            var mapping = (sender as FrameworkElement).GetDataContext<AxisOutputMap>();
            await StartRole(mapping.GetPlusRole());
        }

        private async void SHButtonSecondary_PreviewMouseLeftButtonUpPlus(object sender, MouseButtonEventArgs e)
        {
            var mapping = (sender as FrameworkElement).GetDataContext<AxisOutputMap>();
            await StopRole(mapping.GetPlusRole());
        }

        /// <summary>
        /// Only sets the flag; StartRole notices it at its next check, within about 50 ms, and
        /// ignores it once the press has been sent.
        /// </summary>
        internal void CancelRole()
        {
            cancel = true;
        }
    }
}
