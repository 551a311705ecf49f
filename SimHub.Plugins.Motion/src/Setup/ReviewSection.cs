/*
 * A content container tagged with a ReviewKey, None by default. The review filter keeps it visible
 * when the key equals a requested key, or starts with that key plus "_", ignoring case.
 */
using SimHub.ScreenCapture;
using SimHub.Plugins.Motion.Setup.Review;
using System.Windows;
using System.Windows.Controls;

namespace SimHub.Plugins.Motion.Setup {
    public class ReviewSection : ContentControl {
        public static readonly DependencyProperty SectionKeyProperty =
            DependencyProperty.Register(nameof(SectionKey), typeof(ReviewKey), typeof(ReviewSection),
            new PropertyMetadata(ReviewKey.None));

        public ReviewKey SectionKey {
            get => (ReviewKey)GetValue(SectionKeyProperty);
            set => SetValue(SectionKeyProperty, value);
        }

        static ReviewSection() {
        }
    }
}
