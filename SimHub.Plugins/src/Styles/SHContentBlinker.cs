/*
 * Makes its content fade back and forth between two opacities by animating its own Opacity
 * property. Every property change goes through one shared callback, whether it is IsBlinking or a
 * tuning value. That callback stops any running animation and, if IsBlinking is true, builds a new
 * one from the current values. Loading restarts the blink and unloading stops it. The animation
 * runs either forever or for BlinkCount full cycles, and stopping always leaves Opacity at
 * MaximumOpacity.
 */
namespace SimHub.Plugins.Styles
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media.Animation;

    public class SHContentBlinker : ContentControl
    {
        /// <summary>
        /// Defaults to true, so a blinker placed in a layout starts blinking once loaded without
        /// any setting.
        /// </summary>
        public static readonly DependencyProperty IsBlinkingProperty =
            DependencyProperty.Register(
                nameof(IsBlinking),
                typeof(bool),
                typeof(SHContentBlinker),
                new PropertyMetadata(true, OnIsBlinkingChanged)); // IsBlinking default set to true, start blinking when this becomes true

        /// <summary>
        /// Changing this or any other tuning property restarts the animation with the new value,
        /// because all of them share the IsBlinking callback.
        /// </summary>
        public static readonly DependencyProperty MinimumOpacityProperty =
            DependencyProperty.Register(
                nameof(MinimumOpacity),
                typeof(double),
                typeof(SHContentBlinker),
                new PropertyMetadata(0.3, OnIsBlinkingChanged));

        public static readonly DependencyProperty MaximumOpacityProperty =
            DependencyProperty.Register(
                nameof(MaximumOpacity),
                typeof(double),
                typeof(SHContentBlinker),
                new PropertyMetadata(1.0, OnIsBlinkingChanged));

        /// <summary>
        /// Length of one full cycle from maximum to minimum and back; the default 1000 ms gives 500
        /// ms each way.
        /// </summary>
        public static readonly DependencyProperty BlinkingDurationProperty =
            DependencyProperty.Register(
                nameof(BlinkingDuration),
                typeof(Duration),
                typeof(SHContentBlinker),
                new PropertyMetadata(new Duration(TimeSpan.FromMilliseconds(1000)), OnIsBlinkingChanged));

        /// <summary>
        /// 점멸 횟수 (0이면 무한 반복, 1 이상이면 지정된 횟수만큼 반복)
        /// </summary>
        public static readonly DependencyProperty BlinkCountProperty =
            DependencyProperty.Register(
                nameof(BlinkCount),
                typeof(int),
                typeof(SHContentBlinker),
                new PropertyMetadata(0, OnIsBlinkingChanged));

        /// <summary>
        /// Points default style lookup at this type, so it uses its own theme style rather than the
        /// ContentControl one.
        /// </summary>
        static SHContentBlinker()
        {
            DefaultStyleKeyProperty.OverrideMetadata(
                typeof(SHContentBlinker),
                new FrameworkPropertyMetadata(typeof(SHContentBlinker)));
        }
        public SHContentBlinker()
        {
            Loaded += SHContentBlinker_Loaded;
            Unloaded += SHContentBlinker_Unloaded;
        }

        public bool IsBlinking
        {
            get => (bool)GetValue(IsBlinkingProperty);
            set => SetValue(IsBlinkingProperty, value);
        }

        public double MinimumOpacity
        {
            get => (double)GetValue(MinimumOpacityProperty);
            set => SetValue(MinimumOpacityProperty, value);
        }

        public double MaximumOpacity
        {
            get => (double)GetValue(MaximumOpacityProperty);
            set => SetValue(MaximumOpacityProperty, value);
        }

        public Duration BlinkingDuration
        {
            get => (Duration)GetValue(BlinkingDurationProperty);
            set => SetValue(BlinkingDurationProperty, value);
        }

        /// <summary>
        /// Covers the case where IsBlinking was already true before the control entered the tree,
        /// as it is with the default value.
        /// </summary>
        private void SHContentBlinker_Loaded(object sender, RoutedEventArgs e)
        {
            if (IsBlinking)
            {
                StartBlink();
            }
        }

        /// <summary>
        /// Removes the animation when the control leaves the tree; loading it again restarts the
        /// blink.
        /// </summary>
        private void SHContentBlinker_Unloaded(object sender, RoutedEventArgs e)
        {
            StopBlink();
        }

        /// <summary>
        /// A true IsBlinking rebuilds the animation from scratch, and a false one clears it and
        /// restores MaximumOpacity.
        /// </summary>
        private static void OnIsBlinkingChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var blinker = (SHContentBlinker)d;

            if (blinker.IsBlinking)
            {
                blinker.StartBlink();
            }
            else
            {
                blinker.StopBlink();
            }
        }

        /// <summary>
        /// Builds one half-cycle from MaximumOpacity down to MinimumOpacity and lets AutoReverse
        /// supply the way back up. Example: BlinkingDuration 1000 ms gives 500 ms down and 500 ms
        /// up, and with BlinkCount 3 that full cycle runs three times, 3000 ms in all.
        /// </summary>
        private void StartBlink()
        {
            // 중복 실행 방지
            StopBlink();

            // 한 주기 = Maximum → Minimum → Maximum 이므로 절반 시간
            TimeSpan halfDuration = TimeSpan.FromMilliseconds(
                BlinkingDuration.TimeSpan.TotalMilliseconds / 2.0);

            // The quadratic ease-in-out slows the fade near both the minimum and the maximum.
            var animation = new DoubleAnimation
            {
                From = MaximumOpacity,
                To = MinimumOpacity,
                Duration = halfDuration,
                AutoReverse = true,
                EasingFunction = new QuadraticEase
                {
                    EasingMode = EasingMode.EaseInOut
                }
            };

            // Zero and negative counts both take the Forever branch.
            if (BlinkCount > 0)
            {
                // 지정된 횟수만큼 반복
                animation.RepeatBehavior = new RepeatBehavior(BlinkCount);
                // 반복 완료 후 정상 투명도로 복귀
                animation.Completed += (s, e) => Opacity = MaximumOpacity;
            }
            else
            {
                // 무한 반복
                animation.RepeatBehavior = RepeatBehavior.Forever;
            }

            // SnapshotAndReplace replaces any Opacity animation still attached to the control with
            // this one.
            BeginAnimation(OpacityProperty, animation, HandoffBehavior.SnapshotAndReplace);
        }

        public int BlinkCount
        {
            get => (int)GetValue(BlinkCountProperty);
            set => SetValue(BlinkCountProperty, value);
        }

        /// <summary>
        ///     점멸을 중지합니다.
        ///     애니메이션 중지 시 기본 투명도를 최대 불투명도로 설정합니다.
        /// </summary>
        private void StopBlink()
        {
            // Passing null removes the Opacity animation; this must come first, because an active
            // animation would override the local value assigned next.
            BeginAnimation(OpacityProperty, null);
            Opacity = MaximumOpacity;
        }
    }
}
