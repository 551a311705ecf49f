using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Newtonsoft.Json;
using SimHub.Plugins.Motion.Geometry;
using SimHub.Plugins.Motion.Models;
using SimHub.Plugins.Motion.MotionCompensation._6DofData;

namespace SimHub.Plugins.Motion.MotionCompensation
{
    /// <summary>
    /// Describes a motion compensation method
    /// </summary>
    /// <typeparam name="TSettings">Type from MotionCompensationSettingsBase</typeparam>
    public abstract class MotionCompensationBase<TSettings> : IMotionCompensation<TSettings>, IMotionCompensation, INotifyPropertyChanged where TSettings : MotionCompensationSettingsBase, new()
    {
        private bool failed;

        private bool configurationOK;

        /// <summary>
        /// Settings always exist from construction and are never replaced, since the property has
        /// no setter.
        /// </summary>
        protected MotionCompensationBase()
        {
            Settings = new TSettings();
        }

        /// <summary>
        /// A settings object that holds all the configuration needed by the motion compensation method.
        /// </summary>
        public TSettings Settings { get; }

        /// <summary>
        /// Exposes the settings through the non-generic base type for callers that do not know
        /// TSettings.
        /// </summary>
        public MotionCompensationSettingsBase SettingsBase => Settings;

        /// <summary>
        /// If a change has been detected or not.
        /// </summary>
        [JsonIgnore]
        public bool Failed
        {
            get
            {
                return failed;
            }
            set
            {
                if (failed != value)
                {
                    failed = value;
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// The configuration of the motion compensation method can't be used, something is missing
        /// </summary>
        [JsonIgnore]
        public bool ConfigurationOK { get => configurationOK;
            set
            {
                if (configurationOK != value)
                {
                    configurationOK = value;
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Execute the computation of our motion compensation
        /// </summary>
        /// <param name="conpositeGeometryResult">Composite geometry results</param>
        /// <param name="sixDofsMotionCompensationSettings">6DoF settings for the primary seat</param>
        /// <param name="secondarySixDofsMotionCompensationSettings">6DoF settings for a possible secondary seat</param>
        /// <param name="isGoingToZero">If going to 0</param>
        /// <param name="continousYaw">Continuous yaw mode</param>
        public abstract void Update(CompositeGeometryResult conpositeGeometryResult,
            SixDofsMotionCompensationSettings sixDofsMotionCompensationSettings,
            SixDofsMotionCompensationSettings secondarySixDofsMotionCompensationSettings,
            MotionCompensationFilterSettings MotionCompensationFilterSettings,
            MotionCompensationOverride motionCompensationOverride,
            SensorValues sensorValues,
            bool isGoingToZero,
            bool continousYaw
            );

        /// <summary>
        /// Called to allocate or release the method's resources; the flag says whether motion
        /// compensation is active overall.
        /// </summary>
        public abstract void Allocate(bool globalActivation);

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }

    /// <summary>
    /// Base component for creating new methods of motion compensation
    /// Each method has its own type of settings.
    /// </summary>
    public class MotionCompensationSettingsBase
    {
        /// <summary>
        /// Is the motion compensation active or not
        /// </summary>
        public bool IsEnabled { get; set; } = true;

        /// <summary>
        /// A 6DoF settings object defined in a MotionCompensationManager
        /// </summary>
        public SixDofsMotionCompensationSettings MotionCompensationSettings { get; internal set; }
    }
}
