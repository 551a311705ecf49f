using System.ComponentModel;

namespace SimHub.Plugins.Motion.Outputs.YawVR
{
    /// <summary>
    /// One shared change notice per YawVRStatus property, so raising a change allocates nothing.
    /// </summary>
    internal static class PropertyChangedEventArgsCache
    {
        /// <summary>
        /// Each string must equal the YawVRStatus property name exactly, because bindings match
        /// changes by name. Renaming a property without updating its entry here makes its updates
        /// go unseen. One instance can serve every raise because PropertyChangedEventArgs only
        /// exposes a read-only PropertyName.
        /// </summary>
        public static readonly PropertyChangedEventArgs BatteryPercent = new PropertyChangedEventArgs("BatteryPercent");
        public static readonly PropertyChangedEventArgs HasVibration = new PropertyChangedEventArgs("HasVibration");
        public static readonly PropertyChangedEventArgs HasYawLimit = new PropertyChangedEventArgs("HasYawLimit");
        public static readonly PropertyChangedEventArgs MaxTemp = new PropertyChangedEventArgs("MaxTemp");
        public static readonly PropertyChangedEventArgs PitchLimitB = new PropertyChangedEventArgs("PitchLimitB");
        public static readonly PropertyChangedEventArgs PitchLimitF = new PropertyChangedEventArgs("PitchLimitF");
        public static readonly PropertyChangedEventArgs Power = new PropertyChangedEventArgs("Power");
        public static readonly PropertyChangedEventArgs PrevTrackerYawContinuous = new PropertyChangedEventArgs("PrevTrackerYawContinuous");
        public static readonly PropertyChangedEventArgs RollLimit = new PropertyChangedEventArgs("RollLimit");
        public static readonly PropertyChangedEventArgs TrackerBattery = new PropertyChangedEventArgs("TrackerBattery");
        public static readonly PropertyChangedEventArgs TrackerPitch = new PropertyChangedEventArgs("TrackerPitch");
        public static readonly PropertyChangedEventArgs TrackerRoll = new PropertyChangedEventArgs("TrackerRoll");
        public static readonly PropertyChangedEventArgs TrackerYaw = new PropertyChangedEventArgs("TrackerYaw");
        public static readonly PropertyChangedEventArgs TrackerYawContinuous = new PropertyChangedEventArgs("TrackerYawContinuous");
        public static readonly PropertyChangedEventArgs VibrationLimit = new PropertyChangedEventArgs("VibrationLimit");
        public static readonly PropertyChangedEventArgs YawDevice = new PropertyChangedEventArgs("YawDevice");
        public static readonly PropertyChangedEventArgs YawLimit = new PropertyChangedEventArgs("YawLimit");
        public static readonly PropertyChangedEventArgs YawOffset = new PropertyChangedEventArgs("YawOffset");
        public static readonly PropertyChangedEventArgs YawReturn = new PropertyChangedEventArgs("YawReturn");
    }
}
