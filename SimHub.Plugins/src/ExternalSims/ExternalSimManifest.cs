using Newtonsoft.Json;
using SimHub.Plugins.ExternalSims.Fields.StandardFields;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;
using System.Text;
using System.Windows.Media.Imaging;
using SimHub.Plugins.ExternalSims.Parser;

namespace SimHub.Plugins.ExternalSims
{
    /// <summary>
    /// Represents an external simulator.
    /// </summary>
    public class ExternalSimManifest : INotifyPropertyChanged
    {
        /// <summary>
        /// Get-only: on load, Newtonsoft adds the JSON entries to this existing collection. The
        /// settings panel edits entry [0], so it expects at least one entry.
        /// </summary>
        public ObservableCollection<ExternalSimProcessDetection> DetectionProcesses { get; } = new ObservableCollection<ExternalSimProcessDetection>();

        public TelemetryBehaviour TelemetryBehaviour { get; }

        public TelemetryDefinition TelemetryDefinition { get; }

        public event PropertyChangedEventHandler? PropertyChanged;

        /// <summary>
        /// The children get their back-reference first so that their setters can reach
        /// DefinitionChanged. Subscribing to its own PropertyChanged means every notification,
        /// including those of the computed signatures, triggers another recompute. That re-entry
        /// stops only because the signature and length setters ignore unchanged values.
        /// </summary>
        public ExternalSimManifest()
        {
            this.TelemetryBehaviour = new TelemetryBehaviour(this);
            this.TelemetryDefinition = new TelemetryDefinition(this);
            this.PropertyChanged += ExternalSimManifest_PropertyChanged;
        }

        private void ExternalSimManifest_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            this.DefinitionChanged();
        }

        /// <summary>
        /// New manifests get a fresh ID and V3. A manifest loaded from JSON without ManagerVersion
        /// keeps the V1 default.
        /// </summary>
        public static ExternalSimManifest CreateNew()
        {
            return new ExternalSimManifest()
            {
                UniqueId = Guid.NewGuid(),
                ManagerVersion = ExternalSimManagerVersion.V3
            };
        }

        private ExternalSimManagerVersion _managerVersion = ExternalSimManagerVersion.V1;
        public ExternalSimManagerVersion ManagerVersion
        {
            get
            {
                return _managerVersion;
            }
            set
            {
                if (_managerVersion == value) return;
                _managerVersion = value;
                this.DefinitionChanged();
                OnPropertyChanged(nameof(this.ManagerVersion));
            }
        }

        /// <summary>
        /// Set through the OnDeserializing/OnDeserialized callbacks, so that the many setter calls
        /// made while loading do not recompute on a half-filled object.
        /// </summary>
        private bool IsDeserializing;

        /// <summary>
        /// Called at the beginning of deserialization
        /// </summary>
        /// <param name="context"></param>
        [OnDeserializing]
        internal void OnDeserializingMethod(StreamingContext context)
        {
            IsDeserializing = true;
        }

        /// <summary>
        /// Called at the end of deserialization
        /// </summary>
        /// <param name="context"></param>
        [OnDeserialized]
        internal void OnDeserializedMethod(StreamingContext context)
        {
            // Clear the flag before recomputing, or DefinitionChanged would return immediately.
            IsDeserializing = false;
            this.DefinitionChanged();
        }

        /// <summary>
        /// Must be called when a property of the manifest and all nested properties
        /// are changed.
        /// For simplicity, it may be called even if a change is not impacting.
        /// It will simply trigger a recompilation of fields.
        /// </summary>
        internal void DefinitionChanged()
        {
            if (IsDeserializing) return;
            // Guid.ToString() uses the dashed "D" format, so this signature depends only on the ID
            // value.
            this.GameSignature = Crc32.Compute(this.UniqueId.ToString());
            this.TelemetrySignature = Crc32.Compute(this.TelemetryDefinition.GetStringSignature());
            this.PacketLength = ExternalSimTelemetryParser.GetExpectedPacketLength(this);
            // Raised last, so handlers see both signatures and the packet length already updated.
            this.OnDefinitionChanged?.Invoke(this, EventArgs.Empty);
        }

