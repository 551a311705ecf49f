using System;
using System.Collections.Generic;
using SimHub.Plugins.DataPlugins.ShakeItV3.Effects;
using SimHub.Plugins.DataPlugins.ShakeItV3.EffectsContainers;
using SimHub.Plugins.DataPlugins.ShakeItV3.Settings.Audio.Core;
using SimHub.Plugins.DataPlugins.ShakeItV3.Settings.Common;

namespace SimHub.Plugins.DataPlugins.ShakeItV3.Outputs.Audio.Renderers
{
    /// <summary>
    /// Turns one effect of a container into what an output plays: updated once a frame, then read.
    /// </summary>
    public interface IAudioRenderer
    {
        EffectBase Effect { get; }

        EffectsContainerBase Container { get; }

        bool IsPreemptive { get; }

        float GetCurrentGain();

        void Update(DateTime refTime);

        IFModChannel CreateChannel(FModOutput fModOutput, EffectOutput effectOutput, EffectToChannelsMap effectToChannelsMap);
    }

    /// <summary>
    /// A renderer that plays a tone of a frequency.
    /// </summary>
    public interface IToneRenderer : IAudioRenderer
    {
        float GetCurrentFrequency();

        int GetCurrentDelay();
    }

    /// <summary>
    /// A renderer that plays a sound bank event with parameters and a pitch.
    /// </summary>
    public interface IBankRenderer : IAudioRenderer
    {
        Dictionary<string, float> GetParameters();

        string GetBankName();

        float GetPitch();
    }
}
