/*
 * Field-only data holders. EliteDangerousTelemetry is filled by reflection over its public fields,
 * and each double is matched by field name both to a pointer chain in the reader and to a
 * multiplier key in the manager. Renaming a field, or turning it into a property, therefore breaks
 * both matches.
 */
using System;

namespace GSIReader.EliteDangerous
{
    public class EliteDangerousTelemetry
    {
        public double Speed;
        public double Sway;
        public double Heave;
        public double Surge;
        public double Pitch;
        public double Roll;
        public double Yaw;

        public double SRV_Speed;
        public double SRV_Roll;
        public double SRV_Pitch;
        public double SRV_Surge;
        public double SRV_Sway;
        public double SRV_Yaw;
        public double SRV_Heave;

        public TimeSpan CapturedAt;

        public bool ShipAlive;
        public bool SRVAlive;
    }

    public class EliteDangerousActiveTelemetry
    {
        public double Speed;
        public double Sway;
        public double Heave;
        public double Surge;
        public double Pitch;
        public double Roll;
        public double Yaw;

        public bool IsSRV { get; internal set; }
    }
}
