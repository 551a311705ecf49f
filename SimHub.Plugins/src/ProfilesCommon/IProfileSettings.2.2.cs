/*
 * Typed profile store: holds all profiles, available profiles, a sorted view and the current
 * profile, and adds, removes, finds and initialises them. Removal works by instance or by Guid,
 * the latter with a builtIn flag defaulting to false, as does adding. Profiles can be made
 * built-in or removed as built-in, and the store also gives the current game's target family, a
 * file filter and test-mode and built-in-use switches.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Collections.ObjectModel;
using GameReaderCommon;

namespace SimHub.Plugins.ProfilesCommon
{
    public interface IProfileSettings<TProfile> : IProfileSettings where TProfile : class, IProfile
    {
        ObservableCollection<TProfile> Profiles { get; }

        ObservableCollection <TProfile> AvailableProfiles { get; }

        TProfile CurrentProfile { get; set; }

        void RemoveProfile(TProfile p);

        void RemoveProfile(Guid profileId, bool builtIn = false);

        void AddProfile(TProfile importedProfile, bool builtIn = false);

        void InitProfile(TProfile p);

        GameFamily GetCurrentGameTargetFamily();

        void SetProfileDefaults(TProfile p);

        void MakeBuiltIn(TProfile p);

        void RemoveBuiltinProfile(TProfile p);

        /// <summary>
        /// Here builtin has no default, unlike RemoveProfile by Guid and AddProfile.
        /// </summary>
        TProfile FindProfile(Guid profileId, bool builtin);

        bool CanMakeBuiltIn { get; }

        string FileFilter { get; }

        bool TestModeEnabled { get; set; }

        IEnumerable<TProfile> SortedProfiles { get; set; }

        bool FilterByGameFamily { get; }

        bool UseBuiltInProfilesEx { get; set; }

        bool HasBuiltInProfiles { get; }
    }
}
