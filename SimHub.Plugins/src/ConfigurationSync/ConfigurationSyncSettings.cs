/*
 * Holds the settings container and the profile type for configuration sync, both built on the
 * generic profile base classes. Profile files use the ".shcp" filter, and the profile setup and
 * activation hooks do nothing. ProfileSyncEntryBase serializes through an abstract JSON converter
 * and reports its runtime type name. The profile tracks a ProfileInitialized flag and has no
 * content control.
 */
using GameReaderCommon;
using MahApps.Metro.IconPacks;
using Newtonsoft.Json;
using SimHub.Plugins.ProfilesCommon;
using SimHub.Plugins.SettingsBuilderModule;
using System.Windows;
using System.Windows.Controls;
using TaltaZa;
using TaltaZa.Extensions;

namespace SimHub.Plugins.ConfigurationSync;

public class ConfigurationSyncSettings : ProfileSettingsBase<ConfigurationSyncSettingsProfile, ConfigurationSyncSettings>

{

    public override string FileFilter => ".shcp";

    public override void InitProfile(ConfigurationSyncSettingsProfile p)
    {
    }

    protected override void OnProfileActivating(ConfigurationSyncSettingsProfile newProfile)
    {
    }
}

[JsonConverter(typeof(AbstractConverter<ProfileSyncEntryBase>))]
public class ProfileSyncEntryBase : IAbstractSerialize
{
    /// <summary>
    /// Uses the runtime type, so a derived entry reports its own class name, not the base name.
    /// </summary>
    public string TypeName => GetType().Name;
}



public class ConfigurationSyncSettingsProfile : ProfileBase<ConfigurationSyncSettingsProfile, ConfigurationSyncSettings>

{
    bool profileInitialized = false;

    public override Control ProfileContentControl => null;

    public bool ProfileInitialized
    {
        get => profileInitialized;
        set
        {
            // Returning early on an unchanged value means a repeated set raises no property change
            // notification.
            if (profileInitialized == value)
                return;

            profileInitialized = value;
            OnPropertyChanged(nameof(ProfileInitialized));
        }
    }

    public override void CopyProfilePropertiesFrom(ConfigurationSyncSettingsProfile p)
    {

    }
}
