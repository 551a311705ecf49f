/*
 * Holds the saved settings of one effect output: whether it is enabled, its output value, whether
 * it is reversed, and the MotionTarget and ChildOutputCategory pair that identifies it.
 * ChildOuputSettingsStore finds or creates these entries, links them to live ChildOutput objects
 * and listens to their change events. JSON keeps the identifying pair, the enabled flag and the
 * value. It writes reversal and migration warning only when they are true and never writes the
 * runtime links.
 */
using Newtonsoft.Json;
using PropertyChanged;
using SimHub.Plugins.Motion.Models;
using System.ComponentModel;

namespace SimHub.Plugins.Motion.Effects.Base.Settings
{
    [AddINotifyPropertyChangedInterface]
    public class ChildOuputSettings : INotifyPropertyChanged
    {
        public ChildOuputSettings(MotionTarget motionTarget, ChildOutputCategory childOutputCategory)
        {
            this.MotionTarget = motionTarget;
            this.ChildOutputCategory = childOutputCategory;
        }


        /// <summary>
        /// Used by Json.NET when loading; MotionTarget and ChildOutputCategory are then filled
        /// through their private setters because they are marked JsonProperty.
        /// </summary>
        [JsonConstructor]
        private ChildOuputSettings()
        {
        }


        public event PropertyChangedEventHandler PropertyChanged;


        public string DisplayName => $"{this.MotionTarget} - {this.ChildOutputCategory}";
        public bool IsEnabled { get; set; }


        public double OutputValue { get; set; }


        [JsonIgnore]
        public Contracts.IMotionEffect Effect { get; internal set; }


        [JsonIgnore]
        public ChildOutput ChildOutput { get; internal set; }


        [JsonProperty]
        public MotionTarget MotionTarget { get; private set; }


        [JsonProperty]
        public ChildOutputCategory ChildOutputCategory { get; private set; }


        [JsonIgnore]
        public ChildOuputSettingsStore ChildOuputSettingsStore { get; internal set; }


        /// <summary>
        /// Set to true by the store each time the entry is handed out; the store's
        /// DeleteUnrequested removes entries where it is still false.
        /// </summary>
        [JsonIgnore]
        internal bool Requested { get; set; }


        public bool MigrationWarn { get; set; }
        public bool IsReversed { get; set; }


        /// <summary>
        /// Json.NET's ShouldSerialize convention: false values are left out of the file, so on
        /// reading they fall back to false.
        /// </summary>
        public bool ShouldSerializeIsReversed() => this.IsReversed;
        public bool ShouldSerializeMigrationWarn() => this.MigrationWarn;
    }
}
