/*
 * Shows or hides a ContentControl with an eased fade, combined with a ScaleTransform used as its
 * LayoutTransform, so the surrounding layout shrinks and grows along with it. OnApplyTemplate
 * creates the transform once. Loaded applies the starting state without animation and sets
 * _initialized. Only after that do IsExpanded changes animate, through UpdateExpansion; changes
 * made earlier are picked up by the Loaded handler.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace SimHub.Plugins.Styles
{
    /// <summary>
    /// Inside this namespace, this enum takes precedence over
    /// System.Windows.Controls.ExpandDirection.
    /// </summary>
    public enum ExpandDirection { Horizontal, Vertical };

    public class SHContentExpander : ContentControl
    {
        public static readonly DependencyProperty IsExpandedProperty =
            DependencyProperty.Register(nameof(IsExpanded), typeof(bool), typeof(SHContentExpander),
                new PropertyMetadata(false, OnIsExpandedChanged));

        public static readonly DependencyProperty ExpandDirectionProperty =
            DependencyProperty.Register(nameof(ExpandDirection), typeof(ExpandDirection), typeof(SHContentExpander),
                new PropertyMetadata(ExpandDirection.Horizontal));

        public static readonly DependencyProperty AnimationDurationProperty =
            DependencyProperty.Register(nameof(AnimationDuration), typeof(Duration), typeof(SHContentExpander),
                new PropertyMetadata(new Duration(System.TimeSpan.FromMilliseconds(200))));

        private ScaleTransform _scaleTransform;
        private bool _initialized;

        static SHContentExpander()
        {
            // A theme style keyed on this type is used, instead of ContentControl's.
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(SHContentExpander), new FrameworkPropertyMetadata(typeof(SHContentExpander)));
        }

        public SHContentExpander()
        {
            Loaded += SHContentExpander_Loaded;
        }

        public bool IsExpanded
        {
            get => (bool)GetValue(IsExpandedProperty);
            set => SetValue(IsExpandedProperty, value);
        }

        public ExpandDirection ExpandDirection
        {
            get => (ExpandDirection)GetValue(ExpandDirectionProperty);
            set => SetValue(ExpandDirectionProperty, value);
        }

        public Duration AnimationDuration
        {
            get => (Duration)GetValue(AnimationDurationProperty);
            set => SetValue(AnimationDurationProperty, value);
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // The transform is created once, so a template applied again keeps the same transform
            // and any animation running on it.
            if (_scaleTransform == null)
            {
                _scaleTransform = new ScaleTransform(1, 1);
                LayoutTransform = _scaleTransform;
            }
        }

        /// <summary>
        /// Loaded can fire again when the control is added back to a tree, and each time it resets
        /// the state to match IsExpanded.
        /// </summary>
        private void SHContentExpander_Loaded(object sender, RoutedEventArgs e)
        {
            _initialized = true;

            // Set initial state without animation
            if (!IsExpanded)
            {
                // Collapsed, so the hidden control takes no layout space.
                Visibility = Visibility.Collapsed;
                _scaleTransform.ScaleY = ExpandDirection == ExpandDirection.Vertical ? 0 : 1;
                Opacity = 0;
            }
            else
            {
                Visibility = Visibility.Visible;
                _scaleTransform.ScaleX = 1;
                _scaleTransform.ScaleY = 1;
                Opacity = 1;
            }
        }
        private static void OnIsExpandedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = (SHContentExpander)d;
            control.UpdateExpansion((bool)e.NewValue);
        }

        private void UpdateExpansion(bool expanded)
        {
            // Changes made before Loaded are ignored here, because the Loaded handler applies them
            // instead.
            if (!_initialized || _scaleTransform == null)
                return;

            var easing = new QuadraticEase { EasingMode = EasingMode.EaseInOut };

            // None of these animations sets From, so each starts from the current animated value.
            // Reversing halfway through therefore continues smoothly. The end value is held after
            // the animation finishes, and that masks the local values set in the Loaded handler.
            if (expanded)
            {
                // The control is made visible first, because a collapsed element is not rendered
                // and the animation would not be seen.
                Visibility = Visibility.Visible;

                // Animate Opacity
                BeginAnimation(OpacityProperty, new DoubleAnimation
                {
                    To = 1,
                    Duration = AnimationDuration,
                    EasingFunction = easing
                });

                // Animate ScaleTransform
                if (ExpandDirection == ExpandDirection.Horizontal)
                {
                    _scaleTransform.BeginAnimation(ScaleTransform.ScaleXProperty, new DoubleAnimation(1, AnimationDuration)
                    {
                        EasingFunction = easing
                    });
                }
                else
                {
                    _scaleTransform.BeginAnimation(ScaleTransform.ScaleYProperty, new DoubleAnimation(1, AnimationDuration)
                    {
                        EasingFunction = easing
                    });
                }
            }
            else
            {
                // Animate Opacity and collapse when done
                var opacityAnimation = new DoubleAnimation
                {
                    To = 0,
                    Duration = AnimationDuration,
                    EasingFunction = easing
                };
                // The control collapses only after the fade ends, so the fade out stays visible.
                opacityAnimation.Completed += (s, e) => Visibility = Visibility.Collapsed;

                BeginAnimation(OpacityProperty, opacityAnimation);

                // Shrink
                if (ExpandDirection == ExpandDirection.Horizontal)
                {
                    _scaleTransform.BeginAnimation(ScaleTransform.ScaleXProperty, new DoubleAnimation(0, AnimationDuration)
                    {
                        EasingFunction = easing
                    });
                }
                else
                {
                    _scaleTransform.BeginAnimation(ScaleTransform.ScaleYProperty, new DoubleAnimation(0, AnimationDuration)
                    {
                        EasingFunction = easing
                    });
                }
            }
        }

    }
}
