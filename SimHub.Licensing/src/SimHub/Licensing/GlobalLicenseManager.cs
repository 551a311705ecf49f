/*
 * Keeps a process-wide list of licences, validates each key as it is added, and reports every
 * change to the host and to StateChanged listeners. SetStorage loads the host's stored licences
 * and then keeps the host's delegates for writing the list back and for opening dialogs. Each
 * added licence gets a new LicenceStatus, which parses and signature-checks the key XML and looks
 * up its id in UnauthorizedProviders. A status raises UpdatedEvent when it becomes banned or
 * expired, and the manager then prunes the list and publishes it again. Feature queries count only
 * statuses that are licensed, not expired, not banned and list the feature.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Xml;
using SimHub.Licensing.Internal;
using 맨;

namespace SimHub.Licensing
{
    public static class GlobalLicenseManager
    {
        /// <summary>
        /// Shared mutable list behind every query. The same list object is passed to _setLicences
        /// and to each LicenceInfo.
        /// </summary>
        private static List<Licence> _licences = new List<Licence>();
        /// <summary>
        /// Null until SetStorage runs, so changes made before then reach only StateChanged.
        /// </summary>
        private static Action<List<Licence>> _setLicences;
        /// <summary>
        /// Null until SetStorage runs, and AddLicenceFromFile awaits it directly, so SetStorage
        /// must run first.
        /// </summary>
        private static Func<FrameworkElement, Task> _addLicenceFromFileDelegate;
        /// <summary>
        /// Returns 60 for a usable Base licence whose id parses to a non-empty GUID, for an active
        /// motion trial timer, or for a trial started under 10 seconds ago, and 10 otherwise. For
        /// example, a trial started 4 seconds ago gives 60, and one started 12 seconds ago with no
        /// other case gives 10.
        /// </summary>
        internal static double HeartBeatIntervalSeconds()
        {
            if (_licences.Any(l => l.Status().HasSpecificLicense(AvailableFeature.Base)))
            {
                // Takes only the first Base licence. A null or unparsable id skips this branch and
                // falls through to the later checks.
                var guid = _licences.FirstOrDefault(l => l.Status().HasSpecificLicense(AvailableFeature.Base))?.Status()?.LicenseId();

                if (Guid.TryParse(guid, out Guid licenceId) && licenceId != Guid.Empty)
                {
                    return 60;
                }
            }

            if (SessionTimer.Instance.IsActive())
            {
                return 60;
            }

            var lastTrial = TrialDate;
            if (lastTrial != null)
            {
                var diff = DateTime.UtcNow - lastTrial.Value;
                if (diff.TotalSeconds < 10)
                {
                    return 60;
                }
            }

            return 10;
        }

        public static void StartTrial()
        {
            // Only the first call records the time; later calls keep that start.
            TrialDate = TrialDate ?? DateTime.UtcNow;
        }

        /// <summary>
        /// "*.txt" is trimmed to ".txt" and matched as a case-insensitive suffix, so "A.TXT" is
        /// included. Subdirectories are not searched.
        /// </summary>
        public static string[] GetFilesWithExtension(string directory, string extension)
        {
            extension = extension.TrimStart('*');
            return Directory
                .GetFiles(directory)
                .Where(s => s.EndsWith(extension, StringComparison.OrdinalIgnoreCase))
                .ToArray();
        }

        public static void SetStorage(Func<List<Licence>> GetLicences,
            Action<List<Licence>> setLicences,
            Func<FrameworkElement, Task> addLicenceFromFile,
            Func<FrameworkElement, Task> showLicenceManager)
        {
            // Gives the unauthorized-id list a short wait to load before stored licences are
            // checked against it; GetLicenceInfos(string) waits 3000 instead.
            UnauthorizedProviders.Instance.WaitLoaded(100);

            foreach (var licence in GetLicences())
            {
                // AddLicence throws for a malformed or badly signed key. Swallowing that keeps one
                // bad stored entry from stopping the rest.
                try
                {
                    AddLicence(licence);
                }
                catch
                {
                }
            }

            // On a first call these are still null during the loop above, so loading the stored
            // licences does not write them back.
            _setLicences = setLicences;
            _addLicenceFromFileDelegate = addLicenceFromFile;
            ShowLicenceManagerDelegate = showLicenceManager;
        }

        public static Func<FrameworkElement, Task> ShowLicenceManagerDelegate { get; set; }

        public static async Task AddLicenceFromFile(FrameworkElement owner)
        {
            await _addLicenceFromFileDelegate(owner);
        }

        public static async Task ShowLicenceManager(FrameworkElement owner)
        {
            await ShowLicenceManagerDelegate(owner);
        }

        public static bool AddLicence(string key)
        {
            return AddLicence(new Licence(key));
        }

        public static bool AddLicence(Licence licence)
        {
            // A fresh status replaces any previous one. The subscription lets later bans and
            // expiries prune the list. UpdateStatus throws on an invalid key, and then nothing is
            // added.
            licence.Status(new LicenceStatus());
            licence.Status().UpdatedEvent += LicenceOnUpdatedEvent;
            licence.Status().UpdateStatus(licence.GrantedLicenseKey());

            // A valid licence first evicts any stored licence with the same feature list in the
            // same order. New [Base, Motion] removes an old [Base, Motion], but not [Motion, Base]
            // or [Base].
            if (licence.Status().IsLicenced())
            {
                _licences.RemoveAll(l =>
                    l.Status().AvailableFeatures().SequenceEqual(licence.Status().AvailableFeatures()));
            }

            // Banned licences are never stored, while expired ones are. A duplicate LicenseId is
            // skipped, but a valid licence re-added with the same features has already evicted its
            // old copy above and so replaces it.
            if (!licence.Status().IsBanned())
            {
                if (licence.Status().IsLicenced() || licence.Status().IsExpired())
                {
                    if (!_licences.Any(l => l.Status().LicenseId() == licence.Status().LicenseId()))
                    {
                        _licences.Add(licence);
                        // The revocation check runs only for entries actually added here.
                        licence.Status().CheckForRevocateOfflineLicenceInBackground();
                    }
                }
            }

            // Publishes even when nothing was added, so callers always see a refresh.
            _setLicences?.Invoke(_licences);
            StateChanged?.Invoke(null, null);

            // An expired licence can be stored and still return false.
            return licence.Status().IsLicenced();
        }

        /// <summary>
        /// Runs for any status update. It drops banned entries and then calls AddAddons(true) on
        /// the expired ones.
        /// </summary>
        private static void LicenceOnUpdatedEvent(object sender, EventArgs e)
        {
            _licences.RemoveAll(l => l.Status().IsBanned());
            foreach (var licence in _licences.Where(l => l.Status().IsExpired()))
            {
                licence.AddAddons(true);
            }

            _setLicences?.Invoke(_licences);
            StateChanged?.Invoke(null, null);
        }

        /// <summary>
        /// OrderBy on a bool puts false first, so unlicensed entries come first. Entries with Base
        /// come next, then those with fewer features. For example, an expired [Motion] sorts before
        /// a valid [Base, Motion], which sorts before a valid [Motion].
        /// </summary>
        public static IEnumerable<LicenceInfo> GetLicenceInfos()
        {
            return _licences
                .OrderBy(l => l.Status().IsLicenced())
                .ThenBy(l => l.Status().AvailableFeatures().Contains(AvailableFeature.Base) ? 0 : 1)
                .ThenBy(l => l.Status().AvailableFeatures().Count())
                .Select((Licence l) => new LicenceInfo(l, _licences)).ToList();
        }

        /// <summary>
        /// Checks a key without adding it to the list. It throws for a banned key or an invalid
        /// key. It returns null after notifying the server when ActivationClient reports the id as
        /// authorized, and also when the key is neither a trial nor licensed.
        /// </summary>
        public static LicenceInfo GetLicenceInfos(string key)
        {
            var licence = new Licence(key);
            licence.Status(new LicenceStatus());
            licence.Status().UpdateStatus(licence.GrantedLicenseKey());
            UnauthorizedProviders.Instance.WaitLoaded(3000);

            if (licence.Status().IsBanned())
                throw new BannedLicenceException();

            if (ActivationClient.IsAuthorized(licence.Status().LicenseId()))
            {
                // Runs in the background and is not awaited, so the message box shows without
                // waiting for the server.
                Task.Run(() => ActivationClient.NotifyServer(licence.Status().LicenseId()));
                System.Windows.Forms.MessageBox.Show(LicensingStrings.LicenceExpiredMessage(), LicensingStrings.LicenceExpiredCaption());
                return null;
            }

            if (licence.IsTrial() || licence.Status().IsLicenced())
            {
                var result = new LicenceInfo(licence, _licences);
                return result;
            }

            return null;
        }

        /// <summary>
        /// Removes every entry with this id. ToList takes a copy first, because removing from
        /// _licences while enumerating it would throw InvalidOperationException.
        /// </summary>
        public static void RemoveLicence(string licenseId)
        {
            foreach (var licence in _licences
                .Where(l => l.Status().LicenseId() == licenseId)
                .ToList())
            {
                _licences.Remove(licence);
                // The server is notified once for each removed entry.
                licence?.Status()?.RemoveLicenceInBackground();
            }

            StateChanged?.Invoke(null, null);
            _setLicences?.Invoke(_licences);
        }

        public static event EventHandler StateChanged;

        public static bool HasBaseLicense
        {
            get
            {
                for (int i = 0; i < _licences.Count; i++)
                {
                    if (_licences[i].Status().HasSpecificLicense(AvailableFeature.Base))
                    {
                        return true;
                    }
                }

                return false;
            }
        }

        /// <summary>
        /// The id of the first usable Base licence, or null when there is none.
        /// </summary>
        public static string LicenseId
        {
            get { return _licences.FirstOrDefault(l => l.Status().HasSpecificLicense(AvailableFeature.Base))?.Status()?.LicenseId(); }
        }

        private static DateTime? _trialDate;

        /// <summary>
        /// Written only by StartTrial and held in memory only, so a new process starts with no
        /// trial date.
        /// </summary>
        private static DateTime? TrialDate
        {
            get { return _trialDate; }
            set { _trialDate = value; }
        }

        /// <summary>
        /// Base and Motion may come from different licences. Licence A with [Base] and licence B
        /// with [Motion] gives true, and the loop stops once both are found.
        /// </summary>
        public static bool HasActiveMotionLicence()
        {
            var licences = _licences;
            bool hasBase = false, hasMotion = false;
            for (int i = 0; i < licences.Count; i++)
            {
                var status = licences[i].Status();
                if (!hasBase && status.HasSpecificLicense(AvailableFeature.Base))
                {
                    hasBase = true;
                }

                if (!hasMotion && status.HasSpecificLicense(AvailableFeature.Motion))
                {
                    hasMotion = true;
                }

                if (hasBase && hasMotion)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Unlike HasActiveMotionLicence, this does not require a Base licence.
        /// </summary>
        public static bool HasMotionLicence()
        {
            var licences = _licences;
            for (int i = 0; i < licences.Count; i++)
            {
                if (licences[i].Status().HasSpecificLicense(AvailableFeature.Motion))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// These four members pass straight through to the SessionTimer singleton. While it is
        /// active, the heartbeat interval is 60.
        /// </summary>
        public static void StartMotionTrial()
        {
            SessionTimer.Instance.Start();
        }

        public static void SuspendMotionTrial()
        {
            SessionTimer.Instance.Stop();
        }

        public static TimeSpan MotionTrialRemainingTime()
        {
            return SessionTimer.Instance.GetRemaining();
        }

        public static bool MotionTrialActive()
        {
            return SessionTimer.Instance.IsActive();
        }
    }
}

namespace SimHub.Licensing.Internal
{
    /// <summary>
    /// Holds the validated state of one key. Only ProcessValidationResult and OnLicenceExpired
    /// change the flags, and LicenceKey is the only setter other classes can reach.
    /// </summary>
    internal class LicenceStatus
    {
        private LicenceResponse _response;
        public event EventHandler UpdatedEvent;
        private bool _isBanned;
        private ReadOnlyCollection<AvailableFeature> _addons;
        private DateTime _expireDate;
        private bool _isLicensed;
        private string _name;
        private string _licenseId;
        private string _licenceKey;
        private bool _isExpired;

        internal LicenceStatus()
        {
        }

        internal bool IsBanned()
        {
            return _isBanned;
        }

        private void IsBanned(bool value)
        {
            _isBanned = value;
        }

        internal ReadOnlyCollection<AvailableFeature> AvailableFeatures()
        {
            return _addons;
        }

        private void AvailableFeatures(ReadOnlyCollection<AvailableFeature> value)
        {
            _addons = value;
        }

        public DateTime ExpireDate()
        {
            return _expireDate;
        }

        private void ExpireDate(DateTime value)
        {
            _expireDate = value;
        }

        internal bool IsLicenced()
        {
            return _isLicensed;
        }

        private void IsLicenced(bool value)
        {
            _isLicensed = value;
        }

        /// <summary>
        /// All four conditions must hold. The expired flag is set only through OnLicenceExpired.
        /// </summary>
        internal bool HasSpecificLicense(AvailableFeature feature)
        {
            return IsLicenced() && !IsExpired() && AvailableFeatures().Contains(feature) && !IsBanned();
        }

        internal string Name()
        {
            return _name;
        }

        private void Name(string value)
        {
            _name = value;
        }

        internal string LicenseId()
        {
            return _licenseId;
        }

        private void LicenseId(string value)
        {
            _licenseId = value;
        }

        internal string LicenceKey()
        {
            return _licenceKey;
        }

        internal void LicenceKey(string value)
        {
            _licenceKey = value;
        }

        internal bool IsExpired()
        {
            return _isExpired;
        }

        private void IsExpired(bool value)
        {
            _isExpired = value;
        }

        /// <summary>
        /// Throws from ParseLicenseResponse for malformed or unsigned keys.
        /// </summary>
        public void UpdateStatus(string key)
        {
            ProcessValidationResult(key);
        }

        /// <summary>
        /// The task is not awaited. CheckRevocation swallows its own failures.
        /// </summary>
        internal void CheckForRevocateOfflineLicenceInBackground()
        {
            Task.Run(() => CheckRevocation());
        }

        /// <summary>
        /// Any exception, including one from EnsureValid, yields an empty list. With no attributes,
        /// a licence type of None grants Base alone. Otherwise the comma-separated names under the
        /// features key are parsed case-insensitively, and names that are not enum members are
        /// dropped, so "base,Motion,foo" gives Base and Motion.
        /// </summary>
        private List<AvailableFeature> ParseFeatures(LicenceResponse license)
        {
            try
            {
                var features = new List<AvailableFeature>();
                license.EnsureValid();

                var payload = license.Attributes();
                if (!payload.Any())
                {
                    if (license.LicenseType() == Rhino.Licensing.LicenseType.None)
                    {
                        features.Add(AvailableFeature.Base);
                    }

                    return features;
                }

                if (payload.TryGetValue(LicensingStrings.FeaturesKey(), out string data))
                {
                    foreach (var nameClaimValue in data.Split(','))
                    {
                        if (Enum.TryParse(nameClaimValue, true, out AvailableFeature feature))
                        {
                            features.Add(feature);
                        }
                    }
                }

                return features;
            }
            catch
            {
                return new List<AvailableFeature>();
            }
        }

        private void OnLicenceExpired(DateTime expiredAt)
        {
            UpdatedEvent?.Invoke(this, new EventArgs());
            IsLicenced(false);
            IsExpired(true);
        }

        /// <summary>
        /// The key is stored before parsing so AssureValidationResult can run it again later. If
        /// parsing throws, the other fields keep their previous values.
        /// </summary>
        private void ProcessValidationResult(string validationResult)
        {
            LicenceKey(validationResult);

            var response = ParseLicenseResponse(validationResult);
            // Removing before adding keeps exactly one subscription across repeated calls. The
            // weak manager does not hold this status alive.
            WeakEventManager<UnauthorizedProviderEvents, EventArgs>.RemoveHandler(UnauthorizedProviderEvents.Instance,
                LicensingStrings.UnauthorizedEventName(), AssureValidationResult);
            WeakEventManager<UnauthorizedProviderEvents, EventArgs>.AddHandler(UnauthorizedProviderEvents.Instance,
                LicensingStrings.UnauthorizedEventName(), AssureValidationResult);
            // The id is matched in lowercase GUID form.
            if (UnauthorizedProviders.Instance.Contains(response.LicenseId().ToString().ToLower()))
            {
                // Only the first detection raises the event, notifies the server and shows the
                // message. Every detection clears the licensed flag and leaves the other fields
                // unchanged.
                if (!IsBanned())
                {
                    IsBanned(true);
                    UpdatedEvent?.Invoke(this, new EventArgs());
                    Task.Run(() => ActivationClient.NotifyServer(response.LicenseId().ToString()));
                    System.Windows.Forms.MessageBox.Show(LicensingStrings.BannedLicenceMessage());
                }

                IsLicenced(false);
                return;
            }

            IsLicenced(response.IsValid());
            ExpireDate(response.ExpireDate());
            Name(response.Name());
            LicenseId(response.LicenseId().ToString());
            AvailableFeatures(ParseFeatures(response).AsReadOnly());
            _response = response;
        }

        private LicenceResponse ParseLicenseResponse(string validationResult)
        {
            XmlDocument xmlDocument = null;
            try
            {
                xmlDocument = new XmlDocument();
                // A null resolver keeps LoadXml from fetching external DTDs or entities.
                xmlDocument.XmlResolver = null;
                xmlDocument.LoadXml(validationResult);
            }
            catch
            {
                IsLicenced(false);
                throw new Exception(LicensingStrings.InvalidLicenceMessage());
            }

            LicenceResponse response;
            // Keys without the licence node go through the legacy parser and are accepted only
            // with a valid signature and no attributes. Newer keys need a valid signature and a
            // key version of 1 or 2, so "2" passes and "0" or "3" throws.
            if (xmlDocument.SelectSingleNode(LicensingStrings.LicenceNodeXPath()) == null)
            {
                response = LicenceResponseParser.ParseLegacy(validationResult);
                response.SetLicenseExpiredHandler(OnLicenceExpired);
                if (response.IsSignatureValid() && response.Attributes().Count == 0)
                {
                    return response;
                }
            }
            else
            {
                response = LicenceResponseParser.Parse(validationResult);
                response.SetLicenseExpiredHandler(OnLicenceExpired);
                if (response.IsSignatureValid()
                    && response.Attributes().TryGetValue(LicensingStrings.KeyVersionKey(), out var keyVersion)
                    && int.TryParse(keyVersion, out var versionNum) && versionNum <= 2 && versionNum > 0)
                {
                    return response;
                }
            }

            IsLicenced(false);
            throw new Exception(LicensingStrings.InvalidLicenceMessage());
        }

        /// <summary>
        /// Runs when the unauthorized list raises its event. If this id is now listed, reprocessing
        /// takes the ban path, and a first ban then raises UpdatedEvent twice. Errors are
        /// swallowed.
        /// </summary>
        private void AssureValidationResult(object sender, EventArgs e)
        {
            try
            {
                if (UnauthorizedProviders.Instance.Contains(LicenseId()?.ToLower()))
                {
                    ProcessValidationResult(LicenceKey());
                    UpdatedEvent?.Invoke(this, new EventArgs());
                }
            }
            catch
            {
            }
        }

        internal void RemoveLicenceInBackground()
        {
            ActivationClient.NotifyServerWithSuffix(LicenseId());
        }

        /// <summary>
        /// Failures are swallowed so the background task from
        /// CheckForRevocateOfflineLicenceInBackground does not fault.
        /// </summary>
        private void CheckRevocation()
        {
            try
            {
                ActivationClient.NotifyServerAlternate(LicenseId());
            }
            catch
            {
            }
        }
    }
}

namespace SimHub.Licensing
{
    public static class LicenseManagerHelpersInfo
    {
        public static string AppVersion { get; set; }
    }
}