        private string? manifestFileName;
        [JsonIgnore]
        public string? ManifestFileName
        {
            get
            {
                return manifestFileName;
            }
            // Only LoadFromFile, LoadFromString and SaveToFile set this. ManifestPath and Logo are
            // derived from it, so they are notified as well.
            private set
            {
                if (string.Equals(this.manifestFileName, value, StringComparison.Ordinal)) return;
                this.manifestFileName = value;
                this.OnPropertyChanged(nameof(this.ManifestPath));
                this.OnPropertyChanged(nameof(this.Logo));
                this.OnPropertyChanged(nameof(this.ManifestFileName));
            }
        }

        [JsonIgnore]
        public string ManifestPath => ManifestFileName is null ? null : Path.GetDirectoryName(ManifestFileName);

        /// <summary>
        /// Path.Combine returns IconPath unchanged when it is rooted, so both absolute and
        /// manifest-relative icon paths work. Example: a manifest in D:\Sims\Foo with IconPath
        /// "img\logo.png" gives D:\Sims\Foo\img\logo.png. Returns null when no file exists there.
        /// </summary>
        public string GetLogoPath()
        {
            if (string.IsNullOrEmpty(ManifestPath) || string.IsNullOrEmpty(IconPath))
                return null;

            var logoFile = Path.GetFullPath(Path.Combine(ManifestPath, IconPath));
            if (!File.Exists(logoFile))
                return null;
            return logoFile;
        }

        // Cache for the decoded logo keyed by the file path and LastWriteTime.
        // Prevents re-decoding the file on every access.
        private string _logoCacheKey;
        private BitmapSource _logoCache;

        [JsonIgnore]
        public BitmapSource Logo
        {
            get
            {
                try
                {
                    if (string.IsNullOrWhiteSpace(ManifestPath) || string.IsNullOrWhiteSpace(IconPath))
                        return null;

                    var logoFile = System.IO.Path.GetFullPath(System.IO.Path.Combine(ManifestPath, IconPath));
                    if (!System.IO.File.Exists(logoFile))
                        return null;

                    // The write time is part of the key, so overwriting the image at the same path
                    // forces a fresh decode.
                    long stamp = System.IO.File.GetLastWriteTimeUtc(logoFile).Ticks;
                    string key = logoFile + "|" + stamp;

                    // Return the cached bitmap if nothing has changed
                    if (_logoCache != null && string.Equals(_logoCacheKey, key, StringComparison.OrdinalIgnoreCase))
                        return _logoCache;

                    // Read bytes and decode into a frozen BitmapImage
                    var bytes = System.IO.File.ReadAllBytes(logoFile);
                    // The bytes are read up front, so the file is closed before decoding and can
                    // be overwritten while the logo is shown.
                    using (var ms = new System.IO.MemoryStream(bytes))
                    {
                        var bmp = new System.Windows.Media.Imaging.BitmapImage();
                        bmp.BeginInit();
                        bmp.CacheOption = System.Windows.Media.Imaging.BitmapCacheOption.OnLoad; // decode & release stream
                        bmp.CreateOptions = System.Windows.Media.Imaging.BitmapCreateOptions.PreservePixelFormat;
                        bmp.StreamSource = ms;
                        bmp.EndInit();
                        bmp.Freeze(); // cross-thread safe

                        _logoCache = bmp;
                        _logoCacheKey = key;
                        return _logoCache;
                    }
                }
                catch // swallow to keep UI resilient
                {
                    // Any read or decode error yields no logo, and the previous cache entry is
                    // left as it was.
                    return null;
                }
            }
        }

        /// <summary>
        /// Called when the game definition is changed, any changes in the manifest and/or in any
        /// nested manifests.
        /// </summary>
        public event EventHandler? OnDefinitionChanged;

        /// <summary>
        /// Written to the JSON, but its setter is private, so the stored value is not read back.
        /// DefinitionChanged recomputes it after every load.
        /// </summary>
        private uint gameSignature;

        /// <summary>
        /// A signature based on the unique ID,
        /// living managers are compatible as long as their game signature are the same.
        /// </summary>
        public uint GameSignature
        {
            get
            {
                return gameSignature;
            }
            private set
            {
                if (gameSignature == value) return;
                gameSignature = value;
                this.OnPropertyChanged(nameof(this.GameSignature));
            }
        }
        /// <summary>
        /// Like GameSignature, it is serialized but not read back. It is recomputed from
        /// TelemetryDefinition.GetStringSignature().
        /// </summary>
        private uint telemetrySignature;

