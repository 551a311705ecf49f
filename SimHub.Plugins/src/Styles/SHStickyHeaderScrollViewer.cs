/*
 * Shows and hides a bar taken from the template part PART_StickyBar, sliding and fading it in from
 * above. It shows once content is scrolled past ScrollThreshold, or while the pointer is over the
 * bar or near the viewer's top edge, and two DispatcherTimers hide it again. OnApplyTemplate finds
 * the bar, creates the timers and subscribes scroll and mouse events. Scroll events go to
 * ResetScrollTimer and mouse events to ResetMouseTimer; each stops both timers, then decides
 * whether to show the bar now and whether to start a hide countdown. Every show and hide ends in
 * UpdateStickyVisibility, which drops repeated requests and animates position and opacity.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Threading;

namespace SimHub.Plugins.Styles
{
    public class SHStickyHeaderScrollViewer : ScrollViewer
    {
        /// <summary>
        /// Gets the shouldShowByScroll.
        /// Hysteresis logic is based on the VerticalOffset and StickyHideThreshold property.
        /// If StickyHideThreshold is not set, it uses ScrollThreshold.
        /// </summary>
        private bool shouldShowByScroll
        {
            // Reading this property updates _stickyWasVisibleForScroll, so each read advances the
            // hysteresis and callers read it once per decision. Example with ScrollThreshold 100
            // and StickyHideThreshold 40: offset 120 gives true; back at 60 it stays true because
            // 60 >= 40; at 30 it turns false; going to 60 again stays false because 60 < 100. With
            // StickyHideThreshold 0 both edges are 100 and there is no hysteresis.
            get
            {
                bool result = false;

                if (_stickyWasVisibleForScroll)
                {
                    result = VerticalOffset >= (StickyHideThreshold > 0 ? StickyHideThreshold : ScrollThreshold);
                    _stickyWasVisibleForScroll = result;
                }
                else
                {
                    result = VerticalOffset >= ScrollThreshold;
                    _stickyWasVisibleForScroll = result;
                }
                return result;
            }
        }

        // --- Private State ---
        private UIElement _stickyBarElement;
        /// <summary>
        /// Created in OnApplyTemplate and animated on Y to slide the bar in from above and back
        /// out.
        /// </summary>
        private TranslateTransform _stickyBarTransform;
        /// <summary>
        /// Last state passed to UpdateStickyVisibility, used to drop repeated requests; kept apart
        /// from the scroll hysteresis flag below.
        /// </summary>
        private bool _stickyWasVisible = false;
        /// <summary>
        /// Two timers let scroll-driven and mouse-driven hides use different delays; both end in
        /// the same hide, and each reset method stops both before deciding what to start.
        /// </summary>
        private DispatcherTimer _autoHideTimerScroll;
        private DispatcherTimer _autoHideTimerMouse;

        // --- Fields for scroll-based visibility and hysteresis ---
        private bool _stickyWasVisibleForScroll = false;

        // --- Fields for mouse-based visibility ---
        private bool shouldShowMouseOver = false;
        /// <summary>
        /// True while the pointer is within 5 px of the viewer's top edge; shouldShowMouseOver is
        /// true while the pointer is over the bar itself.
        /// </summary>
        private bool shouldShowByMouseOnTop = false;

        #region Dependency Properties

        /// <summary>The scroll distance required before the sticky header appears.</summary>
        public static readonly DependencyProperty ScrollThresholdProperty =
            DependencyProperty.Register(nameof(ScrollThreshold), typeof(double), typeof(SHStickyHeaderScrollViewer),
                new PropertyMetadata(100.0));

        /// <summary>Default true. Bool dependency property. When true, no sticky bar at the top.</summary>
        public static readonly DependencyProperty SuppressStickyAtTopProperty =
            DependencyProperty.Register(nameof(SuppressStickyAtTop), typeof(bool), typeof(SHStickyHeaderScrollViewer),
                new PropertyMetadata(true));

        /// <summary>
        /// The key is private, so only this class can change IsStickyVisible; other code and styles
        /// can read it or trigger on it.
        /// </summary>
        private static readonly DependencyPropertyKey IsStickyVisiblePropertyKey =
            DependencyProperty.RegisterReadOnly(nameof(IsStickyVisible), typeof(bool), typeof(SHStickyHeaderScrollViewer),
                new PropertyMetadata(false));

        /// <summary>Reflects whether the sticky bar is currently visible.</summary>
        public static readonly DependencyProperty IsStickyVisibleProperty = IsStickyVisiblePropertyKey.DependencyProperty;

        /// <summary>Gets whether the sticky bar is currently visible.</summary>
        public bool IsStickyVisible
        {
            get => (bool)GetValue(IsStickyVisibleProperty);
            private set => SetValue(IsStickyVisiblePropertyKey, value);
        }

        /// <summary>The UIElement that will be shown in the sticky bar.</summary>
        public static readonly DependencyProperty StickyHeaderProperty =
            DependencyProperty.Register(nameof(StickyHeader), typeof(object), typeof(SHStickyHeaderScrollViewer),
                new PropertyMetadata(null, OnStickyHeaderChanged));

        /// <summary>The duration for the slide/fade animation.</summary>
        public static readonly DependencyProperty StickyAnimationDurationProperty =
            DependencyProperty.Register(nameof(StickyAnimationDuration), typeof(Duration), typeof(SHStickyHeaderScrollViewer),
                new PropertyMetadata(new Duration(TimeSpan.FromMilliseconds(200))));

        /// <summary>Background brush for the sticky bar.</summary>
        public static readonly DependencyProperty StickyBarBackgroundProperty =
            DependencyProperty.Register(nameof(StickyBarBackground), typeof(Brush), typeof(SHStickyHeaderScrollViewer),
                new PropertyMetadata(null));

        /// <summary>Horizontal alignment of the sticky bar.</summary>
        public static readonly DependencyProperty StickyBarHorizontalAlignmentProperty =
            DependencyProperty.Register(nameof(StickyBarHorizontalAlignment), typeof(HorizontalAlignment), typeof(SHStickyHeaderScrollViewer),
                new PropertyMetadata(HorizontalAlignment.Center));

        /// <summary>Auto-hides the sticky bar after a delay or on mouse leave.</summary>
        public static readonly DependencyProperty AutoHideStickyBarProperty =
            DependencyProperty.Register(nameof(AutoHideStickyBar), typeof(bool), typeof(SHStickyHeaderScrollViewer),
                new PropertyMetadata(true));

        /// <summary>Sticky bar auto hides after scroll timeout.</summary>
        public static readonly DependencyProperty StickyBarAutoHideDelayOnScrollProperty =
            DependencyProperty.Register(nameof(StickyBarAutoHideDelayOnScroll), typeof(TimeSpan), typeof(SHStickyHeaderScrollViewer),
                new PropertyMetadata(TimeSpan.FromSeconds(1.0)));

        /// <summary>Sticky bar auto hides after mouse leaves the bar.</summary>
        public static readonly DependencyProperty StickyBarAutoHideDelayOnMouseLeaveProperty =
            DependencyProperty.Register(nameof(StickyBarAutoHideDelayOnMouseLeave), typeof(TimeSpan), typeof(SHStickyHeaderScrollViewer),
                new PropertyMetadata(TimeSpan.FromSeconds(0.5)));

        /// <summary>Optional offset from top where the sticky bar should disappear. If 0, uses ScrollThreshold.</summary>
        public static readonly DependencyProperty StickyHideThresholdProperty =
            DependencyProperty.Register(nameof(StickyHideThreshold), typeof(double), typeof(SHStickyHeaderScrollViewer),
                new PropertyMetadata(0.0));

        #endregion

        #region Properties (CLR Wrappers)

        /// <summary>Gets or sets the scroll distance required for the sticky header to appear.</summary>
        public double ScrollThreshold
        {
            get => (double)GetValue(ScrollThresholdProperty);
            set => SetValue(ScrollThresholdProperty, value);
        }

        /// <summary>Gets or sets whether the sticky bar is suppressed near the top.</summary>
        public bool SuppressStickyAtTop
        {
            get => (bool)GetValue(SuppressStickyAtTopProperty);
            set => SetValue(SuppressStickyAtTopProperty, value);
        }

        /// <summary>Gets or sets the UIElement to show in the sticky bar.</summary>
        public object StickyHeader
        {
            get => GetValue(StickyHeaderProperty);
            set => SetValue(StickyHeaderProperty, value);
        }

        /// <summary>Gets or sets the animation duration for show/hide.</summary>
        public Duration StickyAnimationDuration
        {
            get => (Duration)GetValue(StickyAnimationDurationProperty);
            set => SetValue(StickyAnimationDurationProperty, value);
        }

        /// <summary>Gets or sets the background brush for the sticky bar.</summary>
        public Brush StickyBarBackground
        {
            get => (Brush)GetValue(StickyBarBackgroundProperty);
            set => SetValue(StickyBarBackgroundProperty, value);
        }

        /// <summary>Gets or sets the horizontal alignment for the sticky bar.</summary>
        public HorizontalAlignment StickyBarHorizontalAlignment
        {
            get => (HorizontalAlignment)GetValue(StickyBarHorizontalAlignmentProperty);
            set => SetValue(StickyBarHorizontalAlignmentProperty, value);
        }

        /// <summary>Gets or sets whether the sticky bar auto-hides.</summary>
        public bool AutoHideStickyBar
        {
            get => (bool)GetValue(AutoHideStickyBarProperty);
            set => SetValue(AutoHideStickyBarProperty, value);
        }

        /// <summary>Gets or sets the sticky bar auto-hide delay after scrolling.</summary>
        public TimeSpan StickyBarAutoHideDelayOnScroll
        {
            get => (TimeSpan)GetValue(StickyBarAutoHideDelayOnScrollProperty);
            set => SetValue(StickyBarAutoHideDelayOnScrollProperty, value);
        }

        /// <summary>Gets or sets the sticky bar auto-hide delay after mouse leave.</summary>
        public TimeSpan StickyBarAutoHideDelayOnMouseLeave
        {
            get => (TimeSpan)GetValue(StickyBarAutoHideDelayOnMouseLeaveProperty);
            set => SetValue(StickyBarAutoHideDelayOnMouseLeaveProperty, value);
        }

        /// <summary>
        /// Gets or sets the scroll offset at which the sticky bar should disappear.
        /// If set to 0, it uses ScrollThreshold.
        /// </summary>
        public double StickyHideThreshold
        {
            get => (double)GetValue(StickyHideThresholdProperty);
            set => SetValue(StickyHideThresholdProperty, value);
        }
        #endregion

        #region Static Constructor and Lifecycle Hooks

        static SHStickyHeaderScrollViewer()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(SHStickyHeaderScrollViewer),
                new FrameworkPropertyMetadata(typeof(SHStickyHeaderScrollViewer)));
        }

        /// <summary>
        /// Keeps the header's logical parent in sync so inherited values and resource lookups reach
        /// it; values that are not UIElements, such as plain strings, are not added.
        /// </summary>
        private static void OnStickyHeaderChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is SHStickyHeaderScrollViewer scrollViewer)
            {
                if (e.OldValue is UIElement oldElement)
                {
                    scrollViewer.RemoveLogicalChild(oldElement);
                }
                if (e.NewValue is UIElement newElement)
                {
                    scrollViewer.AddLogicalChild(newElement);
                }
            }
        }

        /// <summary>
        /// With a header set, the logical children are the header and Content, with null or
        /// non-UIElement entries dropped; without one, the base enumeration is used.
        /// </summary>
        protected override IEnumerator LogicalChildren =>
            StickyHeader != null
                ? new[] { StickyHeader as UIElement, Content as UIElement }
                    .Where(x => x != null)
                    .GetEnumerator()
                : base.LogicalChildren;
        #endregion

        #region Toggling and Timer Methods

        /// <summary>
        /// Resets the timer that controls hiding the sticky bar.
        /// </summary>
        public void ResetScrollTimer()
        {
            // The scroll-driven hide uses the scroll delay.
            _autoHideTimerScroll.Interval = StickyBarAutoHideDelayOnScroll;

            // Both timers are stopped first, so a scroll cancels a pending mouse hide; the timers
            // are created in OnApplyTemplate, which must have run before this public method is
            // called.
            _autoHideTimerMouse.Stop();
            _autoHideTimerScroll.Stop();

            // Mouse-driven visibility takes precedence: while the pointer is on the bar or at the
            // top edge, scrolling neither shows nor hides the bar and no timer is left running.
            if (shouldShowMouseOver || shouldShowByMouseOnTop)
            {
                return;
            }

            // Auto-hide on: past the threshold the bar is shown and the countdown restarts on each
            // handled scroll, so it hides StickyBarAutoHideDelayOnScroll (1 s by default) after
            // the last one.
            if (AutoHideStickyBar)
            {
                if (shouldShowByScroll)
                {
                    UpdateStickyVisibility(true);
                    _autoHideTimerScroll.Start();
                }
            }
            else
            {
                // Auto-hide off: the bar stays while the hysteresis reports scrolled past, and
                // hides one scroll delay after the offset falls back below the hide edge.
                if (shouldShowByScroll)
                {
                    UpdateStickyVisibility(true);
                }
                else
                {
                    _autoHideTimerScroll.Start();
                }
            }
        }

        private void ResetMouseTimer()
        {
            // The interval is read at each reset, so a changed StickyBarAutoHideDelayOnMouseLeave
            // applies from the next mouse event.
            _autoHideTimerMouse.Interval = StickyBarAutoHideDelayOnMouseLeave;

            _autoHideTimerMouse.Stop();
            _autoHideTimerScroll.Stop();

            // Auto-hide on: the bar is shown while the pointer is on it or at the top edge, and
            // the countdown always restarts, so it hides StickyBarAutoHideDelayOnMouseLeave (0.5 s
            // by default) after the last mouse event.
            if (AutoHideStickyBar)
            {
                if (shouldShowMouseOver || shouldShowByMouseOnTop)
                {
                    UpdateStickyVisibility(true);
                }

                _autoHideTimerMouse.Start();
            }
            else
            {
                // Auto-hide off: hovering the bar shows it with no countdown, while the top-edge
                // flag alone does not show the bar in this mode.
                if (shouldShowMouseOver)
                {
                    UpdateStickyVisibility(true);
                    return;
                }

                // While scrolled past the threshold the scroll rule keeps the bar, so no hide is
                // scheduled.
                if (shouldShowByScroll)
                {
                    return;
                }

                _autoHideTimerMouse.Start();
            }
        }

        private void AutoHideTimerScroll_Tick(object sender, EventArgs e)
        {
            // DispatcherTimer repeats until stopped, so each tick handler stops its timer to hide
            // once per start.
            _autoHideTimerScroll.Stop();
            UpdateStickyVisibility(false);
        }

        private void AutoHideTimerMouse_Tick(object sender, EventArgs e)
        {
            _autoHideTimerMouse.Stop();
            UpdateStickyVisibility(false);
        }
        #endregion

        #region Overrides and Event Handlers

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // The bar part is optional; without it IsStickyVisible still tracks the state but
            // nothing is animated.
            _stickyBarElement = GetTemplateChild("PART_StickyBar") as UIElement;
            if (_stickyBarElement != null)
            {
                // A fresh transform replaces any RenderTransform the template set on the part, and
                // the bar starts collapsed.
                _stickyBarTransform = new TranslateTransform();
                _stickyBarElement.RenderTransform = _stickyBarTransform;
                _stickyBarElement.Visibility = Visibility.Collapsed;

                _stickyBarElement.MouseEnter += (s, e) =>
                {
                    shouldShowMouseOver = true;
                    ResetMouseTimer();
                };

                // MouseMove bubbles, so a move over the bar runs this handler and then the
                // viewer's own MouseMove handler, which recomputes the top-edge flag from the
                // pointer position.
                _stickyBarElement.MouseMove += (s, e) =>
                {
                    shouldShowMouseOver = true;
                    ResetMouseTimer();
                };

                _stickyBarElement.MouseLeave += (s, e) =>
                {
                    // Leaving the bar clears both mouse flags so ResetMouseTimer can schedule the
                    // hide.
                    shouldShowMouseOver = false;
                    shouldShowByMouseOnTop = false;
                    ResetMouseTimer();
                };
            }
            
            _autoHideTimerScroll = new DispatcherTimer();
            _autoHideTimerScroll.Tick += AutoHideTimerScroll_Tick;

            _autoHideTimerMouse = new DispatcherTimer();
            _autoHideTimerMouse.Tick += AutoHideTimerMouse_Tick;

            this.ScrollChanged += (s, e) =>
            {
                // With SuppressStickyAtTop (true by default), scroll events ending below
                // ScrollThreshold return early, so neither the hysteresis state nor the timers see
                // them; StickyHideThreshold plays no part in this check.
                if (SuppressStickyAtTop)
                {
                    if (e.VerticalOffset < ScrollThreshold)
                    {
                        return;
                    }
                }

                // ScrollChanged also fires for horizontal scrolling and for extent or viewport
                // changes; vertical moves under half a pixel are ignored.
                if (Math.Abs(e.VerticalChange) < 0.5)
                    return;

                ResetScrollTimer();
            };

            this.MouseMove += SHStickyHeaderScrollViewer_MouseMove;
            this.MouseLeave += SHStickyHeaderScrollViewer_MouseLeave;
        }

        private void SHStickyHeaderScrollViewer_MouseLeave(object sender, MouseEventArgs e)
        {
            shouldShowByMouseOnTop = false;
            ResetMouseTimer();
        }

        private void SHStickyHeaderScrollViewer_MouseMove(object sender, MouseEventArgs e)
        {
            // The 5 px band is measured from the viewer's top edge, so moving the pointer there
            // can show the bar even when the content is not scrolled.
            if (e.GetPosition(this).Y <= 5)
            {
                shouldShowByMouseOnTop = true;
            }
            else
            {
                shouldShowByMouseOnTop = false;
            }
            
            ResetMouseTimer();
        }

        #endregion

        #region Visibility and Animation

        /// <summary>
        /// Updates the visibility of the sticky bar with a slide and fade animation.
        /// Sets IsStickyVisible property.
        /// </summary>
        private void UpdateStickyVisibility(bool show)
        {
            // Repeated requests for the current state return here, so showing on every scroll
            // event does not restart the animation.
            if (_stickyWasVisible == show)
            {
                return;
            }

            _stickyWasVisible = show;
            // IsStickyVisible changes before the bar check, so it reflects the requested state
            // even without a bar part.
            IsStickyVisible = show;

            if (_stickyBarElement == null)
            {
                return;
            }

            // Passing null clears any running slide or fade, so a show that interrupts a hide, or
            // the reverse, starts from its fixed From values instead of competing with the old
            // animation.
            _stickyBarTransform.BeginAnimation(TranslateTransform.YProperty, null);
            _stickyBarElement.BeginAnimation(UIElement.OpacityProperty, null);

            // Durations such as Automatic or Forever carry no TimeSpan and fall back to 200 ms.
            TimeSpan duration = StickyAnimationDuration.HasTimeSpan ? StickyAnimationDuration.TimeSpan : TimeSpan.FromMilliseconds(200);

            if (show)
            {
                // The bar must be visible before it can slide down from one bar height above its
                // resting position.
                _stickyBarElement.Visibility = Visibility.Visible;

                DoubleAnimation slideIn = new DoubleAnimation
                {
                    From = -_stickyBarElement.RenderSize.Height,
                    To = 0,
                    Duration = duration,
                    EasingFunction = new QuadraticEase { EasingMode = EasingMode.EaseOut }
                };
                _stickyBarTransform.BeginAnimation(TranslateTransform.YProperty, slideIn);

                DoubleAnimation fadeIn = new DoubleAnimation
                {
                    From = 0,
                    To = 1,
                    Duration = duration,
                    EasingFunction = new QuadraticEase { EasingMode = EasingMode.EaseOut }
                };
                _stickyBarElement.BeginAnimation(UIElement.OpacityProperty, fadeIn);
            }
            else
            {
                DoubleAnimation slideOut = new DoubleAnimation
                {
                    From = 0,
                    To = -_stickyBarElement.RenderSize.Height,
                    Duration = duration,
                    EasingFunction = new QuadraticEase { EasingMode = EasingMode.EaseOut }
                };
                // When the slide-out ends the bar is collapsed and its local Opacity reset to 1;
                // the held fade-out value still masks that until the next call clears the
                // animations.
                slideOut.Completed += (s, e) =>
                {
                    _stickyBarElement.Visibility = Visibility.Collapsed;
                    _stickyBarElement.Opacity = 1;
                };
                // Sliding to minus the bar's height moves it fully above its resting position
                // while it fades.
                _stickyBarTransform.BeginAnimation(TranslateTransform.YProperty, slideOut);

                DoubleAnimation fadeOut = new DoubleAnimation
                {
                    From = 1,
                    To = 0,
                    Duration = duration,
                    EasingFunction = new QuadraticEase { EasingMode = EasingMode.EaseOut }
                };
                _stickyBarElement.BeginAnimation(UIElement.OpacityProperty, fadeOut);
            }
        }
        #endregion
    }
}
