/*
 * Ways a button press is transformed, from momentary and latching conversions to timed presses,
 * single edges and inversion. Each member carries a LocDescription with a localization key and
 * English text for display, so adding a member needs both.
 */
using WelraLix;

namespace SimHub.Plugins.OutputPlugins.ControlRemapper.Models
{
    public enum PressType
    {
        /// <summary>
        /// During is 0, so a PressType that was never set is During.
        /// </summary>
        [LocDescription("PressType_During", "No transformation")]
        During = 0,

        /// <summary>
        /// Members after During count up from 1, so MomentaryToLatchingGroup4 is 13; inserting a
        /// member renumbers every one that follows.
        /// </summary>
        [LocDescription("PressType_ShortPress", "Short press")]
        ShortPress,

        [LocDescription("PressType_LongPress", "Long press")]
        LongPress,

        [LocDescription("PressType_LatchingToMomentary", "Latching to momentary")]
        LatchingToMomentary,

        [LocDescription("PressType_MomentaryToLatching", "Momentary to latching")]
        MomentaryToLatching,

        [LocDescription("PressType_Pressed", "When pressed")]
        Pressed,

        [LocDescription("PressType_Released", "When released")]
        Released,

        [LocDescription("PressType_Inverted", "Inverted")]
        Inverted,

        [LocDescription("PressType_HoldToPress", "Hold to press (delayed)")]
        HoldToPress,

        [LocDescription("PressType_HoldToLatching", "Hold to latching (delayed)")]
        HoldToLatching,

        /// <summary>
        /// The four group members differ only in group number, 1 to 4, and hold values 10 to 13.
        /// </summary>
        [LocDescription("PressType_MomentaryToLatching", "Momentary to latching group (1)")]
        MomentaryToLatchingGroup1,

        [LocDescription("PressType_MomentaryToLatching", "Momentary to latching group (2)")]
        MomentaryToLatchingGroup2,

        [LocDescription("PressType_MomentaryToLatching", "Momentary to latching group (3)")]
        MomentaryToLatchingGroup3,

        [LocDescription("PressType_MomentaryToLatching", "Momentary to latching group (4)")]
        MomentaryToLatchingGroup4
    }
}