        /// <summary>
        /// A signature based on the declared telemetry fields
        /// living managers are compatible as long as their telemetry signature are the same.
        /// </summary>
        public uint TelemetrySignature
        {
            get
            {
                return telemetrySignature;
            }
            private set
            {
                if (telemetrySignature == value) return;
                telemetrySignature = value;
                this.OnPropertyChanged(nameof(this.TelemetrySignature));
            }
        }


        /// <summary>
        /// Not serialized; it is recomputed together with the signatures.
        /// </summary>
        private int packetLength;

        /// <summary>
        /// Computed packet length
        /// </summary>
        [JsonIgnore]
        public int PacketLength
        {
            get
            {
                return packetLength;
            }
            private set
            {
                if (packetLength == value) return;
                packetLength = value;
                this.OnPropertyChanged(nameof(this.PacketLength));
            }
        }

        private string? name;

        /// <summary>
        /// The name of the game as it needs to be reported in SimHub.
        /// </summary>
        public string? Name
        {
            get
            {
                return name;
            }
            set
            {
                if (string.Equals(this.name, value, StringComparison.Ordinal)) return;
                this.name = value;
                this.DefinitionChanged();
                this.OnPropertyChanged(nameof(this.Name));
            }
        }

        /// <summary>
        /// Required.Always makes loading fail when the JSON lacks the ID. The ID also names the
        /// registration link file. Changing it after Register leaves the old link behind, because
        /// Unregister and IsRegistered only look up the current ID.
        /// </summary>
        private Guid uniqueId;

        /// <summary>
        /// The unique ID of the manifest, used for registration.
        /// </summary>
        [JsonProperty(Required = Required.Always)]
        public Guid UniqueId
        {
            get
            {
                return uniqueId;
            }
            set
            {
                if (uniqueId == value) return;
                uniqueId = value;
                this.DefinitionChanged();
                this.OnPropertyChanged(nameof(this.UniqueId));
            }
        }

        /// <summary>
        /// No range check: any int is kept, including values outside 0-65535. This setter does not
        /// call DefinitionChanged itself; the manifest's own PropertyChanged handler does.
        /// </summary>
        private int defaultUDPPort = 30777;
        /// <summary>
        /// The default UDP port for the telemetry.
        /// </summary>
        public int DefaultUDPPort 
        { 
            get 
            { 
                return defaultUDPPort; 
            } 
            set 
            {
                if (defaultUDPPort == value) return;
                defaultUDPPort = value;
                this.OnPropertyChanged(nameof(this.DefaultUDPPort));
            } 
        }

        private string? simStartCommand;

        /// <summary>
        /// The actual name of the exectuable to run the game
        /// </summary>
        public string? SimStartCommand
        {
            get
            {
                return simStartCommand;
            }
            set
            {
                if (string.Equals(this.simStartCommand, value, StringComparison.Ordinal)) return;
                this.simStartCommand = value;
                this.DefinitionChanged();
                this.OnPropertyChanged(nameof(this.SimStartCommand));
            }
        }

        private string? simStartArguments;

        /// <summary>
        /// The arguments used to run the game
        /// </summary>
        public string? SimStartArguments
        {
            get
            {
                return simStartArguments;
            }
            set
            {
                if (string.Equals(this.simStartArguments, value, StringComparison.Ordinal)) return;
                this.simStartArguments = value;
                this.DefinitionChanged();
                this.OnPropertyChanged(nameof(this.SimStartArguments));
            }
        }

        private bool useExtractorProcess = false;
        /// <summary>
        /// Whether to use extractor process.
        /// </summary>
        public bool UseExtractorProcess
        {
            get
            {
                return useExtractorProcess;
            }
            set
            {
                if (useExtractorProcess == value) return;
                useExtractorProcess = value;
                this.OnPropertyChanged(nameof(this.UseExtractorProcess));
            }
        }

        private string? extractorProcessCommand;

