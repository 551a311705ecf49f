/*
 * Lazily creates one TimeMovingAverage capped at 1000 samples and returns its mean after adding
 * each value.
 */
namespace TaltaZa.Extensions
{
    public class TimeMovingAverageStore
    {
        private TimeMovingAverage average;

        public double GetValue(double maxtimeMs, double value)
        {
            
            if (average == null)
            {
                average = new TimeMovingAverage();
                average.MaxSamples = 1000;

                average.MaxTimeMs = maxtimeMs;
            }

            // The age limit is reapplied on every call, so callers can change it.
            average.MaxTimeMs = maxtimeMs;
            average.Enqueue(value);

            return average.CurrentAverage;
        }
    }
}
