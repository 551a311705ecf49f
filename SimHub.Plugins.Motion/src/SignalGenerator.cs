/*
 * Samples a time-based LFO whose amplitude follows sensitivity and whose frequency is jittered by
 * a random factor on each call; for example, grain 10 gives a factor between 0.95 and 1.05.
 */
using System;
using SimHub.Plugins.Motion.Core;
using TaltaZa.Extensions;

class SignalGenerator
{

    static Random random = new Random(Guid.NewGuid().GetHashCode());

    TimeBasedLFO lfo = new TimeBasedLFO(100, 1);
    public double GetSignal(double grain, double max, double sensitivity)
    {
        var maxGrain = grain / 100;
        var offsetValue = 1 + (maxGrain * random.NextDouble() - maxGrain / 2);

        lfo.Amplitude = 0d.Offset(sensitivity, max);
        lfo.Frequency = (1d.Offset(0, max) * 20 + 25) * offsetValue;

        return lfo.Sample();



    }

}
