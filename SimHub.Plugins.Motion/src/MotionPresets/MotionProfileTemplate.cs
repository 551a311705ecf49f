using System;
using Simhub.Plugins.Motion.Settings;
using SimHub.Motion;

namespace SimHub.Plugins.Motion.MotionPresets
{
    /// <summary>
    /// A motion profile shipped with a hardware preset (Profiles/&lt;game family&gt;/&lt;template id&gt;/), in its latest version.
    /// Written from its callers (MotionHardwarePresetsProvider, MotionDevice, MotionEffectsProfile, MotionProfileTemplatePicker).
    /// </summary>
    public class MotionProfileTemplate
    {
        public Guid TemplateId { get; set; }
        public int Version { get; set; }
        public string SourcePreset { get; set; }
        public MotionEffectsProfile Profile { get; set; }
        public int SortOrder { get; set; }

        /// <summary>
        /// Joins the template's profile to the device (as a loaded profile is) so that its effects know the current platform;
        /// false, logged, when there is no profile or the profile refuses the device.
        /// </summary>
        public bool TryInitialize(MotionDevice device)
        {
            if (Profile == null || device == null) return false;
            try
            {
                Profile.Settings = device;
                Profile.UpdateCurrentPlatform(device);
                return true;
            }
            catch (Exception ex)
            {
                MotionLogging.Current.Warn($"Motion profile template {TemplateId:D} could not be initialized: {ex.Message}");
                return false;
            }
        }
    }
}
