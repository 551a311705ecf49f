using System;

namespace SimHub.Plugins.DataPlugins.ShakeItV3.Settings.Audio.Core
{
    /// <summary>
    /// An output that reports how many channels it can drive and whether it must be recreated.
    /// </summary>
    public interface IOutput : IDisposable
    {
        int GetEffectiveChannelsCount();

        bool RequireRebuild();
    }
}
