/*
 * View-model classes for the profile manager window, all raising PropertyChanged only when a
 * setter receives a different value. ProfilesManagerModel holds the collection of ProfileGroup
 * items and the collection view the window binds to. Each ProfileGroup pairs one profile with a
 * GroupInfo holding the game name, icon and game manager that label its group. GroupInfo instances
 * are made per profile, so grouping relies on comparing names rather than instances. Most setters
 * are internal and can be set only from within this assembly.
 */
using System.Collections.ObjectModel;
using GameReaderCommon;
using SimHub.Plugins.DataPlugins.RGBDriver.Settings;
using System;
using System.ComponentModel;
using System.Windows.Media;

namespace SimHub.Plugins.DataPlugins.RGBDriver.UI.Profiles
{
    public class ProfilesManagerModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Created up front so RefreshList can clear and fill it without a null check.
        /// </summary>
        ObservableCollection<ProfileGroup> _groups = new ObservableCollection<ProfileGroup>();
        public ObservableCollection<ProfileGroup> Groups
        {
            get
            {
                return _groups;
            }

            set
            {
                // For a collection this is reference equality, so assigning the same instance
                // raises no notification.
                if (Equals(_groups, value))
                {
                    return;
                }

                _groups = value;
                this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(Groups)));
            }
        }

        private ICollectionView _view;
        /// <summary>
        /// Set by ProfilesManager to the default view over Groups, which carries the grouping.
        /// </summary>
        public ICollectionView View
        {
            get
            {
                return _view;
            }

            internal set
            {
                if (Equals(_view, value))
                {
                    return;
                }

                _view = value;
                this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(View)));
            }
        }


        public ProfilesManagerModel()
        {
        }

        /// <summary>
        /// Keeps subscribed handlers out of binary serialization of the object.
        /// </summary>
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(PropertyChangedEventArgs eventArgs)
        {
            this.PropertyChanged?.Invoke(this, eventArgs);
        }
    }

    public class ProfileGroup : INotifyPropertyChanged
    {
        /// <summary>
        /// The profile object taken from the settings list, not a copy, so edits through it reach
        /// the settings.
        /// </summary>
        private Profile _profile;
        public Profile Profile
        {
            get
            {
                return _profile;
            }

            internal set
            {
                if (Equals(_profile, value))
                {
                    return;
                }

                _profile = value;
                this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(Profile)));
            }
        }

        /// <summary>
        /// Grouping key read by GameGroup; each item gets its own instance even when games match.
        /// </summary>
        private GroupInfo _groupInfo;
        public GroupInfo GroupInfo
        {
            get
            {
                return _groupInfo;
            }

            set
            {
                if (Equals(_groupInfo, value))
                {
                    return;
                }

                _groupInfo = value;
                this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(GroupInfo)));
            }
        }

        public ProfileGroup() 
        {
        }

        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(PropertyChangedEventArgs eventArgs)
        {
            this.PropertyChanged?.Invoke(this, eventArgs);
        }
    }

    public class GroupInfo : INotifyPropertyChanged
    {
        /// <summary>
        /// Taken from the profile's game icon when the list is built.
        /// </summary>
        private ImageSource _icon;
        public ImageSource Icon
        {
            get
            {
                return _icon;
            }

            internal set
            {
                if (Equals(_icon, value))
                {
                    return;
                }

                _icon = value;
                this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(Icon)));
            }
        }

        private string _name;
        /// <summary>
        /// Group label and the value GameGroup compares; a profile with no game gets "Any Game".
        /// </summary>
        public string Name
        {
            get
            {
                return _name;
            }

            internal set
            {
                // Ordinal comparison; two nulls count as equal, so no notification is raised for
                // them.
                if (string.Equals(_name, value, StringComparison.Ordinal))
                {
                    return;
                }

                _name = value;
                this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(Name)));
            }
        }

        /// <summary>
        /// May be null for profiles not tied to a game.
        /// </summary>
        private SupportedGameManager _gameManager;
        public SupportedGameManager SupportedGameManager
        {
            get
            {
                return _gameManager;
            }

            internal set
            {
                if (Equals(_gameManager, value))
                {
                    return;
                }

                _gameManager = value;
                this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(SupportedGameManager)));
            }
        }

        public GroupInfo()
        {
        }

        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(PropertyChangedEventArgs eventArgs)
        {
            this.PropertyChanged?.Invoke(this, eventArgs);
        }
    }
}
