/*
 * Shows or hides parts of a review UI from one inherited boolean review-mode flag.
 * ReviewProperties registers that flag as an attached property that flows down to descendants.
 * ReviewHelperSection shows itself only while the flag is true. ReviewKeepVisible and ReviewHide
 * have no behaviour of their own; ReviewUIHelper's filter looks for them by type.
 */
using System.Windows;
using System.Windows.Controls;

namespace SimHub.Plugins.Motion.Setup {
    public class ReviewHelperSection : ContentControl {
        static ReviewHelperSection() {
        }
        public ReviewHelperSection() {
            // The default false never raises a change, so without this call a section that was
            // never switched would stay Visible.
            Loaded += (_, _) => UpdateVisibility();
        }
        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e) {
            base.OnPropertyChanged(e);
            // Changes inherited from an ancestor arrive here too.
            if (e.Property == ReviewProperties.ReviewModeProperty) {
                UpdateVisibility();
            }
        }
        private void UpdateVisibility() {
            var reviewMode = ReviewProperties.GetReviewMode(this);
            Visibility = reviewMode ? Visibility.Visible : Visibility.Collapsed;
        }
    }
    public class ReviewKeepVisible : ContentControl {
        static ReviewKeepVisible() {
        }
        public ReviewKeepVisible() {
        }
    }
    public class ReviewHide : ContentControl {
        static ReviewHide() {
        }
        public ReviewHide() {
        }
    }
    public static class ReviewProperties {
        /// <summary>
        /// Inherits lets one SetReviewMode call on a container reach every descendant that has no
        /// local value.
        /// </summary>
        public static readonly DependencyProperty ReviewModeProperty =
            DependencyProperty.RegisterAttached(
                "ReviewMode",
                typeof(bool),
                typeof(ReviewProperties),
                new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.Inherits));

        public static void SetReviewMode(DependencyObject element, bool value)
            => element.SetValue(ReviewModeProperty, value);

        public static bool GetReviewMode(DependencyObject element)
            => (bool)element.GetValue(ReviewModeProperty);
    }
}
