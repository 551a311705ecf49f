/*
 * Provides the shared base for a profile type: observable, serializable properties for name,
 * description, author, game and car selection, plus validation and cloning. Each setter ignores an
 * equal value and otherwise raises PropertyChanged, and several also announce dependent properties
 * such as DisplayName, GameIcon or CarChoices. The Settings reference ties a profile to its owning
 * settings object; DisplayName reads that object's sorted list to number duplicate names, and
 * renaming one profile asks every sibling to refresh its DisplayName. Serialization callbacks set
 * IsDeserializing around loading and then call the overridable OnDeserialized hook, while Clone
 * gives each copy a fresh ProfileId.
 */
using GameReaderCommon;
using Newtonsoft.Json;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;
using System.Windows.Controls;
using System.Windows.Media;
using TaltaZa;
using TaltaZa.Extensions;

namespace SimHub.Plugins.ProfilesCommon
{
#pragma warning disable 659,660 // ignore missing Equals/GetHashCode

    /// <summary>
    /// TSettings has no class constraint here, so its setter compares with object.Equals rather
    /// than ==.
    /// </summary>
    public abstract class ProfileBase<TProfile, TSettings> : IProfile, IProfile<TProfile, TSettings>, IDataErrorInfo, INotifyPropertyChanged
        where TProfile : class, IProfile, new()
        where TSettings : IProfileSettings<TProfile>
    {
        protected ProfileBase()
        {
        }

        private bool _isBuiltIn;
        private bool _isDeserializing;

        [Newtonsoft.Json.JsonIgnoreAttribute]
        public abstract Control ProfileContentControl { get; }

        public abstract void CopyProfilePropertiesFrom(TProfile p);

        [Newtonsoft.Json.JsonIgnoreAttribute]
        public bool FilterByGameFamily => Settings.FilterByGameFamily;

        [Newtonsoft.Json.JsonIgnore]
        public bool IsBuiltIn
        {
            get => _isBuiltIn;
            set
            {
                if (_isBuiltIn == value)
                    return;
                _isBuiltIn = value;
                OnPropertyChanged();
            }
        }

        [Newtonsoft.Json.JsonIgnore]
        protected bool IsDeserializing
        {
            get => _isDeserializing;
            private set
            {
                if (_isDeserializing == value)
                    return;
                _isDeserializing = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Set before members are populated and cleared in OnDeserializedInternal, so derived code
        /// can tell a load apart from a user edit.
        /// </summary>
        [OnDeserializing]
        internal void OnDeserializingMethod(StreamingContext context) => IsDeserializing = true;

        /// <summary>
        /// Every new instance starts with its own Guid; a loaded profile gets its stored id through
        /// the public setter instead.
        /// </summary>
        private Guid _profileId = Guid.NewGuid();
        private GameFamily _targetGameFamily;

        public GameFamily TargetGameFamily
        {
            get => _targetGameFamily;
            set
            {
                if (_targetGameFamily == value)
                    return;
                _targetGameFamily = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Json.NET calls this by naming convention, so TargetGameFamily is left out of the output
        /// while it holds the enum's default value.
        /// </summary>
        public bool ShouldSerializeTargetGameFamily() => TargetGameFamily != default(GameFamily);

        /// <summary>
        /// Takes an explicit sender so OnNameChanged can raise DisplayName on other profiles as if
        /// they raised it themselves.
        /// </summary>
        protected virtual void RaisePropertyChanged(object source, string propertyName) => PropertyChanged?.Invoke(source, new PropertyChangedEventArgs(propertyName));
        protected void RaisePropertyChanged(PropertyChangedEventArgs eventArgs) => RaisePropertyChanged(this, eventArgs.PropertyName);

        /// <summary>
        /// IDataErrorInfo check used for input validation: only Name is validated, and an empty
        /// string means valid; a Name of null, "" or "  " yields the message.
        /// </summary>
        public string this[string columnName]
        {
            get
            {
                var result = string.Empty;
                if (columnName == nameof(Name) && string.IsNullOrWhiteSpace(Name))
                    result = "Profile name cannot be empty.";
                return result;
            }
        }


        [Newtonsoft.Json.JsonIgnoreAttribute]
        public string Error => string.Empty;

        /// <summary>
        /// Yields null if the concrete class is not TProfile itself.
        /// </summary>
        [Newtonsoft.Json.JsonIgnoreAttribute]
        public TProfile ParentProfile => this as TProfile;

        private string _author;

        [Newtonsoft.Json.JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string Author
        {
            get => _author;
            set
            {
                if (string.Equals(_author, value, StringComparison.Ordinal))
                    return;
                _author = value;
                OnPropertyChanged();
            }
        }

        private DateTime _lastLoaded;

        public DateTime LastLoaded
        {
            get => _lastLoaded;
            set
            {
                if (DateTime.Equals(_lastLoaded, value))
                    return;
                _lastLoaded = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Recomputed on each read from SupportedGameManager; the GameCode setter announces it when
        /// the game changes.
        /// </summary>
        [Newtonsoft.Json.JsonIgnoreAttribute]
        public ImageSource GameIcon => SupportedGameManagerExtensions.GameIcon(SupportedGameManager);

        private string _description;

        [Newtonsoft.Json.JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string Description
        {
            get => _description;
            set
            {
                if (string.Equals(_description, value, StringComparison.Ordinal))
                    return;
                _description = value;
                OnPropertyChanged();
            }
        }

        private string _name;

        [Newtonsoft.Json.JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string Name
        {
            get => _name;
            set
            {
                if (string.Equals(_name, value, StringComparison.Ordinal))
                    return;
                _name = value;
                // DisplayName is announced first, then the siblings are told, and Name itself
                // last.
                OnPropertyChanged(nameof(DisplayName));
                OnNameChanged();
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Siblings need refreshing because each one's DisplayName counts earlier same-named
        /// profiles, so a rename can change their numbering too. Does nothing while no Settings is
        /// attached.
        /// </summary>
        private void OnNameChanged()
        {
            if (Settings != null)
                foreach (var profile in Settings.AvailableProfiles)
                    if (profile != this)
                        (profile as ProfileBase<TProfile, TSettings>).RaisePropertyChanged(profile, nameof(DisplayName));
        }

        [JsonIgnore]
        public string DisplayName
        {
            get
            {
                var result = Name;
                // Takes the profiles of the same game from SortedProfiles up to, but not
                // including, this one. If this profile is absent from the list, TakeWhile keeps
                // all of them.
                var profilesWithSameName = Settings?.SortedProfiles?.Where(i => i.GameCode == GameCode).TakeWhile(i => i != this).ToList();
                if (profilesWithSameName != null && profilesWithSameName.Any())
                {
                    // Example: three profiles of one game named "Race", sorted A, B, C: A shows
                    // "Race", B counts 1 earlier match and shows "Race (2)", C counts 2 and shows
                    // "Race (3)".
                    var sameNames = profilesWithSameName.Where(i => i.Name == result).Count();
                    if (sameNames > 0)
                        return result + (string.Format(" ({0})", sameNames + 1));
                }
                return result;
            }
        }

        public Guid ProfileId
        {
            get => _profileId;
            set
            {
                if (_profileId == value)
                    return;
                _profileId = value;
                OnPropertyChanged();
            }
        }

        [Newtonsoft.Json.JsonIgnoreAttribute]
        public SupportedGameManager SupportedGameManager => Configuration.Games.FirstOrDefault(i => i.Code.Equals(GameCode, StringComparison.InvariantCultureIgnoreCase));

        private string _gameCode;

        public string GameCode
        {
            get => _gameCode;
            set
            {
                if (string.Equals(_gameCode, value, StringComparison.Ordinal))
                    return;
                _gameCode = value;
                // CarChoice is announced too, because its getter hides a choice that belongs to
                // another game.
                OnPropertyChanged(nameof(CarChoice));
                OnPropertyChanged(nameof(CarChoices));
                OnPropertyChanged(nameof(GameIcon));
                OnPropertyChanged(nameof(SupportedGameManager));
                OnPropertyChanged();
            }
        }

        CarChoice carChoice;
        public CarChoice CarChoice
        {
            get
            {
                // The stored choice is kept even when hidden, so switching GameCode back to its
                // game shows it again.
                if (carChoice?.GameCode != GameCode)
                    return null;
                return carChoice;
            }
            set
            {
                if (Equals(carChoice, value))
                    return;
                carChoice = value;
                OnPropertyChanged(nameof(CarChoices));
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// The private field is what gets serialized, under the name "CarChoices"; the public
        /// property is ignored, so loading fills the field directly without passing through the
        /// getter.
        /// </summary>
        [JsonProperty("CarChoices")]
        private ObservableCollection<CarChoice> carChoices;
        [Newtonsoft.Json.JsonIgnoreAttribute]
        public ObservableCollection<CarChoice> CarChoices
        {
            get
            {
                // Created on first read, seeded with the single CarChoice if one matches the
                // current game.
                if (carChoices == null)
                {
                    carChoices = new ObservableCollection<CarChoice>();
                    if (CarChoice != null)
                        carChoices.Add(CarChoice);
                }

                // Removing before adding keeps exactly one handler on the collection even though
                // this runs on every read, including after the field was replaced by loading.
                carChoices.CollectionChanged -= CarChoices_CollectionChanged;
                carChoices.CollectionChanged += CarChoices_CollectionChanged;
                return carChoices;
            }
        }

        /// <summary>
        /// Any add, remove or reset in the car list is reported as a DisplayName change.
        /// </summary>
        private void CarChoices_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e) => RaisePropertyChanged(this, nameof(DisplayName));

        private TSettings _dataContext;

        [JsonIgnore]
        public TSettings Settings
        {
            get => _dataContext;
            set
            {
                if (Equals(_dataContext, value))
                    return;
                _dataContext = value;
                // FilterByGameFamily and DisplayName both read through Settings, so they are
                // announced when it changes.
                OnPropertyChanged(nameof(FilterByGameFamily));
                OnPropertyChanged(nameof(DisplayName));
                // SettingsChanged fires after the new value is stored, with null event args.
                OnSettingsChanged();
                OnPropertyChanged();
            }
        }

        public void OnSettingsChanged()
        {
            SettingsChanged?.Invoke(this, null);
        }
        public event EventHandler SettingsChanged;
        public event PropertyChangedEventHandler PropertyChanged;


        /// <summary>
        /// The fresh ProfileId keeps the copy distinct from the original; Settings is JsonIgnore,
        /// so the clone and edit handlers assign Settings on the copy themselves.
        /// </summary>
        public TProfile Clone()
        {
            var clone = (this as TProfile).JsonCloneSimple();
            clone.ProfileId = Guid.NewGuid();
            return clone;
        }

        /// <summary>
        /// Example with GameCode "A" and cars {"c1"}: ("A","c1") and ("A",null) match, ("A","c2")
        /// and ("B",null) do not. Game codes are compared ordinally, and reading CarChoices may
        /// create the list.
        /// </summary>
        public bool IsMatch(string currentGame, string currentCarId)
        {

            var matchesGame = false;
            if (GameCode == currentGame)
                matchesGame = CarChoices.Any(i => i.CarId == currentCarId) || currentCarId == null;
            return matchesGame;
        }

        [OnDeserialized]
        internal void OnDeserializedInternal(StreamingContext context)
        {
            // Cleared before the hook runs, so derived OnDeserialized code sees normal state.
            IsDeserializing = false;

            OnDeserialized();
        }
        public virtual void OnDeserialized()
        {

        }

        /// <summary>
        /// CallerMemberName fills in the calling property's name when none is passed.
        /// </summary>
        protected void OnPropertyChanged([CallerMemberName] string propertyName = null) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
}
