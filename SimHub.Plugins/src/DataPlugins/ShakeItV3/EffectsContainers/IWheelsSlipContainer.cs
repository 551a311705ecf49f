using GameReaderCommon;
using GameReaderCommon.Feedback;

namespace SimHub.Plugins.DataPlugins.ShakeItV3.EffectsContainers
{
    /// <summary>
    /// What the wheel slip effect reads from its container: slip or lock, whether the pedals let
    /// it play, and which RPM/speed algorithm to use.
    /// </summary>
    public interface IWheelsSlipContainer
    {
        bool IsLock { get; }

        bool UseLegacyIracingAlgorythm { get; }

        bool IsAllowed(GameData data, FeedbackCapabilities caps);
    }
}
