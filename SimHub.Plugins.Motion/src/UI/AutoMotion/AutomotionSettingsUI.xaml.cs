/*
 * A WPF settings panel exposes the automotion aggregator and two simulated-state dialog models as
 * dependency properties, so its XAML can bind to them. Each of these properties stays null until
 * the host sets or binds it. The panel's button flips the aggregator's AutoMotionIsActive flag on
 * each click.
 */
using SimHub.Plugins.Motion.Models;

using System.Windows;
using System.Windows.Controls;

using static System.Windows.Visibility;

namespace SimHub.Plugins.Motion.UI.AutoMotion
{
    /// <summary>
    /// Interaction logic for AutoMotionSettingsUI.xaml
    /// </summary>
    public partial class AutoMotionSettingsUI : UserControl
    {
        public AutoMotionSettingsUI()
        {
            InitializeComponent();
        }

        #region Dependency properties

        /// <summary>
        /// The registered name must match the wrapper property name for XAML bindings to resolve.
        /// Bindings and styles call SetValue directly, so any logic added inside the wrapper
        /// accessors would be skipped.
        /// </summary>
        public static readonly DependencyProperty SimulatedMotionStateAggregatorProperty =
           DependencyProperty.Register("SimulatedMotionStateAggregator", typeof(SimulatedMotionStateAggregator), typeof(AutoMotionSettingsUI), new PropertyMetadata(null));

        public SimulatedMotionStateAggregator SimulatedMotionStateAggregator
        {
            get { return (SimulatedMotionStateAggregator)GetValue(SimulatedMotionStateAggregatorProperty); }
            set { SetValue(SimulatedMotionStateAggregatorProperty, value); }
        }

        public static readonly DependencyProperty SecondarySimulatedStateDialogModelProperty =
            DependencyProperty.Register(
                "SecondarySimulatedStateDialogModel",
                typeof(SimulatedStateDialogModel),
                typeof(AutoMotionSettingsUI),
                new PropertyMetadata(null)
            );

        /// <summary>
        /// Declared nullable to match the null default in its metadata.
        /// </summary>
        public SimulatedStateDialogModel? SecondarySimulatedStateDialogModel
        {
            get => (SimulatedStateDialogModel?)GetValue(SecondarySimulatedStateDialogModelProperty);
            set => SetValue(SecondarySimulatedStateDialogModelProperty, value);
        }

        public static readonly DependencyProperty SimulatedStateDialogModelProperty =
            DependencyProperty.Register(
                "SimulatedStateDialogModel",
                typeof(SimulatedStateDialogModel),
                typeof(AutoMotionSettingsUI),
                new PropertyMetadata(null)
            );

        public SimulatedStateDialogModel? SimulatedStateDialogModel
        {
            get => (SimulatedStateDialogModel?)GetValue(SimulatedStateDialogModelProperty);
            set => SetValue(SimulatedStateDialogModelProperty, value);
        }


        private void StartCycle_Click(object sender, RoutedEventArgs e)
        {
            // This toggles rather than sets, so each click starts or stops automotion. The
            // aggregator must already be assigned, because its default value is null.
            SimulatedMotionStateAggregator.AutoMotionIsActive = !SimulatedMotionStateAggregator.AutoMotionIsActive;
        }

        #endregion

    }


}
