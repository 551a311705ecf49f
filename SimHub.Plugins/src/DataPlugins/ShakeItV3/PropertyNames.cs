using System.ComponentModel;

namespace SimHub.Plugins.DataPlugins.ShakeItV3
{
    /// <summary>
    /// Change notification arguments of the ShakeIt settings' properties, built once and shared.
    /// </summary>
    internal static class PropertyNames
    {
        /// <summary>
        /// Each field's name is the property name it announces, through nameof, so renaming a field
        /// alone changes the name that listeners receive. One shared instance per name avoids
        /// building new arguments on every change.
        /// </summary>
        public static readonly PropertyChangedEventArgs AutoCalibrationRatio = new PropertyChangedEventArgs(nameof(AutoCalibrationRatio));
        public static readonly PropertyChangedEventArgs Decrement = new PropertyChangedEventArgs(nameof(Decrement));
        public static readonly PropertyChangedEventArgs EffectiveGlobalGain = new PropertyChangedEventArgs(nameof(EffectiveGlobalGain));
        public static readonly PropertyChangedEventArgs Engine = new PropertyChangedEventArgs(nameof(Engine));
        public static readonly PropertyChangedEventArgs ExportPropertyDirty = new PropertyChangedEventArgs(nameof(ExportPropertyDirty));
        public static readonly PropertyChangedEventArgs GlobalGain = new PropertyChangedEventArgs(nameof(GlobalGain));
        public static readonly PropertyChangedEventArgs IncludeOutputSettingsInProfile = new PropertyChangedEventArgs(nameof(IncludeOutputSettingsInProfile));
        public static readonly PropertyChangedEventArgs Increment = new PropertyChangedEventArgs(nameof(Increment));
        public static readonly PropertyChangedEventArgs OutputManager = new PropertyChangedEventArgs(nameof(OutputManager));
        public static readonly PropertyChangedEventArgs Randomization = new PropertyChangedEventArgs(nameof(Randomization));
        public static readonly PropertyChangedEventArgs ResetCalibration = new PropertyChangedEventArgs(nameof(ResetCalibration));
        public static readonly PropertyChangedEventArgs ToggleMute = new PropertyChangedEventArgs(nameof(ToggleMute));
        public static readonly PropertyChangedEventArgs UnmuteEffectsAfterSimhubRestart = new PropertyChangedEventArgs(nameof(UnmuteEffectsAfterSimhubRestart));
        public static readonly PropertyChangedEventArgs UseProfileGain = new PropertyChangedEventArgs(nameof(UseProfileGain));
        public static readonly PropertyChangedEventArgs ChannelCount = new PropertyChangedEventArgs(nameof(ChannelCount));
        public static readonly PropertyChangedEventArgs Connected = new PropertyChangedEventArgs(nameof(Connected));
        public static readonly PropertyChangedEventArgs ErrorMessage = new PropertyChangedEventArgs(nameof(ErrorMessage));
        public static readonly PropertyChangedEventArgs Inverted = new PropertyChangedEventArgs(nameof(Inverted));
        public static readonly PropertyChangedEventArgs IsInverted = new PropertyChangedEventArgs(nameof(IsInverted));
        public static readonly PropertyChangedEventArgs MaxChannels = new PropertyChangedEventArgs(nameof(MaxChannels));
        public static readonly PropertyChangedEventArgs MinimumForce = new PropertyChangedEventArgs(nameof(MinimumForce));
        public static readonly PropertyChangedEventArgs Threshold = new PropertyChangedEventArgs(nameof(Threshold));
        public static readonly PropertyChangedEventArgs Value = new PropertyChangedEventArgs(nameof(Value));
        public static readonly PropertyChangedEventArgs WindAllocated = new PropertyChangedEventArgs(nameof(WindAllocated));
    }
}
