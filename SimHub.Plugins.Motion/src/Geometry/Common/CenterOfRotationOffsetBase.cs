/*
 * Holds a center-of-rotation offset on three axes (top, right, front) as doubles that can be
 * serialized. Virtual getters return the stored values unchanged, so subclasses can decide which
 * offset applies.
 */
using Newtonsoft.Json;
using PropertyChanged;
using System.ComponentModel;

namespace SimHub.Plugins.Motion.Geometry.Common
{
    public class CenterOfRotationOffsetBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// IgnoreAndPopulate leaves a zero offset out when writing JSON, and uses the default when
        /// the member is missing on read.
        /// </summary>
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.IgnoreAndPopulate)]
        public double CenterOfRotationTopOffset { get; set; }

        [JsonProperty(DefaultValueHandling = DefaultValueHandling.IgnoreAndPopulate)]
        public double CenterOfRotationRightOffset { get; set; }

        [JsonProperty(DefaultValueHandling = DefaultValueHandling.IgnoreAndPopulate)]
        public double CenterOfRotationFrontOffset { get; set; }

        public virtual double GetEffectiveCenterOfRotationRightOffset() => CenterOfRotationRightOffset;
        public virtual double GetEffectiveCenterOfRotationFrontOffset() => CenterOfRotationFrontOffset;
        public virtual double GetEffectiveCenterOfRotationTopOffset() => CenterOfRotationTopOffset;
    }
}
