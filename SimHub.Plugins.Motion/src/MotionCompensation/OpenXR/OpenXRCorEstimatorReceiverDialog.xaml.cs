/*
 * Switches on the estimator receiver of the bound OpenXRMotionCompensation object while this
 * dialog is shown, and switches it off again when the dialog is removed. The OpenXR property has
 * to be set before Loaded fires, because both handlers use it without a null check.
 */
namespace SimHub.Plugins.Motion.MotionCompensation.OpenXR
{
    using System.Windows;
    using SimHub.Plugins.UI;

    public partial class OpenXRCorEstimatorReceiverDialog : SHDialogContentBase
    {
        /// <summary>
        /// Registered with default metadata, so the value is null until it is bound or assigned.
        /// </summary>
        public static readonly DependencyProperty OpenXRProperty = DependencyProperty.Register(
            nameof(OpenXR),
            typeof(OpenXRMotionCompensation),
            typeof(OpenXRCorEstimatorReceiverDialog),
            new PropertyMetadata());

        public OpenXRMotionCompensation OpenXR
        {
            get => (OpenXRMotionCompensation)GetValue(OpenXRProperty);
            set => SetValue(OpenXRProperty, value);
        }

        public OpenXRCorEstimatorReceiverDialog()
        {
            InitializeComponent();
            Title = "Open XR Motion Compensation Cor Estimator receiver";
            ShowCancel = true;
            // Loaded and Unloaded come as a pair, so the receiver runs only while the dialog is
            // shown.
            Loaded += OpenXRCorEstimatorReceiverDialog_Loaded;
            Unloaded += OpenXRCorEstimatorReceiverDialog_Unloaded;
        }

        private void OpenXRCorEstimatorReceiverDialog_Unloaded(object sender, RoutedEventArgs e)
        {
            OpenXR.EnableCorEstimatorReceiver = false;
        }

        private void OpenXRCorEstimatorReceiverDialog_Loaded(object sender, RoutedEventArgs e)
        {
            OpenXR.EnableCorEstimatorReceiver = true;
        }
    }
}
