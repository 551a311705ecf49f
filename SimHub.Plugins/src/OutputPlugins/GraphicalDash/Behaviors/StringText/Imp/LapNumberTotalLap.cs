/*
 * Text behavior that shows "current / total" laps. The total is never shown below the current lap;
 * for example, lap 5 with a reported total of 0 shows "5 / 5".
 */
using System;
using GameReaderCommon;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.Behaviors.StringText.Imp;

public class LapNumberTotalLap : StringBehaviorBase
{
    public LapNumberTotalLap() : base("Telemetry", "Lap number / total laps", "- / -",
        data => $"{data.NewData.CurrentLap} / {Math.Max(data.NewData.TotalLaps, data.NewData.CurrentLap)}")
    {
    }

    public override string GetDesignerText()
    {
        return "10 / 20";
    }
}
