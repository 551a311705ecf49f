/*
 * Describes an automatic motion with axes, enabled and sequential flags, a duration, and SetState
 * taking a time, a MotionState and a device.
 */
using System.ComponentModel;
using Newtonsoft.Json;

using Simhub.Plugins.Motion.Settings;

namespace SimHub.Plugins.Motion.Models
{
    public interface IAutoMotion :
        INotifyPropertyChanged
    {
        bool Sequential { get; set; }

        /// <summary>
        /// Newtonsoft skips this property when reading or writing JSON.
        /// </summary>
        [JsonIgnore]
        AutoMotionStateSettings AutoMotionStateSettings { get; set; }

        MotionAxis[] Axis { get; }

        bool Enabled { get; set; }

        double GetDuration();

        void SetState(double time, MotionState res, MotionDevice device);
    }
}
