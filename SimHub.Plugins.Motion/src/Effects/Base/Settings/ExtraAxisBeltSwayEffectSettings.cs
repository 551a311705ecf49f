namespace SimHub.Plugins.Motion.Effects.Base.Settings
{
    /// <summary>
    /// Settings for an extra axis belt sway effect.
    /// </summary>
    public class ExtraAxisBeltSwayEffectSettings : BeltSymmetricalEffectSettings
    {
    }
}
