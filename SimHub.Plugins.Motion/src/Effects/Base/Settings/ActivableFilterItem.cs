using SimHub.Plugins.Motion.Contracts;

namespace SimHub.Plugins.Motion.Effects.Base.Settings
{
    /// <summary>
    /// One filter an effect offers to switch on or off (washout, noise filter, response curve), with its display name.
    /// Written from its callers (MotionEffectSettingsBase.AvailableFilters, Yaw6DofsEffectSettings).
    /// </summary>
    public class ActivableFilterItem
    {
        public IActivableFilter Filter { get; set; }
        public string Name { get; set; }
    }
}
