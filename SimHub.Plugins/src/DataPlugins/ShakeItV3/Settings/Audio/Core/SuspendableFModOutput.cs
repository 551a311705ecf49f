/*
 * Wraps an FModOutput and frees it while nothing plays. Each UpdateOutput refreshes an idle
 * timestamp whenever any mapped effect output is above zero. Outside a race, once idle longer than
 * DelayProvider seconds, it releases the output and channel tester and sets Settings.IsIdling. The
 * next active or in-race call allocates a fresh output, rebinds the channel tester to it and
 * forwards the update. A settings mode change makes RequireRebuild report true.
 */
using SimHub.Plugins.DataPlugins.ShakeItV3.Outputs;
using SimHub.Plugins.DataPlugins.ShakeItV3.Settings.Common;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SimHub.Plugins.DataPlugins.ShakeItV3.Settings.Audio.Core
{
    //proxy-ish object, which manages FModOutput allocation via IDLE Delay
    public class SuspendableFModOutput : IDisposable , IOutput
    {
        FModOutput FModOutput;
        FModChannelTester channelTester;
        DateTime idleSince;
        bool requireRebuild;

        public SuspendableFModOutput(AudioChannelSettings settings,Func<int> delayProvider) 
        {
            Settings = settings;
            DelayProvider = delayProvider;
            channelTester=new FModChannelTester(this,settings.GlobalChannelsSettingsEx);
            AllocateOutput();
            settings.ModeChanged+=Output_ModeChanged;
        }

        private void Output_ModeChanged(object sender, EventArgs e)
        {
            requireRebuild = true;
        }

        public DateTime? LastErrorDate => FModOutput?.LastErrorDate;
        public AudioChannelSettings Settings { get;}
        public Func<int> DelayProvider { get; }

        #region Dispose

        public void Dispose()
        {
            // Also clears the connection, error and idle flags on Settings, so the UI stops
            // showing this output's state.
            channelTester?.Dispose();
            channelTester = null;
            FModOutput?.Dispose();
            FModOutput = null;
            Settings.ModeChanged -= Output_ModeChanged;
            Settings.IsConnected = false;
            Settings.IsError = false;
            Settings.IsIdling = false;
        }
        #endregion

        public bool RequireRebuild()
        {
            if (requireRebuild) return true;
            // While the output is released this reports false unless a mode change was seen.
            return FModOutput?.RequireRebuild()??false;
        }

        public virtual void Restore()
        {
            // Restarts the idle timer, postponing a release by a full delay.
            idleSince = DateTime.UtcNow;
        }

        #region Allocation

        void AllocateOutput()
        {
            // Makes allocation idempotent, so UpdateOutput can call it on every update.
            if (FModOutput != null) return;
            FModOutput = new FModOutput(Settings, false);    
            // The tester is rebound to each new output's FMOD system, since the old one is gone
            // after a release.
            channelTester.InitOutput(FModOutput, FModOutput.GetSystem());
            idleSince = DateTime.UtcNow;
        }

        void ReleaseOutput()
        {
            // The tester is released before the output it uses is disposed.
            channelTester?.Release();
            FModOutput?.Dispose();
            FModOutput = null;
        }
        #endregion

        #region Outputs
        public void UpdateOutput(bool gameinrace, double globalGain, List<KeyValuePair<EffectOutput, EffectToChannelsMap>> mappings)
        {
            if (mappings.Any(i => i.Key.Effect.LastOutput > 0))
            {
                idleSince = DateTime.UtcNow;
            }

            if (!gameinrace)
            {
                // Example: with a delay of 30 and 31 idle seconds the output is released. In a
                // race it is never released.
                if ((DateTime.UtcNow - idleSince).TotalSeconds > DelayProvider())
                {
                    ReleaseOutput();
                    Settings.IsIdling = true;
                    return;
                }
            }

            // After a release, AllocateOutput builds a new output here before the update is
            // forwarded.
            Settings.IsIdling = false;
            AllocateOutput();
            FModOutput.UpdateOutput(gameinrace, globalGain, mappings);
        }
        #endregion
    }

}
