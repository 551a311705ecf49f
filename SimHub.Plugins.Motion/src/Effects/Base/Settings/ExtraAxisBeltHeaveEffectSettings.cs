namespace SimHub.Plugins.Motion.Effects.Base.Settings
{
    /// <summary>
    /// Settings for an extra axis belt heave effect.
    /// </summary>
    public class ExtraAxisBeltHeaveEffectSettings : BeltSymmetricalEffectSettings
    {

    }
}