        /// <summary>
        /// The actual name of the exectuable to run the game extractor
        /// </summary>
        public string? ExtractorProcessCommand
        {
            get
            {
                return extractorProcessCommand;
            }
            set
            {
                if (string.Equals(this.extractorProcessCommand, value, StringComparison.Ordinal)) return;
                this.extractorProcessCommand = value;
                this.DefinitionChanged();
                this.OnPropertyChanged(nameof(this.ExtractorProcessCommand));
            }
        }

        /// <summary>
        /// A relative path resolves against the manifest's folder, not the working directory.
        /// Changes notify Logo, which is decoded again on its next read.
        /// </summary>
        private string? iconPath;
        /// <summary>
        /// The relative path of the logo, as expressed in the manifest.
        /// NULL if not available.
        /// </summary>
        public string? IconPath 
        { get 
            { 
                return iconPath; 
            } 
            set
            {
                if (string.Equals(this.iconPath, value, StringComparison.Ordinal)) return;
                this.iconPath = value;
                this.OnPropertyChanged(nameof(this.Logo));
                this.OnPropertyChanged(nameof(this.IconPath));
            }
        }

        /// <summary>
        /// DefinitionChanged already ran at the end of deserialization; it runs again here once the
        /// path is set. A missing file or invalid JSON throws to the caller.
        /// </summary>
        public static ExternalSimManifest LoadFromFile(string filePath)
        {
            var result = JsonConvert.DeserializeObject<ExternalSimManifest>(System.IO.File.ReadAllText(filePath));
            result.ManifestFileName = filePath;
            result.DefinitionChanged();
            return result;
        }

        /// <summary>
        /// content is parsed as given. filePath is only recorded as ManifestFileName and is never
        /// read.
        /// </summary>
        public static ExternalSimManifest LoadFromString(
            string content,
            string filePath)
        {
            var result = JsonConvert.DeserializeObject<ExternalSimManifest>(content);
            result.ManifestFileName = filePath;
            result.DefinitionChanged();
            return result;
        }

        /// <summary>
        /// The path is recorded only after a successful write. Saving to another folder changes
        /// ManifestPath, so a relative IconPath then resolves against the new folder.
        /// </summary>
        public void SaveToFile(string filePath)
        {
            var txt = Newtonsoft.Json.JsonConvert.SerializeObject(this, Newtonsoft.Json.Formatting.Indented);
            System.IO.File.WriteAllText(filePath, txt);
            this.ManifestFileName = filePath;
        }

        /// <summary>
        /// Only StandardField entries are matched, and each call scans the whole field list.
        /// </summary>
        internal bool HasField(StandardFieldType field)
        {
            return this.TelemetryDefinition.Fields.Any(i =>
                i is StandardField s &&
                s.FieldType == field);
        }

        /// <summary>
        /// An empty list returns true.
        /// </summary>
        internal bool HasAllFields(params StandardFieldType[] fields)
        {
            foreach (var fld in fields)
            {
                if (!HasField(fld))
                    return false;
            }
            return true;
        }

