/*
 * Holds the wind feature's profile-level settings: a step size, an enabled flag, output settings
 * and three status messages. Each setter returns early when the value is unchanged and otherwise
 * reports its ProfilePropertyKind through PropertyUpdated, so listeners hear only real changes.
 * The output status, the file filter and the three messages are marked JsonIgnore and stay out of
 * JSON serialization.
 */
using Newtonsoft.Json;

using SimHub.Plugins.DataPlugins.ShakeItWind.Effect;
using SimHub.Plugins.ProfilesCommon;

namespace SimHub.Plugins.DataPlugins.ShakeItWind.Settings
{
    public class WindSettings : ProfileSettingsBase<WindProfile, WindSettings>, IWindActivation
    {
        private int incrementSteps = 5;
        private bool isEnabled = true;
        private PluginMessage pluginWindMessage;
        private PluginMessage staticWindMessage;
        private PluginMessage dynamicWindMessage;

        public OutputSettings OutputSettings { get; } = new OutputSettings();

        [JsonIgnore]
        public OutputStatus OutputStatus { get; } = new OutputStatus();

        [JsonIgnore]
        public override string FileFilter => "Wind profile (*.shwindprofile)|*.shwindprofile";

        /// <summary>
        /// The profile argument is not used; initialising a profile only re-initialises the shared
        /// OutputSettings instance.
        /// </summary>
        public override void InitProfile(WindProfile p) => OutputSettings.Init();

        /// <summary>
        /// Returns the plugin message only, never the static or dynamic one.
        /// </summary>
        public PluginMessage GetMessage() => PluginWindMessage;

        public int IncrementSteps
        {
            get => incrementSteps;
            set
            {
                // An unchanged value returns before PropertyUpdated, so setting 5 while it is
                // already 5 raises no update.
                if (incrementSteps == value)
                    return;
                incrementSteps = value;
                PropertyUpdated(ProfilePropertyKind.IncrementSteps);
            }
        }


        public bool IsEnabled
        {
            get => isEnabled;
            set
            {
                if (isEnabled == value)
                    return;
                isEnabled = value;
                PropertyUpdated(ProfilePropertyKind.IsEnabled);
            }
        }

        [JsonIgnore]
        public PluginMessage StaticWindMessage
        {
            get => staticWindMessage;
            internal set
            {
                // The static Equals(object, object) handles null, so clearing a message that is
                // already null raises no update.
                if (Equals(staticWindMessage, value))
                    return;
                staticWindMessage = value;
                PropertyUpdated(ProfilePropertyKind.StaticWindMessage);
            }
        }

        [JsonIgnore]
        public PluginMessage DynamicWindMessage
        {
            get => dynamicWindMessage;
            internal set
            {
                if (Equals(dynamicWindMessage, value))
                    return;
                dynamicWindMessage = value;
                PropertyUpdated(ProfilePropertyKind.DynamicWindMessage);
            }
        }

        [JsonIgnore]
        public PluginMessage PluginWindMessage
        {
            get => pluginWindMessage;
            // The setter is internal, so code outside this assembly can read the message but not
            // replace it.
            internal set
            {
                if (Equals(pluginWindMessage, value))
                    return;
                pluginWindMessage = value;
                PropertyUpdated(ProfilePropertyKind.PluginWindMessage);
            }
        }
    }
}
