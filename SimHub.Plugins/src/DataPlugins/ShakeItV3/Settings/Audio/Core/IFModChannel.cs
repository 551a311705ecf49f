/*
 * Contract for a disposable channel that reports whether it is preemptive, takes an update flag,
 * says when it needs rebuilding and refreshes its renderer against a reference time.
 */
using System;

namespace SimHub.Plugins.DataPlugins.ShakeItV3.Settings.Audio.Core
{
    public interface IFModChannel : IDisposable
    {
        bool IsPreemptive { get; }

        void Update(bool hasPrehemptiveChannel);

        bool RequireRebuild();

        void UpdateRenderer(DateTime refTime);
    }
}
