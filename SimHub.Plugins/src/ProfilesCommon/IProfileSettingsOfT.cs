/*
 * Generic profile settings that hold the profile collections and the current profile. They add,
 * remove, find and initialise profiles, set defaults, and manage built-in profiles. Profiles and
 * AvailableProfiles are ObservableCollections, so bound UI sees changes. RemoveProfile by id and
 * FindProfile take a flag that picks built-in or user profiles.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using GameReaderCommon;
namespace SimHub.Plugins.ProfilesCommon
{
    public interface IProfileSettings<TProfile> : IProfileSettings where TProfile : class, IProfile
    {
        ObservableCollection<TProfile> Profiles { get; }
        ObservableCollection<TProfile> AvailableProfiles { get; }

        TProfile CurrentProfile { get; set; }

        void RemoveProfile(TProfile p);
        void RemoveProfile(Guid profileId, bool builtIn = false);

        void AddProfile(TProfile importedProfile, bool builtIn = false);

        void InitProfile(TProfile p);

        GameFamily GetCurrentGameTargetFamily();

        void SetProfileDefaults(TProfile p);
        void MakeBuiltIn(TProfile p);
        void RemoveBuiltinProfile(TProfile p);

        TProfile FindProfile(Guid profileId, bool builtin);

        /// <summary>
        /// The new modifier hides IProfileSettings.CanMakeBuiltIn, so the value read depends on the
        /// static type of the reference.
        /// </summary>
        new bool CanMakeBuiltIn { get; }
        string FileFilter { get; }

        bool TestModeEnabled { get; set; }

        IEnumerable<TProfile> SortedProfiles { get; set; }

        bool FilterByGameFamily { get; }

        bool UseBuiltInProfilesEx { get; set; }

        bool HasBuiltInProfiles { get; }
    }
}
