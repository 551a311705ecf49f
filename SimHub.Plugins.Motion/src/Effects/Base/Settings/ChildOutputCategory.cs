/*
 * Child output categories: heave, surge, pitch, roll and belt tensioner, some dedicated.
 */
namespace SimHub.Plugins.Motion.Effects.Base.Settings;

public enum ChildOutputCategory
{
    Heave,
    DedicatedSurge,
    BeltTensionner,
    Pitch,
    Surge,
    DedicatedSurgeSecondary,
    DecicatedHeave,
    DedicatedPitch,
    DedicatedRoll
}
