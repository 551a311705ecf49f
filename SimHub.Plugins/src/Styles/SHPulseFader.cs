/*
 * Fades its content up to a high opacity when IsOn becomes true and back down when it becomes
 * false, with a minimum visible time so that very short pulses still show. The fade is applied to
 * the template part PART_Fader, or to the control itself if the template has none. Until a
 * template is applied, IsOn and opacity-bound changes are ignored, and OnApplyTemplate then snaps
 * to the current state. A DispatcherTimer holds the high opacity for HoldMilliseconds after each
 * switch-on, and whether it is running decides if a switch-off fades at once or waits for its
 * tick. Every fade goes through FadeTo, which clamps the target and replaces any running opacity
 * animation.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Threading;

namespace SimHub.Plugins.Styles
{
    [TemplatePart(Name = PartFader, Type = typeof(UIElement))]
    public class SHPulseFader : ContentControl
    {
        private const string PartFader = "PART_Fader";
        /// <summary>
        /// The element whose Opacity is animated; it stays null until OnApplyTemplate, and the
        /// callbacks return early while it is null.
        /// </summary>
        private UIElement _fader;

        /// <summary>
        /// Runs only during the hold after a switch-on, and its IsEnabled state is read as "hold
        /// still in progress".
        /// </summary>
        private readonly DispatcherTimer _holdTimer;

        public static readonly DependencyProperty IsOnProperty =
            DependencyProperty.Register(nameof(IsOn), typeof(bool), typeof(SHPulseFader),
                new PropertyMetadata(false, OnIsOnChanged));

        public static readonly DependencyProperty FadeInMillisecondsProperty =
            DependencyProperty.Register(nameof(FadeInMilliseconds), typeof(double), typeof(SHPulseFader),
                new PropertyMetadata(50.0));

        public static readonly DependencyProperty HoldMillisecondsProperty =
            DependencyProperty.Register(nameof(HoldMilliseconds), typeof(double), typeof(SHPulseFader),
                new PropertyMetadata(50.0));

        public static readonly DependencyProperty FadeOutMillisecondsProperty =
            DependencyProperty.Register(nameof(FadeOutMilliseconds), typeof(double), typeof(SHPulseFader),
                new PropertyMetadata(50.0));

        /// <summary>
        /// Coerced into 0 to 1; the change callback also keeps MinOpacity no greater than
        /// MaxOpacity.
        /// </summary>
        public static readonly DependencyProperty MinOpacityProperty =
            DependencyProperty.Register(nameof(MinOpacity), typeof(double), typeof(SHPulseFader),
                new FrameworkPropertyMetadata(0.0, OnOpacityBoundsChanged, CoerceOpacity01));

        public static readonly DependencyProperty MaxOpacityProperty =
            DependencyProperty.Register(nameof(MaxOpacity), typeof(double), typeof(SHPulseFader),
                new FrameworkPropertyMetadata(1.0, OnOpacityBoundsChanged, CoerceOpacity01));

        static SHPulseFader()
        {
            DefaultStyleKeyProperty.OverrideMetadata(
                typeof(SHPulseFader),
                new FrameworkPropertyMetadata(typeof(SHPulseFader)));
        }

        public SHPulseFader()
        {
            _holdTimer = new DispatcherTimer
            {
                IsEnabled = false
            };

            // The timer acts once: it stops itself and fades out only if IsOn went false
            // meanwhile. If IsOn is still true, the control stays at MaxOpacity until it is
            // switched off.
            _holdTimer.Tick += (_, __) =>
            {
                _holdTimer.Stop();
                if (!IsOn)
                    FadeTo(MinOpacity, FadeOutMilliseconds);
            };
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // 템플릿 파트가 있으면 가져오고, 없으면 자기 자신(Fallback)
            _fader = GetTemplateChild(PartFader) as UIElement ?? this;

            // Snaps to the opacity for the current IsOn without animation, since changes made
            // before the template existed were skipped.
            ApplyVisualStateImmediate();
        }

        public bool IsOn
        {
            get => (bool)GetValue(IsOnProperty);
            set => SetValue(IsOnProperty, value);
        }

        public double FadeInMilliseconds
        {
            get => (double)GetValue(FadeInMillisecondsProperty);
            set => SetValue(FadeInMillisecondsProperty, value);
        }

        public double HoldMilliseconds
        {
            get => (double)GetValue(HoldMillisecondsProperty);
            set => SetValue(HoldMillisecondsProperty, value);
        }

        public double FadeOutMilliseconds
        {
            get => (double)GetValue(FadeOutMillisecondsProperty);
            set => SetValue(FadeOutMillisecondsProperty, value);
        }

        public double MinOpacity
        {
            get => (double)GetValue(MinOpacityProperty);
            set => SetValue(MinOpacityProperty, value);
        }

        public double MaxOpacity
        {
            get => (double)GetValue(MaxOpacityProperty);
            set => SetValue(MaxOpacityProperty, value);
        }

        /// <summary>
        /// If the hold timer is still running when IsOn turns false, the fade-out is left to its
        /// tick. Example: on at 0 ms and off at 10 ms with a 50 ms hold, the fade-out starts at 50
        /// ms and ends at 100 ms.
        /// </summary>
        private static void OnIsOnChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var ctrl = (SHPulseFader)d;
            if (ctrl._fader == null)
                return;

            // Switching on restarts the hold, so repeated pulses extend it. The timer starts
            // together with the fade-in, so the hold includes the fade-in time: with the defaults
            // it fires at 50 ms, just as the 50 ms fade-in ends.
            if ((bool)e.NewValue)
            {
                ctrl._holdTimer.Stop();
                ctrl.FadeTo(ctrl.MaxOpacity, ctrl.FadeInMilliseconds);

                // A zero or negative hold starts no timer, so a later switch-off fades out
                // immediately.
                if (ctrl.HoldMilliseconds > 0)
                {
                    ctrl._holdTimer.Interval = TimeSpan.FromMilliseconds(ctrl.HoldMilliseconds);
                    ctrl._holdTimer.Start();
                }
            }
            else
            {
                // false
                if (!ctrl._holdTimer.IsEnabled)
                    ctrl.FadeTo(ctrl.MinOpacity, ctrl.FadeOutMilliseconds);
            }
        }

        /// <summary>
        /// NaN and values below 0 become 0, and values above 1 become 1; for example -0.2 gives 0
        /// and 1.5 gives 1.
        /// </summary>
        private static object CoerceOpacity01(DependencyObject d, object baseValue)
        {
            var v = (double)baseValue;

            if (double.IsNaN(v))
                return 0.0;
            if (v < 0)
                return 0.0;
            if (v > 1)
                return 1.0;

            return v;
        }

        private static void OnOpacityBoundsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var ctrl = (SHPulseFader)d;
            if (ctrl._fader == null)
                return;

            // When the bounds cross, the other bound is moved to match the one just set: with Max
            // at 0.5, setting Min to 0.8 raises Max to 0.8. That assignment re-enters this
            // callback, which then finds the bounds in order.
            if (ctrl.MinOpacity > ctrl.MaxOpacity)
            {
                if (e.Property == MinOpacityProperty)
                    ctrl.MaxOpacity = ctrl.MinOpacity;
                else
                    ctrl.MinOpacity = ctrl.MaxOpacity;
            }

            ctrl.ApplyVisualStateImmediate();
        }

        private void ApplyVisualStateImmediate()
        {
            double target = IsOn ? MaxOpacity : MinOpacity;
            FadeTo(target, 0);
        }

        private void FadeTo(double target, double ms)
        {
            if (_fader == null)
                return;

            // A NaN target falls back to MinOpacity, and the result is kept within 0 to 1.
            if (double.IsNaN(target))
                target = MinOpacity;

            if (target < 0) target = 0;
            if (target > 1) target = 1;

            // Clears any running opacity animation first, because an animation held at its end
            // would override the local value set on the instant path.
            _fader.BeginAnimation(UIElement.OpacityProperty, null);

            // A zero or negative duration sets the value at once; ApplyVisualStateImmediate relies
            // on this.
            if (ms <= 0)
            {
                _fader.Opacity = target;
                return;
            }

            // Only To is set, so the fade starts from the value the element holds when the
            // animation begins, and HoldEnd keeps the target after the fade completes.
            DoubleAnimation anim = new DoubleAnimation
            {
                To = target,
                Duration = TimeSpan.FromMilliseconds(ms),
                FillBehavior = FillBehavior.HoldEnd
            };

            _fader.BeginAnimation(UIElement.OpacityProperty, anim);
        }
    }
}
