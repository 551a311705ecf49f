/*
 * Gives access to a SwayHelper through a read-only property.
 */
using SimHub.Plugins.Motion.Effects.Base.Settings;

namespace SimHub.Plugins.Motion.Effects.Implementations.Helpers;

public interface ISwayEffect
{
    SwayHelper SwayHelper { get; }
}
