/*
 * Keeps a list of timed pulses and combines them into one value at a given time; each pulse has
 * ramp-up, hold and ramp-down phases. AddAvent stamps a pulse with the current TimeMs.
 * GetCurrentValueNullable first drops expired pulses and trims the oldest ones beyond MaxEvents,
 * then sums the ramp values. It returns 1 at once if any pulse is holding. Null means no pulse
 * contributed, and GetCurrentValue turns that into 0.
 */
using SimHub.Plugins.Motion.Contracts;
using SimHub.Plugins.Motion.Transitions;
using TaltaZa.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SimHub.Plugins.Motion.Effects.Implementations;

class PulseManager
{
  internal class PulseEvent
  {
    /// <summary>
    /// All durations use the same units as TimeMs.
    /// </summary>
    public double TimeStarted, Duration, RampUpDuration, RampDownDuration;
  }

  public void AddAvent(ITimeData data, double rampUpDuration, double duration, double rampDownDuration)
  {
    Events.Add(new PulseEvent() { TimeStarted = data.TimeMs, RampDownDuration = rampDownDuration, Duration = duration, RampUpDuration = rampUpDuration });
  }

  public double GetCurrentValue(ITimeData data)
  {
    return GetCurrentValueNullable(data) ?? 0;
  }
  public double? GetCurrentValueNullable(ITimeData data)
  {
    // A pulse expires once its total length has passed: a pulse started at 1000 with phases of
    // 100, 200 and 300 is removed after 1600.
    Events.RemoveAll(i => i.TimeStarted + i.RampDownDuration + i.Duration + i.RampUpDuration < data.TimeMs);
    while (Events.Count > Math.Max(1, MaxEvents)) Events.RemoveAt(0);
    double? r = null;
    foreach (var i in Events)
    {
      var timeElapsed = data.TimeMs - i.TimeStarted;
      if (i.RampUpDuration > 0 && timeElapsed <= i.RampUpDuration)
      {
        var position = (timeElapsed / i.RampUpDuration).Clamp(0, 1);
        r = (r ?? 0) + TransitionHelpers.EaseInOut(position, 0, 1);
        continue;
      }
      if (i.Duration > 0 && (timeElapsed - i.RampUpDuration) < i.Duration)
      {
        // A holding pulse returns exactly 1 and discards any ramp sums gathered so far.
        return 1;
      }
      if (i.RampDownDuration > 0 && (timeElapsed - i.RampUpDuration - i.Duration) < i.RampDownDuration)
      {
        // This equals (timeElapsed - RampUpDuration - Duration) / RampDownDuration, the position
        // within the ramp-down.
        var position = ((data.TimeMs - i.RampUpDuration - i.TimeStarted - i.Duration) / i.RampDownDuration).Clamp(0, 1);
        // Overlapping ramps add up, so the result can exceed 1.
        r = (r ?? 0) + 1 - TransitionHelpers.EaseInOut(position, 0, 1);
      }
    }
    return r;
  }

  /// <summary>
  /// The large default means trimming rarely applies unless it is set lower.
  /// </summary>
  public int MaxEvents { get; set; } = 9999;
  public List<PulseEvent> Events = new List<PulseEvent>();
}
