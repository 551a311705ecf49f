/*
 * Enables its content for a fixed window after the car is started. IsActive holds while a game is
 * running and the current time is earlier than CarStartedTime plus Duration milliseconds.
 */
using Newtonsoft.Json;
using SimHub.Plugins.DataPlugins.RGBDriver.LedsContainers.Attributes;
using SimHub.Plugins.DataPlugins.RGBDriver.LedsContainers.Base;
using SimHub.Plugins.DataPlugins.RGBDriverCommon;
using System;
using System.Windows.Controls;
using SimHub.Plugins.DataPlugins.RGBDriver.UI.Group;

namespace SimHub.Plugins.DataPlugins.RGBDriver.LedsContainers.Groups
{
    [ContainerMetadata(80, "After the car is started", "Enable content for a defined time after the car is started", groupPath: "Conditional groups - Game status", enableAdditionnalGroupEditor: true)]
    public class GameCarStatedGroupContainer : ConditionnalGroupContainer
    {
        protected override bool IsActive(LedsGameData data)
        {
            if (data.GameRunning)
            {
                // The current time is the last frame time when available, otherwise the wall
                // clock. For example, with Duration 1000, a car started at time T keeps the group
                // on until just before T + 1 s, because the comparison is strict.
                if (data.CarStartedTime.AddMilliseconds(Duration) > (PluginManager.Instance?.LastData?.FrameTime ?? System.DateTime.Now))
                {
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Milliseconds the group stays on after the car starts.
        /// </summary>
        private int _duration = 1000;
        public int Duration
        {
            get => _duration;
            set
            {
                if (_duration != value)
                {
                    _duration = value;
                    RaisePropertyChanged(nameof(Duration));
                }
            }
        }
        [JsonIgnore()]
        public override Control AdditionnalGroupEditor => new CarStartedGroup();
    }
}
