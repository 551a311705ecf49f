/*
 * Effect settings exposing a read-only WashoutSettings object.
 */
using SimHub.Plugins.Motion.Effects.Base.Settings;

namespace SimHub.Plugins.Motion.Contracts
{
    public interface IWashoutEffectSettings : IMotionEffectSettings
    {
        WashoutSettings WashoutSettings { get; }
    }
}
