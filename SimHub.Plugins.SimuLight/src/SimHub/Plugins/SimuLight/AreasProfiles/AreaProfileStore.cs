/*
 * Profile store for AreaProfile that sets the file dialog filter for its extension and does no
 * per-profile initialization.
 */
namespace SimHub.Plugins.SimuLight.AreasProfiles
{
    public class AreaProfileStore : ProfilesCommon.ProfileSettingsBase<AreaProfile, AreaProfileStore>
    {
        public override string FileFilter => "Area profile (*.shambientareasprofile)|*.shambientareasprofile";

        public override void InitProfile(AreaProfile p) { }
    }
}
