/*
 * JSON model of the /World response: level name, main-menu flag, in-game date and time as text,
 * time factor, base coordinates and weather values.
 */
using System;

namespace GSIReader.Fernbus.Models.CurrentVehicle
{
    public class World
    {
        public string LevelName { get; set; }
        public bool IsInMainMenu { get; set; }
        /// <summary>
        /// Kept as the raw string the server sends; no date parsing happens here.
        /// </summary>
        public string DateTime { get; set; }
        public bool NightLightEnabled { get; set; }
        public double TimeFactor { get; set; }
        public double BaseLatitude { get; set; }
        public double BaseLongitude { get; set; }
        public double Temperature { get; set; }
        public double Wetness { get; set; }
        public double RainIntensity { get; set; }
        public double SnowIntensity { get; set; }
        public double SnowPack { get; set; }
        public double CloudIntensity { get; set; }
        public double NebularIntensity { get; set; }
        public double WindIntensity { get; set; }
    }
}
