/*
 * Non-generic profile settings: handler, per-game switching and its mode, built-in profile path,
 * and refreshing the sorted list.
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
