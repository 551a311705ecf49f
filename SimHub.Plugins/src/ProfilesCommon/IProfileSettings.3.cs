/*
 * Non-generic profile settings: handler, per-game switch, switching mode, sorted-list refresh and
 * built-in path setup.
 */
namespace SimHub.Plugins.ProfilesCommon
{
    public interface IProfileSettings
    {
        IProfileHandler ProfileHandler { get; }

        bool EnablePerGameProfile { get; set; }

        ProfileSwitchingMode ProfileSwitchingMode { get; set; }

        bool CanMakeBuiltIn { get; }

        void RefreshSortedProfiles();

        void SetBuiltInProfilesPath(string path, bool makebuiltInAllowed);
    }
}
