/*
 * Holds per-fan wind settings: a left, a center and a right fan, each with its own MaxPercent.
 * AllFans exposes only the fans whose input axis the owning geometry reports.
 */
namespace SimHub.Plugins.Motion.Geometry.ExtraAxis.Wind
{
    using Models;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows.Media;

    public class WindFanSettings
    {
        public WindFanSettings(string name)
        {
            this.Name = name;
        }
        /// <summary>
        /// Defaults to 100, which leaves the input unscaled in NormalizeWind.
        /// </summary>
        public int MaxPercent { get; set; } = 100;

        /// <summary>
        /// Display name set only by the constructor and kept out of JSON.
        /// </summary>
        [JsonIgnore]
        public string Name { get; }
    }

    public class WindAxisSettings : GeometrySettingsBase
    {

        [JsonIgnore]
        public IEnumerable<WindFanSettings> AllFans
        {
            get
            {

                // Relies on Geometry being set. The fans are yielded lazily in left, center, right
                // order, and each enumeration queries the geometry again.
                var motionAxis = this.Geometry.GetInputMotionAxis(includeConversions: true, includeDirects: true);

                if (motionAxis.Contains(MotionAxis.ExtraWindLeftPercent))
                    yield return Left;

                if (motionAxis.Contains(MotionAxis.ExtraWindCenterPercent))
                    yield return Center;

                if (motionAxis.Contains(MotionAxis.ExtraWindRightPercent))
                    yield return Right;

            }
        }

        public WindFanSettings Left { get; }
            = new WindFanSettings("Left");

        public WindFanSettings Center { get; }
            = new WindFanSettings("Center");

        public WindFanSettings Right { get; }
            = new WindFanSettings("Right");
    }
}
