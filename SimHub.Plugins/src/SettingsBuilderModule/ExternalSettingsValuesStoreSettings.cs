/*
 * The profile collection for ExternalSettingsValuesStore, which uses the .shdprofile file filter.
 * Init runs once under a lock: it ensures a default profile exists and then runs the base
 * initialisation. Later calls do nothing.
 */
using System.Windows;
using Newtonsoft.Json;
using SimHub.Plugins.ProfilesCommon;

namespace SimHub.Plugins.SettingsBuilderModule
{
    public class ExternalSettingsValuesStoreSettings : ProfileSettingsBase<ExternalSettingsValuesStore, ExternalSettingsValuesStoreSettings>
    {
        private bool initialised = false;
        private object initLock = new object();
        
        public override string FileFilter => "Dash settings profile (*.shdprofile)|*.shdprofile";
        public override void InitProfile(ExternalSettingsValuesStore p)
        {
        }

        public override void Init()
        {
            lock (initLock)
            {
                // The flag is checked and set inside the lock, so concurrent callers cannot run
                // EnsureDefaultProfile or base.Init twice.
                if (!initialised)
                {
                    EnsureDefaultProfile();
                    initialised = true;
                    base.Init();
                }
            }
        }

        protected override void EnsureDefaultProfile()
        {
            // Does nothing while deserializing. Otherwise the empty check is repeated inside
            // defaultProfileLock, so only one caller adds the default profile. That profile takes
            // the current game family, receives defaults, is added and is then activated.
            if(IsDeserializing)return;
            var profiles = AvailableProfiles;
            if (profiles.Count == 0)
            {
                lock (defaultProfileLock)
                {
                    if (profiles.Count == 0)
                    {
                        var profile = new ExternalSettingsValuesStore
                        {
                            Name = "Default profile",
                            Settings = this,
                            TargetGameFamily = CurrentGameFamily
                        };

                        SetProfileDefaults(profile);
                        AddProfile(profiles, profile);
                        OnProfileActivating(profile);
                    }
                }
            }
        }
    }
}
