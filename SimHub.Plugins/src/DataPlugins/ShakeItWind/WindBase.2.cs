/*
 * Drives wind output each data frame. It picks the static or the dynamic effect of the current
 * profile, updates only that one, merges both effects' channels into the plugin-wide OutputStatus,
 * and hands off to subclasses to send to or close devices. Init must run first: it creates the 100
 * ms DispatcherTimer that refreshes displayed output. It also hooks the game-state and
 * session-restart events, which clear the dynamic effect's learned top speed. DataUpdate runs the
 * timer while output is live, and stops it, resets outputs and closes devices otherwise; End
 * detaches the timer.
 */
using System;
using System.Linq;
using System.Windows.Threading;
using GameReaderCommon;
using SimHub.Plugins.DataPlugins.ShakeItWind.Settings;
using SimHub.Plugins.OutputPlugins.SerialDash;

namespace SimHub.Plugins.DataPlugins.ShakeItWind
{
    public abstract class WindBase<TOutput>
        where TOutput : IWindOutput, new()
    {
        protected abstract void SendToDevices();
        protected abstract void CloseDevices();
        /// <summary>
        /// True when the last DataUpdate chose dynamic wind; GetCurrentSetting reads it.
        /// </summary>
        private bool lastMode;

        /// <summary>
        /// Only the active effect reads game data; the idle one is marked inactive and has its
        /// OutputStatus reset.
        /// </summary>
        private static void UpdateEffects(GameData gameData, IWindSettings activeEffect,
            IWindSettings idleEffect)
        {
            activeEffect.Update(gameData);
            activeEffect.IsActive = true;
            idleEffect.IsActive = false;
            idleEffect.OutputStatus.Reset();
        }

        public DispatcherTimer StatusUpdateTimer { get; private set; }
        public WindSettings<TOutput> Settings { get; protected set; }

        public void DataUpdate(PluginManager pluginManager, ref GameData data)
        {
            var gameData = data;
            var profile = Settings.CurrentProfile;
            if (profile != null && Settings.IsEnabled)
            {
                // A paused game counts as not racing, so static wind takes over while paused.
                var isInRace = data.GameRunning && data.GamePaused == false;

                // Static is used outside a race, or in a race when dynamic is disabled and static
                // has EnableInRace. Dynamic is used in every other case, including dynamic
                // disabled with EnableInRace off, which gives zero output.
                if ((isInRace == false)
                    || (isInRace && profile.DynamicWindSettings.IsEnabled == false &&
                        profile.StaticWindSettings.EnableInRace))
                {
                    UpdateEffects(gameData, profile.StaticWindSettings, profile.DynamicWindSettings);
                    lastMode = false;
                }
                else
                {
                    UpdateEffects(gameData, profile.DynamicWindSettings, profile.StaticWindSettings);
                    lastMode = true;
                }

                // Merging follows the effect update and precedes SendToDevices, so devices get
                // this frame's values.
                ExtractGlobalOutput(profile);
                SendToDevices();
                if (!StatusUpdateTimer.IsEnabled)
                {
                    StatusUpdateTimer.Start();
                }
            }
            else
            {
                lastMode = false;
                ResetAllOutputs(profile);
                CloseDevices();
                if (StatusUpdateTimer.IsEnabled)
                {
                    StatusUpdateTimer.Stop();
                }
            }
        }

        /// <summary>
        /// A null profile still resets the plugin-wide output.
        /// </summary>
        private void ResetAllOutputs(WindProfile<TOutput> profile)
        {
            if (profile != null)
            {
                profile.DynamicWindSettings.OutputStatus.Reset();
                profile.StaticWindSettings.OutputStatus.Reset();
                profile.StaticWindSettings.IsActive = false;
                profile.DynamicWindSettings.IsActive = false;
            }
            Settings.OutputStatus.Reset();
            Settings.OutputStatus.Reset();
        }

        public void End(PluginManager pluginManager)
        {
            StatusUpdateTimer.Tick -= StatusUpdateTimer_Tick;
            StatusUpdateTimer.Stop();
        }

        private void ExtractGlobalOutput(WindProfile<TOutput> profile)
        {
            // Each channel takes the larger of the static and dynamic values.
            Settings.OutputStatus.Left = Math.Max(profile.StaticWindSettings.OutputStatus.Left,
                profile.DynamicWindSettings.OutputStatus.Left);
            Settings.OutputStatus.Right = Math.Max(profile.StaticWindSettings.OutputStatus.Right,
                profile.DynamicWindSettings.OutputStatus.Right);
            Settings.OutputStatus.Center = Math.Max(profile.StaticWindSettings.OutputStatus.Center,
                profile.DynamicWindSettings.OutputStatus.Center);
        }

        /// <summary>
        /// Needs CurrentProfile to be non-null, and reflects the choice made by the latest
        /// DataUpdate.
        /// </summary>
        protected IWindSettings GetCurrentSetting()
        {
            var current = lastMode
                ? (IWindSettings) Settings.CurrentProfile.DynamicWindSettings
                : Settings.CurrentProfile.StaticWindSettings;
            return current;
        }
        private void UpdateDisplayStatus()
        {
            var profile = Settings.CurrentProfile;
            profile?.StaticWindSettings.OutputStatus.UpdateDisplay();
            profile?.DynamicWindSettings.OutputStatus.UpdateDisplay();
            Settings.OutputStatus.UpdateDisplay();
        }

        public virtual void Init(PluginManager pluginManager)
        {
            pluginManager.GameStateChanged += (x, y) => ResetData();
            pluginManager.SessionRestart += x => ResetData();
            StatusUpdateTimer = new DispatcherTimer();
            // The display refreshes ten times a second, separate from the data rate, on the
            // dispatcher thread.
            StatusUpdateTimer.Interval = TimeSpan.FromMilliseconds(100);
            StatusUpdateTimer.Tick += StatusUpdateTimer_Tick;
        }

        private void ResetData()
        {
            var profile = Settings.CurrentProfile;
            profile?.DynamicWindSettings.ResetData();
        }

        private void StatusUpdateTimer_Tick(object sender, EventArgs e)
        {
            UpdateDisplayStatus();
        }
    }
}
