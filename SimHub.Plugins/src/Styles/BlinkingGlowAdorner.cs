/*
 * Shows a glow that blinks by animating the adorner's own Opacity from 0 to 1 and back, one full
 * rise and fall per interval of 1/frequencyHz seconds. A DispatcherTimer with the same interval
 * counts cycles, and after blinkCount ticks it stops the animation and removes the adorner from
 * the adorned element's layer. The adorner ignores hit testing, so clicks reach the element
 * underneath. While the animation runs, each clock update copies its progress into _currentOpacity
 * and requests a redraw.
 */
using System;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Threading;

namespace SimHub.Plugins.Styles
{
    public class BlinkingGlowAdorner : Adorner
    {
        private readonly double _blurRadius = 15;
        private readonly Color _color;
        private double _currentOpacity;
        private readonly int _totalCycles;
        private readonly DispatcherTimer _stopTimer;
        private readonly TimeSpan _blinkInterval;
        private int _cycleCount;

        public BlinkingGlowAdorner(UIElement adornedElement, Color color, double frequencyHz, int blinkCount)
            : base(adornedElement)
        {
            IsHitTestVisible = false;
            _color = color;

            // 1. Calcolo intervallo in base alla frequenza (Hz)
            _blinkInterval = TimeSpan.FromSeconds(1.0 / frequencyHz);

            // 2. Imposta il numero di blink
            _totalCycles = blinkCount;

            // 3. Animazione continua tipo sinusoidale (0 → 1 → 0)
            var animation = new DoubleAnimation
            {
                From = 0,
                To = 1,
                Duration = new Duration(TimeSpan.FromSeconds(_blinkInterval.TotalSeconds / 2)), // Ciclo completo in _blinkInterval
                AutoReverse = true, // Va avanti e indietro
                RepeatBehavior = RepeatBehavior.Forever // Ripetuto all'infinito
            };

            // The sender is the AnimationClock created for this timeline. CurrentProgress is null
            // while the clock is not active, so the redraw is skipped then.
            animation.CurrentTimeInvalidated += (s, e) =>
            {
                if (s is AnimationClock clock)
                {
                    if (clock.CurrentProgress.HasValue)
                    {
                        _currentOpacity = clock.CurrentProgress.Value;
                        InvalidateVisual();
                    }
                }
            };

            // This animates the adorner's own Opacity, so everything the adorner draws fades
            // together.
            BeginAnimation(UIElement.OpacityProperty, animation);

            // 4. Timer per limitare il numero di blink
            _stopTimer = new DispatcherTimer
            {
                Interval = _blinkInterval
            };

            _stopTimer.Tick += (s, e) =>
            {
                _cycleCount++;

                // Because the test is >=, a blinkCount of 0 or less still ends the blinking, on
                // the first tick. The default 2 Hz and 6 blinks end it after about 3 s.
                if (_cycleCount >= _totalCycles)
                {
                    // Ferma animazione quando raggiunti tutti i blink
                    _stopTimer.Stop();
                    // Passing null removes the animation, so Opacity returns to its base value.
                    BeginAnimation(UIElement.OpacityProperty, null);
                    // The layer lookup can return null if the element has left the tree, hence the
                    // null-conditional call.
                    AdornerLayer.GetAdornerLayer(AdornedElement)?.Remove(this);
                }
            };

            _stopTimer.Start();
        }
    }
}
