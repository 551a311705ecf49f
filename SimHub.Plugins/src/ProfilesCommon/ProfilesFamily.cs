/*
 * Pairs a game family with an observable list of its profiles; the list is created once and can be
 * edited but not replaced.
 */
using System.Collections.ObjectModel;
using GameReaderCommon;

namespace SimHub.Plugins.ProfilesCommon;

public class ProfilesFamily<TProfile, TSettings>
    where TProfile : class, IProfile, IProfile<TProfile, TSettings>, new() where TSettings : class, IProfileSettings<TProfile>
{
    public GameFamily Family { get; set; }
    public ObservableCollection<TProfile> Profiles { get; } = new();
}
