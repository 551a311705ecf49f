using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using SimHub.Plugins.DataPlugins.RGBDriver.LedsContainers;
using SimHub.Plugins.DataPlugins.RGBDriverCommon;
using SimHub.Plugins.DataPlugins.RGBDriverCommon.Settings;
using SimHub.Plugins.ProfilesCommon;
using TaltaZa;

namespace SimHub.Plugins.DataPlugins.RGBDriver.Settings
{
    /// <summary>The RGB LED profiles of one device and the last colours they gave.</summary>
    public class LedsSettings : ProfileSettingsBase<Profile, LedsSettings>, ITestDataProvider
    {
        [JsonIgnore]
        public LedResult LastResult;

        public LedsSettings()
        {
            ProfileSwitchingMode = ProfileSwitchingMode.Last;
            TestData = new TestLedsGameData(this);
        }

        /// <summary>The game data that the effects show instead of the game's while TestModeEnabled (test data editor).</summary>
        [JsonIgnore]
        public TestLedsGameData TestData { get; }

        /// <summary>The cars that the profiles' effects name.</summary>
        public IEnumerable<CarChoice> GetAllCarChoices() => Profiles.SelectMany(p => p.GetAllContainers(true))
            .OfType<ITestDataCarChoiceProvider>().SelectMany(c => c.GetAllCarChoices()).Distinct();

        [JsonIgnore]
        public override string FileFilter => "Leds effects profile (*.ledsprofile)|*.ledsprofile";

        public HSLPreference HSLPreference { get; set; }

        [JsonIgnore]
        public bool IsRestrictedColorSet { get; internal set; }

        /// <summary>The colours the device's LEDs show, when the driver was given them (IsRestrictedColorSet).</summary>
        [JsonIgnore]
        public System.Drawing.Color[] AvailableColors { get; internal set; }

        /// <summary>The LED count the device module fixes (-1: none).</summary>
        [JsonIgnore]
        public int ForcedLedCount { get; set; } = -1;

        /// <summary>The effects that the profiles can create (given by the driver).</summary>
        [JsonIgnore]
        public List<RGBContainerFactory> ContainerFactories { get; internal set; } = new List<RGBContainerFactory>();

        public override void InitProfile(Profile p)
        {
            foreach (var container in p.LedContainers)
            {
                container.ParentProfile = p;
            }
        }
    }
}
