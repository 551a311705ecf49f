/*
 * Names what a positive actuator command does, for display. Each member carries a localization key
 * and an English fallback text; None has an empty fallback, so it shows nothing unless localized.
 */
using WelraLix;

namespace SimHub.Plugins.Motion.Outputs.ActuatorOrdering
{
    public enum ActuatorPositiveVerb
    {
        [LocDescription("ActuatorPositiveVerb_None", "")]
        None,
        [LocDescription("ActuatorPositiveVerb_Up", "Move up")]
        Up,
        [LocDescription("ActuatorPositiveVerb_Right", "Move right")]
        Right,
        [LocDescription("ActuatorPositiveVerb_Forward", "Move forward")]
        Forward,
        [LocDescription("ActuatorPositiveVerb_BeltPull", "Pull belt")]
        BeltPull,
        [LocDescription("ActuatorPositiveVerb_AirFlow", "Increase airflow")]
        AirFlow
    }
}