        /// <summary>
        /// An empty list returns false.
        /// </summary>
        internal bool HasAnyField(params StandardFieldType[] fields)
        {
            foreach (var fld in fields)
            {
                if (HasField(fld))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Registers this manifest by publishing a small link file in the registrations folder.
        /// </summary>
        /// <param name="ExternalSimsFolder">Optional override. Defaults to %LOCALAPPDATA%\\SimHub\\ExternalSims\\Registrations</param>
        /// <param name="manifestPathToWrite">Optional explicit path to write. If null, uses this.ManifestFileName.</param>
        /// <param name="writeAbsolutePath">If true writes an absolute path; otherwise writes the path as given.</param>
        public void Register(string? ExternalSimsFolder = null, string? manifestPathToWrite = null, bool writeAbsolutePath = true)
        {
            // The link file is named after the ID, so an empty ID cannot be registered.
            if (this.UniqueId == Guid.Empty)
                throw new InvalidOperationException("UniqueId is empty; cannot register.");

            if (ExternalSimsFolder == null)
                ExternalSimsFolder = GetDefaultExternalSimsFolder();

            Directory.CreateDirectory(ExternalSimsFolder);

            var linkFile = GetLinkFilePath(ExternalSimsFolder, this.UniqueId);

            // Target order: the explicit path, then the file last loaded or saved. Whitespace
            // counts as missing.
            string? target = manifestPathToWrite;

            if (string.IsNullOrWhiteSpace(target))
            {
                // Use the manifest file the object was loaded from / last saved to.
                target = this.ManifestFileName;
            }

            if (string.IsNullOrWhiteSpace(target))
                throw new InvalidOperationException("ManifestFileName is not set. SaveToFile() first or pass manifestPathToWrite.");

            // Prevent the common "\"path\"" wrapping issue
            target = target.Trim().Trim('"');

            // A relative target is rooted against the registrations folder, not the process
            // working directory. With writeAbsolutePath false, the trimmed path is written as
            // given.
            if (writeAbsolutePath)
            {
                // Normalize to a rooted path
                if (!Path.IsPathRooted(target))
                {
                    // Make it rooted relative to the ExternalSims folder
                    target = Path.GetFullPath(Path.Combine(ExternalSimsFolder, target));
                }
                else
                {
                    target = Path.GetFullPath(target);
                }
            }

            // Atomic write: write temp then replace/move
            var tempFile = linkFile + ".tmp";
            try
            {
                // Written without a BOM, so the file starts directly with the path, followed by
                // one newline.
                File.WriteAllText(tempFile, target + Environment.NewLine, new UTF8Encoding(false));

                // Prefer Replace when possible
                try
                {
                    // File.Replace needs an existing destination, hence the check. A first
                    // registration uses Move instead.
                    if (File.Exists(linkFile))
                        File.Replace(tempFile, linkFile, null);
                    else
                        File.Move(tempFile, linkFile);
                }
                catch
                {
                    // Fallback: delete + move
                    if (File.Exists(linkFile))
                        File.Delete(linkFile);
                    // This fallback is not atomic: between the delete and the move, the link is
                    // briefly missing. Errors here propagate to the caller.
                    File.Move(tempFile, linkFile);
                }
            }
            finally
            {
                // Best-effort cleanup
                try
                {
                    // Removes the temp file left behind when a step above failed. Errors here are
                    // ignored.
                    if (File.Exists(tempFile))
                        File.Delete(tempFile);
                }
                catch { }
            }
        }

        /// <summary>
        /// Removes this manifest registration by deleting its link file.
        /// </summary>
        public void Unregister(string? ExternalSimsFolder = null)
        {
            // Without an ID there is no link to delete, so this returns silently. Delete failures
            // are also swallowed and not reported.
            if (this.UniqueId == Guid.Empty)
                return;

            if (ExternalSimsFolder == null)
                ExternalSimsFolder = GetDefaultExternalSimsFolder();

            var linkFile = GetLinkFilePath(ExternalSimsFolder, this.UniqueId);

            try
            {
                if (File.Exists(linkFile))
                    File.Delete(linkFile);
            }
            catch
            {
                // swallow; unregister should be best-effort
            }
        }

        /// <summary>
        /// Convenience check: returns true if a registration link exists for this manifest ID.
        /// </summary>
        public bool IsRegistered(string? ExternalSimsFolder = null)
        {
            if (this.UniqueId == Guid.Empty)
                return false;

            if (ExternalSimsFolder == null)
                ExternalSimsFolder = GetDefaultExternalSimsFolder();

            // Only checks that the link exists, not which manifest path it holds.
            var linkFile = GetLinkFilePath(ExternalSimsFolder, this.UniqueId);
            try
            {
                return File.Exists(linkFile);
            }
            catch
            {
                return false;
            }
        }

        private static string GetLinkFilePath(string ExternalSimsFolder, Guid uniqueId)
        {
            // D format => 32 hex chars with dashes
            var file = uniqueId.ToString("D") + ".simlink";
            // One file per ID, named like xxxxxxxx-xxxx-xxxx-xxxx-xxxxxxxxxxxx.simlink, so
            // registering again overwrites the same link.
            return Path.Combine(ExternalSimsFolder, file);
        }

        private static string GetDefaultExternalSimsFolder()
        {
            // A per-user folder under local application data.
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                                "SimHub", "ExternalSims", "Registrations");
        }

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
