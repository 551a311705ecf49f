/*
 * A wind profile that owns one static and one dynamic settings object plus a global gain
 * percentage. The constructor builds both objects, links each back to this profile, and hands the
 * static one to the dynamic one so its idle channels can read the static gain. Copying from
 * another profile replaces both with JSON clones, relinks them the same way, and takes over the
 * global gain.
 */
using SimHub.Plugins.ProfilesCommon;
using TaltaZa;

namespace SimHub.Plugins.DataPlugins.ShakeItWind.Settings
{
    public class WindProfile : ProfileBase<WindProfile, WindSettingsBase>
    {
        public WindProfile()
        {
            // The static settings are created first because the dynamic settings initializer reads
            // this property.
            StaticWindSettings = new StaticWindSettings()
            {
                Profile = this,
            };
            DynamicWindSettings = new DynamicWindSettings()
            {
                Profile = this,
                StaticWindSettings = StaticWindSettings,
            };
        }

        public int GlobalGain
        {
            get => globalGain;
            set
            {
                if (globalGain == value) return;
                globalGain = value;
                this.OnPropertyChanged(nameof(GlobalGain));
            }
        }

        private int globalGain = 100;

        public StaticWindSettings StaticWindSettings
        {
            get => staticWindSettings;
            // Private setters mean only the constructor and the copy method replace these objects;
            // assigning the same instance again raises no notification.
            private set
            {
                if (Equals(staticWindSettings, value)) return;
                staticWindSettings = value;
                this.OnPropertyChanged(nameof(StaticWindSettings));
            }
        }

        private StaticWindSettings staticWindSettings;

        public DynamicWindSettings DynamicWindSettings
        {
            get => dynamicWindSettings;
            private set
            {
                if (Equals(dynamicWindSettings, value)) return;
                dynamicWindSettings = value;
                this.OnPropertyChanged(nameof(DynamicWindSettings));
            }
        }

        private DynamicWindSettings dynamicWindSettings;

        /// <summary>
        /// This profile type supplies no editor control.
        /// </summary>
        public override System.Windows.Controls.Control ProfileContentControl => null;

        /// <summary>
        /// JSON copies leave out the ignored Profile and StaticWindSettings links, so the clones
        /// are linked to this profile, and the dynamic one to the static clone, after copying.
        /// </summary>
        public override void CopyProfilePropertiesFrom(WindProfile p)
        {
            StaticWindSettings = p.StaticWindSettings.JsonClone<StaticWindSettings>();
            StaticWindSettings.Profile = this;
            DynamicWindSettings = p.DynamicWindSettings.JsonClone<DynamicWindSettings>();
            DynamicWindSettings.Profile = this;
            DynamicWindSettings.StaticWindSettings = StaticWindSettings;
            GlobalGain = p.GlobalGain;
        }
    }
}
