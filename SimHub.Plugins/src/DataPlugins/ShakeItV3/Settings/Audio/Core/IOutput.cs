using System;
using System.Collections.Generic;
using SimHub.Plugins.DataPlugins.ShakeItV3.Outputs;
using SimHub.Plugins.DataPlugins.ShakeItV3.Settings.Common;

namespace SimHub.Plugins.DataPlugins.ShakeItV3.Settings.Audio.Core
{
    /// <summary>
    /// An open output: it receives the effects routed to it, reports its last error and whether it
    /// must be recreated, and can be woken from idling.
    /// </summary>
    public interface IOutput : IDisposable
    {
        bool RequireRebuild();

        void Restore();

        DateTime? LastErrorDate { get; }

        void UpdateOutput(bool gameinrace, double globalGain, List<KeyValuePair<EffectOutput, EffectToChannelsMap>> mappings);
    }
}
