/*
 * Two engine generator choices, each tagged with a LocDescription key and display text.
 */
using WelraLix;

namespace SimHub.Plugins.Motion.Effects.Base.Settings;

public enum EngineEffectShape
{
    [LocDescription("EngineEffectShape_Legacy", "Legacy generator")]
    Legacy,

    [LocDescription("EngineEffectShape_Version2", "Generator V2")]
    Version2
}
