/*
 * Code-behind for the review dialog: it holds the ReviewAggregator being stepped through and
 * forwards button clicks to it, so all navigation state lives in the aggregator.
 */
using System.Windows;
using SimHub.Plugins.UI;

namespace SimHub.Plugins.Motion.Setup.Review
{
    /// <summary>
    /// Interaction logic for AggregatedReviewUI.xaml
    /// </summary>
    public partial class AggregatedReviewUI : SHDialogContentBase
    {
        /// <summary>
        /// Registered as a dependency property so the XAML can bind to the aggregator's steps and
        /// flags; it defaults to null.
        /// </summary>
        public static readonly DependencyProperty ReviewContentProperty =
            DependencyProperty.Register(nameof(ReviewContent),
                typeof(ReviewAggregator),
                typeof(AggregatedReviewUI),
                new PropertyMetadata(default(ReviewAggregator)));

        public AggregatedReviewUI()
        {
            InitializeComponent();
        }

        public ReviewAggregator? ReviewContent
        {
            get => (ReviewAggregator?)GetValue(ReviewContentProperty);
            set => SetValue(ReviewContentProperty, value);
        }

        private void Ok_click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void newxt_click(object sender, RoutedEventArgs e)
        {
            ReviewContent.Next();
        }

        private void Previous_click(object sender, RoutedEventArgs e)
        {
            ReviewContent.Previous();
        }

        private void GoToStem_Click(object sender, RoutedEventArgs e)
        {
            // Jumps straight to the clicked step by reading the ReviewStep from the sender's data
            // context; the aggregator's CurrentStep setter then refreshes the active and done
            // flags.
            ReviewContent.CurrentStep = (sender as FrameworkElement).GetDataContext<ReviewStep>();
        }
    }
}
