/*
 * Holds one profile together with a GroupInfo value as an observable item, raising PropertyChanged
 * whenever either reference is set to a different object, so a bound view can follow both changes.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace SimHub.Plugins.ProfilesCommon
{
    public class ProfileGroup<TProfile,TSettings> : INotifyPropertyChanged
        where TProfile : class, IProfile, IProfile<TProfile, TSettings>, new()
        where TSettings : class, IProfileSettings<TProfile>
    {
        private TProfile _profile;

        public TProfile Profile
        {
            get => _profile;
            // Only code in this assembly can reassign the profile, while GroupInfo can be set by
            // anyone.
            internal set
            {
                // Setting an equal value raises no notification.
                if (Equals(_profile, value))
                    return;
                _profile = value;
                OnPropertyChanged();
            }
        }

        private GroupInfo _groupInfo;

        public GroupInfo GroupInfo
        {
            get => _groupInfo;
            set
            {
                if (Equals(_groupInfo, value))
                    return;
                _groupInfo = value;
                OnPropertyChanged();
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged([CallerMemberName] string propertyName = null) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
}
