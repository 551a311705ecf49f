/*
 * Keeps a library of profiles for one settings object: user profiles, profiles loaded from a
 * built-in folder and, when a derived class turns on game-family filtering, one bucket per game
 * family. AvailableProfiles picks the live collection, and CurrentProfile, LastUsedProfile,
 * cycling and automatic selection all read through it. Game, car and connection events from
 * PluginManagerEvents refresh the current game, family and car on the UI thread and then choose a
 * profile by the switching mode. JSON hooks flatten the family buckets into Profiles before saving
 * and split them back out after loading, and changes are announced through PropertyChanged and a
 * few plain events.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Windows;
using TaltaZa;
using TaltaZa.Extensions;

namespace SimHub.Plugins.ProfilesCommon
{

    /// <summary>
    /// Base for profile settings classes; TProfile must link back to its settings type so each
    /// profile can be given this instance as its Settings.
    /// </summary>
    public abstract class ProfileSettingsBase<TProfile, TSettings> : IProfileSettings<TProfile>, INotifyPropertyChanged
        where TProfile : class, IProfile, IProfile<TProfile, TSettings>, new()
        where TSettings : class, IProfileSettings<TProfile>
    {
        #region Virtual methods

        /// <summary>
        /// The dialog-style filter string; FileExtension takes the extension used on disk from its
        /// last segment.
        /// </summary>
        [JsonIgnore]
        public abstract string FileFilter { get; }
        /// <summary>
        /// Called on every profile before it is used: when it is added, after built-in profiles are
        /// reloaded, and from Init.
        /// </summary>
        public abstract void InitProfile(TProfile p);

        #endregion

        #region Serialization Helpers

        /// <summary>
        /// True only between Json.NET's OnDeserializing and OnDeserialized callbacks.
        /// </summary>
        private bool _IsDeserializing;
        /// <summary>
        /// EnsureDefaultProfile reads this so that no default profile is created while the
        /// collections are still being filled from JSON.
        /// </summary>
        protected bool IsDeserializing
        {
            get => _IsDeserializing;
            private set
            {
                if (_IsDeserializing == value)
                    return;

                _IsDeserializing = value;
                RaisePropertyChanged(nameof(IsDeserializing));
            }
        }

        /// <summary>
        /// Json.NET calls this before it populates any member, so IsDeserializing is already true
        /// when Profiles starts receiving items.
        /// </summary>
        [OnDeserializing]
        internal void OnDeserializingMethod(StreamingContext context)
        {
            this.IsDeserializing = true;
        }

        /// <summary>
        /// Hook for derived classes; runs after the family buckets have been rebuilt.
        /// </summary>
        protected virtual void OnDeserialized()
        {

        }

        /// <summary>
        /// Json.NET calls this after all members are populated; in family mode it rebuilds the
        /// buckets from the flat Profiles list.
        /// </summary>
        [OnDeserialized]
        internal void OnDeserializedMethod(StreamingContext context)
        {
            // Cleared first so that anything reached from OnDeserialized may create default
            // profiles again.
            this.IsDeserializing = false;

            if (FilterByGameFamily)
            {
                // Foreach engine profiles setup a sub profile collection
                foreach (var p in Profiles)
                {
                    // Profiles saved without a family are treated as racing profiles, so they land
                    // in the racing bucket.
                    if (p.TargetGameFamily == GameReaderCommon.GameFamily.Undefined)
                        p.TargetGameFamily = GameReaderCommon.GameFamily.Racing;

                    // The bucket for the profile's family is created on first use; for example,
                    // three racing profiles and one flight profile give two buckets holding three
                    // and one.
                    PerFamilyProfiles.FindOrAdd(i => i.Family == p.TargetGameFamily, () => new ProfilesFamily<TProfile, TSettings>() { Family = p.TargetGameFamily })
                    .Profiles.Add(p);
                }
            }

            // Runs last so derived code sees the finished buckets.
            this.OnDeserialized();
        }

        /// <summary>
        /// PerFamilyProfiles is not serialized, so in family mode the buckets are flattened into
        /// Profiles here and that list is what gets written.
        /// </summary>
        [OnSerializing]
        internal void OnSerializing(StreamingContext context)
        {
            if (FilterByGameFamily)
            {
                // Clearing first keeps profiles from being written twice when the flat list still
                // holds the copies read at load time.
                this.Profiles.Clear();
                this.Profiles.AddAll(this.PerFamilyProfiles.SelectMany(i => i.Profiles));
            }
        }

        #endregion

        #region Profiles

        /// <summary>
        /// Last profile used when per-game selection is off; in family mode it also seeds the
        /// per-family entry for a family seen for the first time.
        /// </summary>
        [JsonProperty("LastUsedProfile")]
        private Guid _LastUsedProfile;
        /// <summary>
        /// Maps a lowercased game name, or an empty string when there is no game, to the id of the
        /// last profile chosen for that game; the CurrentProfile setter fills it and
        /// SingleActiveProfile mode reads it.
        /// </summary>
        public Dictionary<string, Guid> LastGameProfiles = new Dictionary<string, Guid>();

        /// <summary>
        /// Serialized through the private getter; written only in family mode because of the
        /// ShouldSerialize method below.
        /// </summary>
        [JsonProperty]
        private Dictionary<GameReaderCommon.GameFamily, Guid> LastUsedProfilePerFamily { get; }
            = new Dictionary<GameReaderCommon.GameFamily, Guid>();

        /// <summary>
        /// Last used profile kept apart for when the built-in collection is the live one, so
        /// switching between the two lists keeps a separate choice for each.
        /// </summary>
        [JsonProperty("LastUsedProfileBuiltIn")]
        private Guid _LastUsedProfileBuiltIn;
        /// <summary>
        /// Json.NET naming convention: it calls this before writing LastUsedProfilePerFamily and
        /// skips the member when it returns false.
        /// </summary>
        public bool ShouldSerializeLastUsedProfilePerFamily() => FilterByGameFamily;
        /// <summary>
        /// Family mode reads the entry for the current family, adding one seeded from
        /// _LastUsedProfile if missing; otherwise it reads the built-in or user field according to
        /// UseBuiltInProfilesEx.
        /// </summary>
        [JsonIgnore]
        private Guid LastUsedProfile
        {
            // GetOrAdd stores the seed, so the first read for a new family also creates its
            // dictionary entry.
            get => FilterByGameFamily ? LastUsedProfilePerFamily.GetOrAdd(CurrentGameFamily, () => _LastUsedProfile) :
                UseBuiltInProfilesEx ? _LastUsedProfileBuiltIn : _LastUsedProfile;
            set
            {
                if (_LastUsedProfile == value)
                    return;

                // In family mode both the per-family entry and one of the flat fields are updated.
                if (FilterByGameFamily)
                    LastUsedProfilePerFamily[CurrentGameFamily] = value;
                if (UseBuiltInProfilesEx)
                    _LastUsedProfileBuiltIn = value;
                else
                {
                    _LastUsedProfile = value;
                    RaisePropertyChanged(nameof(LastUsedProfile));
                }
            }
        }

        /// <summary>
        /// Overridden by derived classes; it is read in the constructor to decide which collections
        /// get change handlers.
        /// </summary>
        [JsonIgnore]
        public virtual bool FilterByGameFamily => false;

        private bool _TestModeEnabled;

        [JsonIgnore]
        public bool TestModeEnabled
        {
            get => _TestModeEnabled;
            set
            {
                if (_TestModeEnabled == value)
                    return;

                _TestModeEnabled = value;
                RaisePropertyChanged(nameof(TestModeEnabled));
            }
        }

        /// <summary>
        /// Chooses how GameLoaded picks a profile when per-game profiles are enabled.
        /// </summary>
        private ProfileSwitchingMode _ProfileSwitchingMode;

        public ProfileSwitchingMode ProfileSwitchingMode
        {
            get => _ProfileSwitchingMode;
            set
            {
                if (_ProfileSwitchingMode == value)
                    return;

                _ProfileSwitchingMode = value;
                RaisePropertyChanged(nameof(ProfileSwitchingMode));
            }
        }

        /// <summary>
        /// Created once per settings instance; excluded from JSON.
        /// </summary>
        [JsonIgnore]
        public IProfileHandler ProfileHandler { get; } = new ProfileHandler<TProfile, TSettings>();

        /// <summary>
        /// The user profiles and also the form the profiles take in JSON; in family mode the live
        /// copies sit in PerFamilyProfiles.
        /// </summary>
        public ObservableCollection<TProfile> Profiles { get; }
            = new ObservableCollection<TProfile>();

        /// <summary>
        /// Filled only by SetBuiltInProfilesPath from files on disk, never from the settings JSON.
        /// </summary>
        [JsonIgnore]
        public ObservableCollection<TProfile> BuiltInProfiles { get; }
            = new ObservableCollection<TProfile>();

        /// <summary>
        /// One bucket per game family, built after loading and by AvailableProfiles on demand; used
        /// only when FilterByGameFamily is true.
        /// </summary>
        [JsonIgnore]
        public ObservableCollection<ProfilesFamily<TProfile, TSettings>> PerFamilyProfiles { get; }
            = new ObservableCollection<ProfilesFamily<TProfile, TSettings>>();

        /// <summary>
        /// Hooks collection changes so every profile gets this instance as Settings, and subscribes
        /// to game events weakly so the plugin manager does not keep these settings alive.
        /// </summary>
        protected ProfileSettingsBase()
        {
            // In family mode the handler on the outer collection in turn hooks each bucket's own
            // list.
            if (FilterByGameFamily)
            {
                this.PerFamilyProfiles.CollectionChanged += PerFamilyProfiles_CollectionChanged;
            }
            else
            {
                this.Profiles.CollectionChanged += Profiles_CollectionChanged;
                this.BuiltInProfiles.CollectionChanged += Profiles_CollectionChanged;
            }

            // Game loaded, active car changed and game connected all run the same selection logic.
            WeakEventManager<PluginManagerEvents, EventArgs>.AddHandler(PluginManagerEvents.Instance, "GameLoaded", GameLoaded);
            WeakEventManager<PluginManagerEvents, EventArgs>.AddHandler(PluginManagerEvents.Instance, "ActiveCarChanged", GameLoaded);
            WeakEventManager<PluginManagerEvents, EventArgs>.AddHandler(PluginManagerEvents.Instance, "GameConnected", GameLoaded);
        }

        /// <summary>
        /// Runs whenever a bucket is added or removed; removing before adding keeps each bucket's
        /// list hooked once, not once per change.
        /// </summary>
        private void PerFamilyProfiles_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            foreach (var profileFamily in this.PerFamilyProfiles)
            {
                profileFamily.Profiles.CollectionChanged -= this.Profiles_CollectionChanged;
                profileFamily.Profiles.CollectionChanged += this.Profiles_CollectionChanged;
            }
            this.OnAvailableProfilesChanged();
        }

        /// <summary>
        /// Refreshes the current game, family and car from the plugin manager and picks the profile
        /// to use, all on the UI thread because the collections back bound views.
        /// </summary>
        private void GameLoaded(object sender, EventArgs e)
        {
            Application.Current.Dispatcher.Invoke(() =>
            {
                // Computed before CurrentProfileGame is replaced, since CurrentGameFamily reads
                // from it.
                bool hasFamilyChanged = CurrentGameFamily != PluginManager.Instance.GameFamily;
                this.CurrentProfileGame = new ActiveProfileGame()
                {
                    CurrentGame = PluginManager.Instance.GameName,
                    Family = PluginManager.Instance.GameFamily
                };
                CurrentCarId = PluginManager.Instance.LastCarId;

                // If the available profiles is changing the CurrentProfile will return null, so we call the function first to make sure we have the new colllection set as it will ensure default for this game family if needed.
                this.EnsureDefaultProfile();

                // Without per-game profiles the last used profile stays active, or the first
                // available one if its id is no longer found.
                if (!this.EnablePerGameProfile)
                {
                    var newProfile = this.AvailableProfiles.FirstOrDefault(i => i.ProfileId == LastUsedProfile) ?? this.AvailableProfiles.FirstOrDefault();
                    this.CurrentProfile = newProfile;
                }
                else
                {
                    switch (this.ProfileSwitchingMode)
                    {
                        case ProfileSwitchingMode.SingleActiveProfile:
                            // An unseen game gets an empty id stored, which matches no profile, so
                            // the search falls through to the game code and then the first
                            // profile.
                            Guid? lastGameProfileId = LastGameProfiles.GetOrAdd(CurrentGame?.ToLower() ?? "", () => Guid.Empty);
                            // Order of preference: the profile last chosen for this game, then the
                            // first whose GameCode equals the game name ignoring case, then the
                            // first available.
                            var currentProfile = this.AvailableProfiles.FirstOrDefault(i => i.ProfileId == lastGameProfileId)
                                    ?? this.AvailableProfiles.FirstOrDefault(i => string.Equals(this.CurrentGame, i.GameCode, StringComparison.InvariantCultureIgnoreCase))
                                ?? AvailableProfiles.FirstOrDefault();

                            var targetProfile = this.CurrentProfile = currentProfile ?? this.CurrentProfile;
                            if (this.CurrentProfile != targetProfile)
                                this.CurrentProfile = targetProfile;
                            break;
                        case ProfileSwitchingMode.BestMatch:
                            var gameAndCarProfile = this.AvailableProfiles.FirstOrDefault(i => i.IsMatch(CurrentGame, CurrentCarId));
                            // The stable OrderBy puts profiles without car choices first, so a
                            // game-wide profile wins over a car-specific one that also matches
                            // with a null car.
                            var gameProfile = this.AvailableProfiles.OrderBy(i => i.CarChoices.Count > 0 ? 1 : 0).FirstOrDefault(i => i.IsMatch(CurrentGame, null));
                            var anyGameProfile = this.AvailableProfiles.FirstOrDefault(i => i.IsMatch(null, null));
                            var firstProfile = this.AvailableProfiles.FirstOrDefault();
                            // For example, with no game-and-car match but a game-wide match, the
                            // game-wide profile is chosen even if an any-game profile exists
                            // earlier in the list.
                            var bestProfile = gameAndCarProfile ?? gameProfile ?? anyGameProfile ?? firstProfile;

                            // If there are no profiles at all the current one is kept; the
                            // CurrentProfile setter then ignores any profile not in the live
                            // collection.
                            var targetProfile2 = bestProfile ?? this.CurrentProfile;
                            if (this.CurrentProfile != targetProfile2)
                                this.CurrentProfile = targetProfile2;
                            break;
                    }
                }

                // A family change swaps the live bucket, so bound lists must re-read both
                // properties.
                if (hasFamilyChanged)
                {
                    this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(this.SortedProfiles)));
                    this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(AvailableProfiles)));
                }
            });
        }
        /// <summary>
        /// Guards creation of the default profile; the count is checked again inside the lock so
        /// two callers cannot both add one.
        /// </summary>
        protected object defaultProfileLock = new object();
        /// <summary>
        /// In family mode, creates a default profile for the current family when its bucket is
        /// empty, and does nothing while deserializing.
        /// </summary>
        protected virtual void EnsureDefaultProfile()
        {
            if (FilterByGameFamily && !IsDeserializing)
            {
                // Reading AvailableProfiles also creates the bucket for the current family if it
                // does not yet exist.
                var profiles = AvailableProfiles;

                if (profiles.Count == 0)
                    lock (defaultProfileLock)
                        if (profiles.Count == 0)
                        {
                            // For example, with the flight family current the new profile is named
                            // "Default Flight profile" and targets that family.
                            var profile = new TProfile()
                            {
                                Name = $"Default {CurrentGameFamily} profile",
                                Settings = this as TSettings,
                                TargetGameFamily = CurrentGameFamily,
                            };

                            SetProfileDefaults(profile);
                            // AddProfile sets Settings and the family again, runs InitProfile and
                            // renews a duplicated id.
                            AddProfile(profiles, profile);
                            OnProfileActivating(profile);
                        }
            }
        }

        public event EventHandler SettingsChanged;


        /// <summary>
        /// Stored form of the cycle setting; CycleForCurrentGame is a boolean view of it.
        /// </summary>
        private ProfilesCycleMode _ProfilesCycleMode;
        public ProfilesCycleMode ProfilesCycleMode
        {
            get => _ProfilesCycleMode;
            set
            {
                if (_ProfilesCycleMode == value)
                    return;

                _ProfilesCycleMode = value;
                // Raised along with the enum because the boolean view is derived from it.
                RaisePropertyChanged(nameof(CycleForCurrentGame));
                RaisePropertyChanged(nameof(ProfilesCycleMode));
            }
        }

        /// <summary>
        /// True maps to CurrentGame and false to AllGames, for a checkbox binding.
        /// </summary>
        [JsonIgnore]
        public bool CycleForCurrentGame
        {
            get => this.ProfilesCycleMode == ProfilesCycleMode.CurrentGame;
            set
            {
                if (this.CycleForCurrentGame == value)
                    return;

                this.ProfilesCycleMode = value? ProfilesCycleMode.CurrentGame : ProfilesCycleMode.AllGames;
                this.RaisePropertyChanged(nameof(CycleForCurrentGame));
            }
        }

        /// <summary>
        /// Builds the list NextProfile and PreviousProfile walk, in SortedProfiles order; any cycle
        /// mode other than the two handled throws NotSupportedException.
        /// </summary>
        private IList<TProfile> GetCycleList()
        {
            switch (this.ProfilesCycleMode)
            {
                case ProfilesCycleMode.AllGames:
                    return this.SortedProfiles.ToList();
                case ProfilesCycleMode.CurrentGame:
                    // Compares GameCode to the current game exactly, unlike the case-insensitive
                    // match used in SingleActiveProfile mode.
                    return SortedProfiles.Where(i => i.GameCode == CurrentGame).ToList();
            }

            throw new NotSupportedException();
        }

        /// <summary>
        /// Keeps the current profile when the cycle helper returns null; the setter then ignores
        /// the result if it is not in the live collection.
        /// </summary>
        public void NextProfile()
        {
            this.CurrentProfile = GetCycleList().NextCycleOrFirst(CurrentProfile) ?? CurrentProfile;
        }

        public void PreviousProfile()
        {
            this.CurrentProfile = GetCycleList().PreviousCycleOrLast(CurrentProfile) ?? CurrentProfile;
        }

        /// <summary>
        /// Defaults to true and is excluded from JSON, so it is true on every new or loaded
        /// instance until changed.
        /// </summary>
        private bool _EnablePerGameProfile = true;

        [JsonIgnore]
        public bool EnablePerGameProfile
        {
            get => _EnablePerGameProfile;
            set
            {
                if (_EnablePerGameProfile == value)
                    return;

                _EnablePerGameProfile = value;
                RaisePropertyChanged(nameof(EnablePerGameProfile));
            }
        }



        /// <summary>
        /// Finds the configured game whose code equals the current game name ignoring case, or
        /// null.
        /// </summary>
        [JsonIgnore]
        public SupportedGameManager CurrentGameManager => Configuration.Games.FirstOrDefault(i => i.Code.Equals(CurrentGame, StringComparison.InvariantCultureIgnoreCase));

        /// <summary>
        /// Starts as racing with no game name until Init or a game event sets the real values.
        /// </summary>
        private ActiveProfileGame _CurrentProfileGame = new ActiveProfileGame { Family = GameReaderCommon.GameFamily.Racing };
        public ActiveProfileGame CurrentProfileGame
        {
            get => _CurrentProfileGame;
            // Replaced with a new object on each game event; whether an unchanged game raises
            // PropertyChanged depends on the Equals of ActiveProfileGame.
            private set
            {
                if (Equals(_CurrentProfileGame, value))
                    return;

                _CurrentProfileGame = value;
                RaisePropertyChanged(nameof(CurrentProfileGame));
            }
        }

        [JsonIgnore]
        public string CurrentGame => CurrentProfileGame.CurrentGame;
        [JsonIgnore]
        public GameReaderCommon.GameFamily CurrentGameFamily => CurrentProfileGame.Family;

        [JsonIgnore]
        public bool CurrentGameFamilyIsFlight => CurrentGameFamily == GameReaderCommon.GameFamily.Flight;
        private string _CurrentCarId;

        [JsonIgnore]
        public string CurrentCarId
        {
            get => _CurrentCarId;
            set
            {
                if (string.Equals(_CurrentCarId, value, StringComparison.Ordinal))
                    return;

                _CurrentCarId = value;
                RaisePropertyChanged(nameof(CurrentCarId));
            }
        }

        protected virtual void OnCurrentGameChanged()
        {

        }

        /// <summary>
        /// Cached current profile; only trusted while its id equals activeProfileId and it is still
        /// in the live collection.
        /// </summary>
        TProfile _CurrentProfile;

        /// <summary>
        /// Serialized id of the active profile, which outlives the cached object so the profile can
        /// be found again after the live collection changes.
        /// </summary>
        [JsonPropertyAttribute]
        private Guid activeProfileId;

        /// <summary>
        /// The getter resolves the active profile lazily from the live collection; the setter
        /// accepts only members of that collection.
        /// </summary>
        [JsonIgnore]
        public TProfile CurrentProfile
        {
            get
            {
                if (FilterByGameFamily)
                    EnsureDefaultProfile();

                var profiles = AvailableProfiles;
                if (profiles.Count == 0)
                    return null;

                // If the value is still up to date and is a profile of this panel,  return it.
                if (_CurrentProfile != null && _CurrentProfile.ProfileId == activeProfileId && profiles.Contains(_CurrentProfile))
                    return _CurrentProfile;

                // Select the last active profile or the first of the filtered list
                _CurrentProfile = profiles.FirstOrDefaultFast(i => i.ProfileId == this.activeProfileId) ?? profiles[0];
                // Keeps the id in step when falling back to the first profile, so the next read
                // hits the cache.
                activeProfileId = _CurrentProfile.ProfileId;
                return _CurrentProfile;
            }
            set
            {
                // Setting the same object again does nothing.
                if (Equals(_CurrentProfile, value))
                    return;

                if (value != null)
                {
                    // A profile from another collection is refused, but PropertyChanged is still
                    // raised so bound controls show the unchanged value again.
                    if (!AvailableProfiles.Contains(value))
                    {
                        this.RaisePropertyChanged(this, nameof(CurrentProfile));
                        return;
                    }

                    this.activeProfileId = value.ProfileId;
                    this._CurrentProfile = value;

                    if (!EnablePerGameProfile)
                        LastUsedProfile = value.ProfileId;

                    // Derived classes get the new profile after the ids and cache are updated but
                    // before PropertyChanged is raised.
                    this.OnProfileActivating(value);

                    // Recorded under the lowercased game name, which is the key
                    // SingleActiveProfile mode looks up in GameLoaded.
                    LastGameProfiles[CurrentGame?.ToLower() ?? ""] = value.ProfileId;
                }
                else
                {
                    // activeProfileId is kept, so the next read of the getter selects the profile
                    // with that id again, or the first one.
                    _CurrentProfile = null;
                    OnCurrentProfileChanged();
                }

                this.RaisePropertyChanged(this, nameof(CurrentProfile));
            }
        }

        protected virtual void OnProfileActivating(TProfile newProfile)
        {

        }

        public virtual void OnCurrentProfileChanged()
        {
            CurrentProfileChanged?.Invoke(this, EventArgs.Empty);
        }

        public event EventHandler CurrentProfileChanged;

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Lets derived classes pick the sender and see every notification sent through the
        /// overloads below.
        /// </summary>
        protected virtual void RaisePropertyChanged(object source, string propertyName) => PropertyChanged?.Invoke(source, new PropertyChangedEventArgs(propertyName));

        protected void RaisePropertyChanged(string propertyName) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        protected void RaisePropertyChanged(PropertyChangedEventArgs eventArgs) => RaisePropertyChanged(this, eventArgs.PropertyName);

        /// <summary>
        /// Shared handler for user, built-in and family lists: it gives every member of the changed
        /// list this instance as Settings, so the whole list is walked, not only new items.
        /// </summary>
        private void Profiles_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            var profileCollection = sender as ObservableCollection<TProfile>;

            foreach (var newItem in profileCollection)
                newItem.Settings = this as TSettings;

            // The currently selected profile is no longer in the list of profile, set the current profile to null
            // and resync to find the item with same id than the old one
            if (profileCollection == this.AvailableProfiles && !profileCollection.Contains(_CurrentProfile))
                CurrentProfile = null;

            // Re-sorting and the AvailableProfilesChanged event follow every change, including
            // ones to a list that is not live.
            RefreshSortedProfiles();
            OnAvailableProfilesChanged();
        }

        /// <summary>
        /// Live profiles for display: current game first, then by game code, then game-wide before
        /// car-specific, then by first car model.
        /// </summary>
        [JsonIgnore]
        public IEnumerable<TProfile> SortedProfiles
        {
            get => AvailableProfiles.OrderBy(i => i.GameCode == CurrentGame ? 0 : 1 ).ThenBy(i => i.GameCode ?? "")
                    .ThenBy(i => i.CarChoices.Any() ? 1 : 0).ThenBy(i => i.CarChoices.FirstOrDefault()?.CarModel);
            // The getter builds a new sequence on each read, so Equals with null is never true and
            // any set simply raises PropertyChanged.
            set
            {

                if (Equals(this.SortedProfiles, value))
                    return;

                RaisePropertyChanged(nameof(SortedProfiles));
            }
        }

        public void RefreshSortedProfiles() => SortedProfiles = null;

        /// <summary>
        /// Folder the built-in profiles were loaded from; null until SetBuiltInProfilesPath runs,
        /// which keeps CanMakeBuiltIn false.
        /// </summary>
        [JsonIgnore]
        public string BuiltInProfilesPath
        {
            get => _BuiltInProfilesPath;
            private set
            {
                if (string.Equals(_BuiltInProfilesPath, value, StringComparison.Ordinal))
                    return;

                _BuiltInProfilesPath = value;
                RaisePropertyChanged(nameof(CanMakeBuiltIn));
                RaisePropertyChanged(nameof(BuiltInProfilesPath));
            }
        }
        private string _BuiltInProfilesPath;

        /// <summary>
        /// Reloads BuiltInProfiles from every file with FileExtension in path; a missing folder
        /// leaves the list empty and HasBuiltInProfiles false.
        /// </summary>
        public void SetBuiltInProfilesPath(string path, bool makebuiltInAllowed)
        {
            this.MakebuiltInAllowed = makebuiltInAllowed;
            BuiltInProfiles.Clear();

            // Try to load built in profiles

            if (Directory.Exists(path))
            {
                foreach (var filePath in path.GetFilesWithExtension(FileExtension))
                {
                    try
                    {
                        var importedProfile = filePath.FromJsonFile<TProfile>();
                        // The first file with a given id wins; later files with the same id are
                        // logged and skipped.
                        if (!BuiltInProfiles.Any(i => i.ProfileId == importedProfile.ProfileId))
                        {
                            importedProfile.IsBuiltIn = true;
                            BuiltInProfiles.Add(importedProfile);
                        }
                        else
                        {
                            Logging.Current.Error($"Two profiles with the same unique id exists in { path }, { Path.GetFileName(filePath) } got ignored");
                        }
                    }
                    catch (Exception e)
                    {
                        // One unreadable file is logged and skipped without stopping the others.
                        Logging.Current.Error($"An error occured while loading the built in profile {filePath} {e.ToString()}");
                    }
                }
            }

            this.BuiltInProfilesPath = path;
            this.HasBuiltInProfiles = BuiltInProfiles.Any();
        }

        /// <summary>
        /// Set after each reload; a change switches UseBuiltInProfilesEx and so the live
        /// collection, which is why so many notifications follow.
        /// </summary>
        [JsonIgnore]
        public bool HasBuiltInProfiles
        {
            get => _HasBuiltInProfiles;
            private set
            {
                if (_HasBuiltInProfiles == value)
                    return;

                _HasBuiltInProfiles = value;

                this.RaisePropertyChanged(nameof(UseBuiltInProfilesEx));
                this.RaisePropertyChanged(nameof(LastUsedProfile));
                this.OnAvailableProfilesChanged();
                this.RaisePropertyChanged(nameof(AvailableProfiles));
                this.OnCurrentProfileChanged();
                this.RaisePropertyChanged(nameof(CurrentProfile));
                this.RaisePropertyChanged(nameof(SortedProfiles));
                this.RaisePropertyChanged(nameof(HasBuiltInProfiles));
            }
        }
        private bool _HasBuiltInProfiles;

        public TProfile FindProfile(Guid profileId, bool builtin)
        {
            if (builtin)
                return BuiltInProfiles.FirstOrDefault(i => i.ProfileId == profileId);

            return AvailableProfiles.FirstOrDefault(i => i.ProfileId == profileId);
        }

        /// <summary>
        /// Populate with a false default means a settings file without this member loads with
        /// built-in profiles off.
        /// </summary>
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Populate), DefaultValue(false)]
        public bool UseBuiltInProfiles { get => _UseBuiltInProfiles;
            private set
            {
                if (_UseBuiltInProfiles == value)
                    return;

                _UseBuiltInProfiles = value;

                this.RaisePropertyChanged(nameof(UseBuiltInProfilesEx));
                this.RaisePropertyChanged(nameof(LastUsedProfile));
                this.OnAvailableProfilesChanged();
                this.RaisePropertyChanged(nameof(AvailableProfiles));
                this.OnCurrentProfileChanged();
                this.RaisePropertyChanged(nameof(CurrentProfile));
                this.RaisePropertyChanged(nameof(SortedProfiles));
                this.RaisePropertyChanged(nameof(UseBuiltInProfiles));
            }
        }
        private bool _UseBuiltInProfiles;
        /// <summary>
        /// Built-in profiles are used only when some exist and the user chose them; setting it
        /// writes the stored choice.
        /// </summary>
        [JsonIgnore]
        public bool UseBuiltInProfilesEx { get => HasBuiltInProfiles && UseBuiltInProfiles;
            set
            {

                if (this.UseBuiltInProfilesEx == value)
                    return;

                this.UseBuiltInProfiles = value;

                this.RaisePropertyChanged(nameof(LastUsedProfile));
                this.OnAvailableProfilesChanged();
                this.RaisePropertyChanged(nameof(AvailableProfiles));
                this.OnCurrentProfileChanged();
                this.RaisePropertyChanged(nameof(CurrentProfile));
                this.RaisePropertyChanged(nameof(SortedProfiles));
                this.RaisePropertyChanged(nameof(UseBuiltInProfilesEx));
            }
        }

        /// <summary>
        /// The collection every selection reads: the current family's bucket in family mode, else
        /// built-in or user profiles.
        /// </summary>
        [JsonIgnore]
        public ObservableCollection<TProfile> AvailableProfiles
        {
            get
            {
                // The bucket is created on first read for a family, so reading this can add to
                // PerFamilyProfiles and raise its change handler.
                if (FilterByGameFamily)
                    return this.PerFamilyProfiles.FindOrAdd(i => i.Family == CurrentGameFamily,
                        () => new ProfilesFamily<TProfile, TSettings>() { Family = CurrentGameFamily }).Profiles;
                return UseBuiltInProfilesEx ? BuiltInProfiles : Profiles;
            }
        }

        private void OnAvailableProfilesChanged()
        {
            AvailableProfilesChanged?.Invoke(this, new EventArgs());
        }

        public event EventHandler AvailableProfilesChanged;

        /// <summary>
        /// For example, a filter of "Profiles|*.json" gives ".json": the last segment, with the
        /// leading star and spaces removed.
        /// </summary>
        [JsonIgnore]
        public virtual string FileExtension => FileFilter.Split('|').Last().TrimStart('*').Trim();
        /// <summary>
        /// Hook for derived classes to fill a newly created default profile before it is added.
        /// </summary>
        public virtual void SetProfileDefaults(TProfile p)
        { }

        /// <summary>
        /// Needs both a folder and the permission passed to SetBuiltInProfilesPath.
        /// </summary>
        [JsonIgnore]
        public bool CanMakeBuiltIn => BuiltInProfilesPath != null && this.MakebuiltInAllowed;

        [JsonIgnore]
        public bool MakebuiltInAllowed { get => _MakebuiltInAllowed;
            private set
            {
                if (_MakebuiltInAllowed == value)
                    return;
                _MakebuiltInAllowed = value;
                this.RaisePropertyChanged(nameof(CanMakeBuiltIn));
                this.RaisePropertyChanged(nameof(MakebuiltInAllowed));
            }
        }
        private bool _MakebuiltInAllowed;

        /// <summary>
        /// Deletes the file named after the profile id in the built-in folder, then reloads the
        /// folder; the reload builds new objects, so each is initialized again.
        /// </summary>
        public void RemoveBuiltinProfile(TProfile profile)
        {
            if (BuiltInProfilesPath != null && this.CanMakeBuiltIn)
            {
                var fileToDelete = Path.Combine(BuiltInProfilesPath, profile.ProfileId.ToString() + FileExtension);

                if (File.Exists(fileToDelete))
                {
                    File.Delete(fileToDelete);

                    SetBuiltInProfilesPath(BuiltInProfilesPath, this.MakebuiltInAllowed);

                    // Init Profiles

                    foreach (var p in BuiltInProfiles)
                        InitProfile(p);
                }
            }
        }

        /// <summary>
        /// Saves the profile as a file named after its id in the built-in folder, creating the
        /// folder if needed, then reloads and initializes the built-in list.
        /// </summary>
        public void MakeBuiltIn(TProfile profile)
        {
            // Save profile to the built in directory

            if (BuiltInProfilesPath != null)
            {
                Directory.CreateDirectory(BuiltInProfilesPath);
                profile.ToJsonFile(Path.Combine(BuiltInProfilesPath, profile.ProfileId.ToString() + FileExtension));
                
                // When that relative folder exists next to the working directory, a second copy is
                // written there as well.
                if (Directory.Exists("..\\..\\SimHubWPF\\DevicesDefaults"))
                {
                    profile.ToJsonFile(Path.Combine("..\\..\\SimHubWPF\\DevicesDefaults\\..", BuiltInProfilesPath, profile.ProfileId.ToString() + FileExtension));
                }
                SetBuiltInProfilesPath(BuiltInProfilesPath, this.MakebuiltInAllowed);

                // Init Profiles

                foreach (var p in BuiltInProfiles)
                    InitProfile(p);
            }
        }

        /// <summary>
        /// A built-in add only writes the file and reloads; it does not add the profile to the user
        /// list.
        /// </summary>
        public void AddProfile(TProfile p, bool builtIn = false)
        {
            if (builtIn)
            {
                MakeBuiltIn(p);
                return;
            }

            // Adds to whichever collection is live now, so in family mode the profile joins the
            // current family's bucket.
            AddProfile(AvailableProfiles, p);
        }

        public GameReaderCommon.GameFamily GetCurrentGameTargetFamily() => CurrentGameFamily;

        /// <summary>
        /// Ties the profile to these settings and to the current family, initializes it, adds it,
        /// then renews duplicated ids.
        /// </summary>
        protected void AddProfile(ObservableCollection<TProfile> target, TProfile p)
        {
            p.Settings = this as TSettings;
            if (FilterByGameFamily)
                p.TargetGameFamily = CurrentGameFamily;
            this.InitProfile(p);
            target.Add(p);

            // auto fix duplicated profiles ids
            foreach (var i in target.GroupBy(i => i.ProfileId).Where(i => i.Count() > 1).SelectMany(i => i.Skip(1)))
                i.ProfileId = Guid.NewGuid();

            this.RefreshSortedProfiles();
        }

        /// <summary>
        /// Initializes every loaded profile and takes the current game, family and car from the
        /// plugin manager; unlike GameLoaded it does not pick a profile.
        /// </summary>
        public virtual void Init()
        {
            if (FilterByGameFamily)
            {
                // Init Per Game Family Collections
                foreach (var profile in this.PerFamilyProfiles.SelectMany(i => i.Profiles))
                    InitProfile(profile);
            }
            else
            {
                // Init Custom Profiles
                foreach (var profile in Profiles)
                    InitProfile(profile);

                // Init Built-In Profiles
                foreach (var profile in BuiltInProfiles)
                    InitProfile(profile);
            }

            CurrentProfileGame = new ActiveProfileGame()
            {
                CurrentGame = PluginManager.Instance.GameName,
                Family = PluginManager.Instance.GameFamily
            };
            CurrentCarId = PluginManager.Instance.LastCarId;
        }

        /// <summary>
        /// Moves the selection off the profile before removal so the collection handler does not
        /// have to clear it, then removes it from the live list and the flat list.
        /// </summary>
        public void RemoveProfile(TProfile p)
        {
            if (p.IsBuiltIn)
            {
                RemoveBuiltinProfile(p);
                return;
            }

            // If the removed profile was the only one, the setter receives null and clears the
            // selection.
            if (CurrentProfile == p)
                CurrentProfile = AvailableProfiles.FirstOrDefault(i => i != p);
            AvailableProfiles.Remove(p);
            Profiles.Remove(p);


            RefreshSortedProfiles();
        }

        /// <summary>
        /// Built-in removal goes through the file-deleting path; otherwise only the flat Profiles
        /// list is searched for the id.
        /// </summary>
        public void RemoveProfile(Guid profileId, bool builtIn = false)
        {
            if (builtIn)
            {
                var builtInProfileTarget = BuiltInProfiles.Where(i => i.ProfileId == profileId).FirstOrDefault();
                if (builtInProfileTarget != null)
                {
                    RemoveBuiltinProfile(builtInProfileTarget);
                    RefreshSortedProfiles();
                }

                return;
            }

            var profileTarget = Profiles.FirstOrDefault(i => i.ProfileId == profileId);
            if (profileTarget != null)
                RemoveProfile(profileTarget);
        }

        #endregion
    }
}
