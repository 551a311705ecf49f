using System;

namespace GameReaderCommon
{
    /// <summary>
    /// Passes a value through until it has stayed positive for more than duration seconds, then
    /// returns 0 until the input drops to 0 or below, which restarts the timer.
    /// </summary>
    public class TimeLimiter {
        private int duration = 5;//sec
        public int Filter(int currentValue) {
            if (lastValue <= 0 && currentValue > 0) {
                lastStart = DateTime.UtcNow;
            }
            lastValue = currentValue;
            if (currentValue > 0) {
                if ((DateTime.UtcNow - lastStart).TotalSeconds > duration) {
                    return 0;
                }
            }
            return currentValue;
        }

        private int lastValue;
        private DateTime lastStart;

        public void reset() {
            lastValue = 0;
        }
    }
}
