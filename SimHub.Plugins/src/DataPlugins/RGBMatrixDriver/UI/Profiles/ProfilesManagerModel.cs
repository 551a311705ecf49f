/*
 * View models for a profile picker. ProfilesManagerModel exposes a list of ProfileGroup entries
 * and an ICollectionView, and each ProfileGroup pairs an RGBMatrixProfile with a GroupInfo holding
 * an icon, a name and a SupportedGameManager. Every setter returns early when the value is
 * unchanged and otherwise raises PropertyChanged with the property's name, so bindings refresh
 * only on real changes. Several setters are internal, so only code in the same assembly can assign
 * those values.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using SimHub.Plugins.DataPlugins.RGBMatrixDriver.Settings;

namespace SimHub.Plugins.DataPlugins.RGBMatrixDriver.UI.Profiles
{
    public class ProfilesManagerModel : INotifyPropertyChanged
    {

        public ObservableCollection<ProfileGroup> Groups
        {
            get => _Groups;
            set
            {
                // This is a reference comparison: replacing the list raises a notification, while
                // edits inside it are reported by the collection itself.
                if (Equals(_Groups, value))
                    return;

                _Groups = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(Groups)));
            }
        }
        private ObservableCollection<ProfileGroup> _Groups = new ObservableCollection<ProfileGroup>();

        private ICollectionView _View;
        /// <summary>
        /// Nothing in this class links View to Groups, so the code that assigns View decides what
        /// it wraps.
        /// </summary>
        public ICollectionView View { get => _View; internal set { if (Equals(_View, value)) return; _View = value; OnPropertyChanged(new PropertyChangedEventArgs(nameof(View))); } }

        public ProfilesManagerModel()
        {

        }


        /// <summary>
        /// The attribute targets the event's backing field, so subscribers are excluded when the
        /// object is binary-serialized.
        /// </summary>
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;


        protected void OnPropertyChanged(PropertyChangedEventArgs eventArgs)
        {
            // Copying the delegate to a local means the null check and the call use the same
            // handler list, even if a subscriber detaches in between.
            PropertyChangedEventHandler handler = this.PropertyChanged;

            handler?.Invoke(this, eventArgs);
        }
    }

    public class ProfileGroup : INotifyPropertyChanged
    {
        public RGBMatrixProfile Profile
        {
            get => _Profile;
            internal set
            {
                // The profile is compared with Equals, so an RGBMatrixProfile override of Equals,
                // if one exists, decides whether a notification fires.
                if (Equals(_Profile, value))
                    return;

                _Profile = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(Profile)));
            }
        }
        private RGBMatrixProfile _Profile;

        public GroupInfo GroupInfo
        {
            get => _GroupInfo;
            set
            {
                if (Equals(_GroupInfo, value))
                    return;

                _GroupInfo = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(GroupInfo)));
            }
        }
        private GroupInfo _GroupInfo;

        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(PropertyChangedEventArgs eventArgs)
        {
            PropertyChangedEventHandler handler = this.PropertyChanged;

            handler?.Invoke(this, eventArgs);
        }
    }

    public class GroupInfo : INotifyPropertyChanged
    {
        public System.Windows.Media.ImageSource Icon
        {
            get => _Icon;
            internal set
            {
                if (Equals(_Icon, value))
                    return;

                _Icon = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(Icon)));
            }
        }
        private System.Windows.Media.ImageSource _Icon;

        public string Name
        {
            get => _Name;
            internal set
            {
                // The comparison is ordinal, so a name that differs only in letter case counts as
                // a change and raises a notification.
                if (string.Equals(_Name, value, StringComparison.Ordinal))
                    return;

                _Name = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(Name)));
            }
        }
        private string _Name;

        public SupportedGameManager SupportedGameManager
        {
            get => _SupportedGameManager;
            internal set
            {
                // A null SupportedGameManager is accepted, and setting null twice raises only one
                // notification.
                if (Equals(_SupportedGameManager, value))
                    return;

                _SupportedGameManager = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(SupportedGameManager)));
            }
        }
        private SupportedGameManager _SupportedGameManager;

        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;


        protected void OnPropertyChanged(PropertyChangedEventArgs eventArgs)
        {
            PropertyChangedEventHandler handler = this.PropertyChanged;

            handler?.Invoke(this, eventArgs);
        }
    }
}
