/*
 * Holds the settings for a generated device firmware, raises change notifications for a bound
 * editor, and writes the settings out as a C preprocessor header. Every property change, this
 * object's own included, feeds back into UpdateAutoPidVid, so the automatic VID and PID always
 * follow the brand, name, discovery mode and randomizer value. LED strips and per-LED usage
 * entries are watched item by item: strip edits recompute LedsTotalCount, and usage edits
 * recompute which button LEDs carry a default color. The "Ex" properties resize the backing
 * collections to their counts on read, and WriteIncludeFile reads them when it emits the header.
 */
using LanleLio;
using Newtonsoft.Json;
using StandardDriver = LanleLio.StandardDriver;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using TaltaZa.Extensions;

namespace SimHub.Plugins.Devices.StandardFirmwareBuilder
{
    public class StandardFirmwareSettings : INotifyPropertyChanged
    {
        /// <summary>
        /// Targets the compiler-generated delegate field, so serializers that honor NonSerialized
        /// skip the subscriber list.
        /// </summary>
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Can hold more entries than LedStripCount; only the first LedStripCount count toward
        /// LedsTotalCount and reach the header.
        /// </summary>
        public ObservableCollection<LedStripDefinition> LedStrips { get; } = new ObservableCollection<LedStripDefinition>();

        /// <summary>
        /// One entry per physical LED. It is serialized only when UseLedsMap is true, through
        /// ShouldSerializeLedsUsage.
        /// </summary>
        public ObservableCollection<FirmwareLedPosition> LedsUsage { get; } = new ObservableCollection<FirmwareLedPosition>();

        public MatrixDefinition MatrixDefinition { get; } = new MatrixDefinition();

        /// <summary>
        /// Holds every configured fan, including ones beyond PWMFansCount, and is filled to three
        /// entries by InitFans.
        /// </summary>
        public ObservableCollection<FirmwarePWMFan> PWMFanSettings { get;  } = new ObservableCollection<FirmwarePWMFan>();

        private int pwmFansCount = 1;

        /// <summary>
        /// Setting this also notifies PWMFanSettingsEx, because that view is cut to this many fans.
        /// </summary>
        public int PWMFansCount
        {
            get => pwmFansCount;
            set
            {
                if (pwmFansCount == value)
                    return;

                pwmFansCount = value;
                OnPropertyChanged(nameof(PWMFanSettingsEx));
                OnPropertyChanged(nameof(PWMFansCount));
            }
        }

        private StandardDriver.FansController fansController = StandardDriver.FansController.PWM;

        public StandardDriver.FansController FansController
        {
            get => fansController;
            set
            {
                if (fansController == value)
                    return;

                fansController = value;
                OnPropertyChanged(nameof(FansController));
            }
        }

        /// <summary>
        /// Returns a new collection on each read, holding the first PWMFansCount fans of
        /// PWMFanSettings. Items are shared, so edits made through the view reach the stored
        /// settings, but adding or removing items in the view does not.
        /// </summary>
        public ObservableCollection<FirmwarePWMFan> PWMFanSettingsEx
        {
            get
            {
                InitFans();
                return new ObservableCollection<FirmwarePWMFan>(PWMFanSettings.Take(PWMFansCount));
            }
        }

        /// <summary>
        /// Ensures three fan entries, where entry i defaults to PWM pin 9+i and relay pin 1+i (for
        /// example, the third fan gets pin 11 and relay pin 3).
        /// </summary>
        private void InitFans()
        {
            PWMFanSettings.SetSize(3, i => new FirmwarePWMFan { PWMFANS_PIN = 9 + i, PWMFANS_RELAY_PIN = 1 + i });
        }

        /// <summary>
        /// Subscribes to its own PropertyChanged before setting the randomizer, so that assignment
        /// already recomputes the auto IDs. The explicit UpdateAutoPidVid call still covers the
        /// case where the random value equals the field's default of 0 and the setter returns
        /// early.
        /// </summary>
        public StandardFirmwareSettings()
        {
            PropertyChanged += StandardFirmwareSettings_PropertyChanged;
            // Next(int.MaxValue) yields a value from 0 to int.MaxValue - 1, seeded by the tick
            // count.
            AutoVIDPIDRandomizerValue = new Random(Environment.TickCount).Next(int.MaxValue);

            UpdateAutoPidVid();
            LedStrips.CollectionChanged += LedStrips_CollectionChanged;
            LedsUsage.CollectionChanged += LedsUsage_CollectionChanged;
        }

        /// <summary>
        /// Rewires item handlers after any collection change and then recomputes default-color
        /// flags once for the new contents.
        /// </summary>
        private void LedsUsage_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            foreach (var item in LedsUsage)
            {
                // Detaching before attaching keeps each item at exactly one subscription, however
                // often the collection changes.
                item.PropertyChanged -= Usage_PropertyChanged;
                item.PropertyChanged += Usage_PropertyChanged;
            }
            Usage_PropertyChanged(null, null);
        }

        /// <summary>
        /// Within each group of button LEDs that share a LogicalIndex, only the first LED in
        /// collection order gets IsDefaultColor true. For example, LEDs at positions 3 and 7 that
        /// are both button index 2 give true for 3 and false for 7. Every non-button LED is set to
        /// false. The sender and args are ignored, so the method can be called with nulls.
        /// </summary>
        private void Usage_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            foreach (var buttonLeds in LedsUsage.Where(i => i.Role == StandardDriver.LedPostionRole.Button).GroupBy(i => i.LogicalIndex))
            {
                buttonLeds.First().IsDefaultColor = true;
                foreach (var led in buttonLeds.Skip(1))
                {
                    led.IsDefaultColor = false;
                }
            }

            foreach (var item in LedsUsage.Where(i => i.Role != StandardDriver.LedPostionRole.Button))
            {
                item.IsDefaultColor = false;
            }
        }

        /// <summary>
        /// Works like LedsUsage_CollectionChanged, but for strips, then recomputes the total LED
        /// count.
        /// </summary>
        private void LedStrips_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            foreach (var item in LedStrips)
            {
                item.PropertyChanged -= Strip_PropertyChanged;
                item.PropertyChanged += Strip_PropertyChanged;
            }
            Strip_PropertyChanged(null, null);
        }

        /// <summary>
        /// Sums LedCount over the first LedStripCount strips. For example, strips of 8, 12 and 30
        /// with LedStripCount 2 give 20.
        /// </summary>
        private void Strip_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            LedsTotalCount = LedStrips.Take(LedStripCount).Sum(i => i.LedCount);
        }


        private int ledsTotalCount;

        /// <summary>
        /// Derived from the strips, so it is excluded from JSON.
        /// </summary>
        [JsonIgnore]
        public int LedsTotalCount
        {
            get => ledsTotalCount;
            set
            {
                if (ledsTotalCount == value)
                    return;

                ledsTotalCount = value;
                // Notifies LedsUsageEx so a bound view rereads it, and that read resizes LedsUsage
                // to the new total.
                OnPropertyChanged(nameof(LedsUsageEx));
                OnPropertyChanged(nameof(LedsTotalCount));
            }
        }

        /// <summary>
        /// Serialized, so the random salt, and with it the automatic IDs, stays stable across save
        /// and load.
        /// </summary>
        private int autoVIDPIDRandomizerValue;

        public int AutoVIDPIDRandomizerValue
        {
            get => autoVIDPIDRandomizerValue;
            set
            {
                if (autoVIDPIDRandomizerValue == value)
                    return;

                autoVIDPIDRandomizerValue = value;
                OnPropertyChanged(nameof(AutoVIDPIDRandomizerValue));
            }
        }

        private int vid = 0x8887;

        public int Vid
        {
            get => vid;
            set
            {
                if (vid == value)
                    return;

                vid = value;
                OnPropertyChanged(nameof(Vid));
            }
        }

        private int pid = 0x8810;

        public int Pid
        {
            get => pid;
            set
            {
                if (pid == value)
                    return;

                pid = value;
                OnPropertyChanged(nameof(Pid));
            }
        }

        private int autoVid = 0x8887;

        public int AutoVid
        {
            get => autoVid;
            set
            {
                if (autoVid == value)
                    return;

                autoVid = value;
                OnPropertyChanged(nameof(AutoVid));
            }
        }

        private int autoPid = 0x8889;

        public int AutoPid
        {
            get => autoPid;
            set
            {
                if (autoPid == value)
                    return;

                autoPid = value;
                OnPropertyChanged(nameof(AutoPid));
            }
        }

        /// <summary>
        /// Chooses between Vid/Pid and AutoVid/AutoPid in GetVid and GetPid.
        /// </summary>
        private bool customVIDPID;

        public bool CustomVIDPID
        {
            get => customVIDPID;
            set
            {
                if (customVIDPID == value)
                    return;

                customVIDPID = value;
                OnPropertyChanged(nameof(CustomVIDPID));
            }
        }


        private string deviceBrand = "";

        /// <summary>
        /// Brand and name feed CompleteName, USBName and the auto-ID hash, so both setters notify
        /// the derived names too.
        /// </summary>
        public string DEVICE_BRAND
        {
            get => deviceBrand;
            set
            {
                if (string.Equals(deviceBrand, value, StringComparison.Ordinal))
                    return;

                deviceBrand = value;
                OnPropertyChanged(nameof(CompleteName));
                OnPropertyChanged(nameof(USBName));
                OnPropertyChanged(nameof(DEVICE_BRAND));
            }
        }

        private string deviceName = "My device";

        public string DEVICE_NAME
        {
            get => deviceName;
            set
            {
                if (string.Equals(deviceName, value, StringComparison.Ordinal))
                    return;

                deviceName = value;
                OnPropertyChanged(nameof(CompleteName));
                OnPropertyChanged(nameof(USBName));
                OnPropertyChanged(nameof(DEVICE_NAME));
            }
        }

        private string devicePictureUrl = "https://devices.example/nopicture.png";

        public string DEVICE_PICTURE_URL
        {
            get => devicePictureUrl;
            set
            {
                if (string.Equals(devicePictureUrl, value, StringComparison.Ordinal))
                    return;

                devicePictureUrl = value;
                OnPropertyChanged(nameof(DEVICE_PICTURE_URL));
            }
        }

        private bool screenAndLedsRelation;

        public bool SCREEN_AND_LEDS_RELATION
        {
            get => screenAndLedsRelation;
            set
            {
                if (screenAndLedsRelation == value)
                    return;

                screenAndLedsRelation = value;
                OnPropertyChanged(nameof(SCREEN_AND_LEDS_RELATION));
            }
        }

        private bool deviceAutoDetectAllowed = true;

        /// <summary>
        /// Controls the "SHd," prefix that USBName adds.
        /// </summary>
        public bool DEVICE_AUTODETECT_ALLOWED
        {
            get => deviceAutoDetectAllowed;
            set
            {
                if (deviceAutoDetectAllowed == value)
                    return;

                deviceAutoDetectAllowed = value;
                OnPropertyChanged(nameof(USBName));
                OnPropertyChanged(nameof(DEVICE_AUTODETECT_ALLOWED));
            }
        }

        private bool enableUploadProtection;

        public bool ENABLE_UPLOAD_PROTECTION
        {
            get => enableUploadProtection;
            set
            {
                if (enableUploadProtection == value)
                    return;

                enableUploadProtection = value;
                OnPropertyChanged(nameof(ENABLE_UPLOAD_PROTECTION));
            }
        }

        private int uploadAvailableDelay = 15000;

        public int UPLOAD_AVAILABLE_DELAY
        {
            get => uploadAvailableDelay;
            set
            {
                if (uploadAvailableDelay == value)
                    return;

                uploadAvailableDelay = value;
                OnPropertyChanged(nameof(UPLOAD_AVAILABLE_DELAY));
            }
        }

        private StandardDriver.StandardDiscovery deviceDiscoveryStandardDiscovery = StandardDriver.StandardDiscovery.MAIN_LEDS_PROTOCOL_V2OVER12C;

        /// <summary>
        /// Changing the discovery mode changes every capability flag, so each one is notified. The
        /// same change also alters AutoVid through UpdateAutoPidVid.
        /// </summary>
        public StandardDriver.StandardDiscovery DEVICE_DISCOVERY
        {
            get => deviceDiscoveryStandardDiscovery;
            set
            {
                if (deviceDiscoveryStandardDiscovery == value)
                    return;

                deviceDiscoveryStandardDiscovery = value;
                OnPropertyChanged(nameof(HasLeds));
                OnPropertyChanged(nameof(HasScreen));
                OnPropertyChanged(nameof(HasMatrix));
                OnPropertyChanged(nameof(HasFans));
                OnPropertyChanged(nameof(DEVICE_DISCOVERY));
            }
        }
        /// <summary>
        /// Setting this notifies LedStripsEx, whose getter resizes LedStrips. That resize raises
        /// CollectionChanged, which recomputes LedsTotalCount.
        /// </summary>
        private int ledStripCount = 1;

        public int LedStripCount
        {
            get => ledStripCount;
            set
            {
                if (ledStripCount == value)
                    return;

                ledStripCount = value;
                OnPropertyChanged(nameof(LedStripsEx));
                OnPropertyChanged(nameof(LedStripCount));
            }
        }

        /// <summary>
        /// Newtonsoft.Json calls ShouldSerialize methods by naming convention, so the LED map is
        /// written only when it is in use.
        /// </summary>
        public bool ShouldSerializeLedsUsage() => UseLedsMap;

        [JsonIgnore]
        public ObservableCollection<FirmwareLedPosition> LedsUsageEx
        {
            get
            {
                // New entries take their position as LogicalIndex and have role None, so an LED
                // map that was never edited is a one-to-one layout.
                LedsUsage.SetSize(LedsTotalCount, i => new FirmwareLedPosition { LogicalIndex = i, Role = StandardDriver.LedPostionRole.None });
                return LedsUsage;
            }
        }

        private bool useLedsMap;
        public bool UseLedsMap
        {
            get => useLedsMap;
            set
            {
                if (useLedsMap == value)
                    return;

                useLedsMap = value;
                OnPropertyChanged(nameof(UseLedsMap));
            }
        }

        /// <summary>
        /// Omits UseLedsMap from JSON when it is false; on load the field then keeps its default of
        /// false.
        /// </summary>
        public bool ShouldSerializeUseLedsMap() => UseLedsMap;

        [JsonIgnore]
        public ObservableCollection<LedStripDefinition> LedStripsEx
        {
            get
            {
                // New strips default to 8 LEDs, with data pins running 6, 7, 8, and so on by
                // index.
                LedStrips.SetSize(LedStripCount, i => new LedStripDefinition { LedCount = 8, DataPin = 6 + i, RightToLeft = false });
                return LedStrips;
            }
        }


        /// <summary>
        /// Builds the header top to bottom and writes it in one call, replacing any existing file.
        /// Integers are emitted bare, strings quoted, and enum names raw as tokens. Capabilities
        /// that are off still emit their macros, with 0, -1 or empty values, so the firmware always
        /// sees each name.
        /// </summary>
        public void WriteIncludeFile(string filename)
        {
            var sb = new StringBuilder();

            // Emits a guarded define, so a value that is already defined, for example by the
            // build, is left untouched.
            void ndefdefine(string name)
            {
                sb.AppendLine("#ifndef " + name);
                sb.AppendLine("#define " + name);
                sb.AppendLine("#endif");
            }


            ndefdefine("EXTERNAL_DEFINES");
            sb.AppendLine();

            definei("ENABLE_UPLOAD_PROTECTION", ENABLE_UPLOAD_PROTECTION ? 1 : 0);
            definei("UPLOAD_AVAILABLE_DELAY", UPLOAD_AVAILABLE_DELAY);
            sb.AppendLine();


            definei("DEVICE_AUTODETECT_ALLOWED", DEVICE_AUTODETECT_ALLOWED ? 1 : 0);
            definer("DEVICE_TYPE", DEVICE_DISCOVERY.ToString());
            definei("SCREEN_AND_LEDS_RELATION", SCREEN_AND_LEDS_RELATION ? 1 : 0);
            define("DEVICE_BRAND", DEVICE_BRAND);
            define("DEVICE_NAME", DEVICE_NAME);
            define("DEVICE_PICTURE_URL", DEVICE_PICTURE_URL);


            // Numbers the strip macros from 1.
            int i = 1;
            // Copies the strips into a separate list, so padding it does not add entries to
            // LedStrips.
            var strips = LedStrips.Take(LedStripCount).ToList();
            // Brings the list to four entries, filling any gap with default definitions, so the
            // header always describes STRIP1 to STRIP4.
            strips.SetSize(4, i => new LedStripDefinition());
            foreach (var strip in strips)
            {
                sb.AppendLine();
                // A device without LEDs reports 0 LEDs on each strip, but the strip's pin and type
                // are still written.
                definei($"STRIP{i}_RGBLEDCOUNT", HasLeds ? strip.LedCount : 0);
                definei($"STRIP{i}_DATAPIN", strip.DataPin);
                definei($"STRIP{i}_RIGHTTOLEFT", strip.RightToLeft ? 1 : 0);
                definer($"STRIP{i}_TYPE", strip.LedStripKind.ToString());
                definei($"STRIP{i}_MAX_BRIGHTNESS", strip.MaxBrightness);
                i++;
            }
            sb.AppendLine();
            // Without a map, or without LEDs, both macros are still defined as empty strings.
            if (UseLedsMap && HasLeds)
            {
                // Reading LedsUsageEx first resizes the map to LedsTotalCount, so the layout has
                // exactly one entry per LED.
                var ledsUsage = string.Join(",", LedsUsageEx.Select(i => i.AsString()));
                define("LEDS_LAYOUT", ledsUsage);
                // Only the default-color button LEDs are listed, one color per logical button,
                // ordered by button index.
                var defaultColors = string.Join(",", LedsUsageEx.Where(i => i.Role == StandardDriver.LedPostionRole.Button && i.IsDefaultColor).OrderBy(i => i.LogicalIndex).Select(i => ColorTranslator.ToHtml(i.DefaultColor)));
                define("DEFAULT_BUTTONS_COLORS", defaultColors);
            }
            else
            {
                define("LEDS_LAYOUT", "");
                define("DEFAULT_BUTTONS_COLORS", "");
            }

            // The matrix values are written even when the matrix is disabled; only MATRIX_ENABLED
            // tells the firmware to use them.
            definei("MATRIX_ENABLED", HasMatrix ? 1 : 0);
            definei("MATRIX_ROTATION", (int)MatrixDefinition.MatrixRotation);
            definei("MATRIX_DATAPIN", MatrixDefinition.DataPin);
            definer("MATRIX_LAYOUT", MatrixDefinition.Layout.ToString());
            definei("MATRIX_MAX_BRIGHTNESS", MatrixDefinition.MaxBrightness);

            int j = 1;

            // Ensures three fan entries, so the loop below always writes three fan blocks.
            InitFans();

            sb.AppendLine();
            // When the mode has no fans, NONE is written regardless of the stored controller.
            definer("FANS_CONTROLLER", HasFans ? FansController.ToString() : StandardDriver.FansController.NONE.ToString());
            sb.AppendLine();

            definei("PWMFANS_COUNT", HasFans ? PWMFansCount : 0);

            // Loops over all stored fans, not just the active count; inactive ones are marked by a
            // pin of -1.
            foreach (var fan in PWMFanSettings)
            {

                sb.AppendLine();
                // A fan beyond the active count gets pin -1. For example, with PWMFansCount 2, fan
                // 3 is written with -1.
                definei($"PWMFANS_PIN_O{j}", PWMFansCount >= j ? fan.PWMFANS_PIN : -1);
                definei($"PWMFANS_MIN_OUTPUT_O{j}", fan.PWMFANS_MIN_OUTPUT);
                definei($"PWMFANS_MAX_OUTPUT_O{j}", fan.PWMFANS_MAX_OUTPUT);
                // A disabled relay is written as pin -1, while its delay and logic settings are
                // still emitted.
                definei($"PWMFANS_RELAY_PIN_0{j}", fan.PWMFANS_RELAY_ENABLED ? fan.PWMFANS_RELAY_PIN : -1);
                definei($"PWMFANS_RELAY_DELAY_0{j}", fan.PWMFANS_RELAY_DELAY);
                definei($"PWMFANS_RELAY_REVERSELOGIC_0{j}", fan.PWMFANS_RELAY_REVERSELOGIC ? 1 : 0);
                j++;
            }
            sb.AppendLine();


            // Local functions declared after their first use are valid C#, because they are in
            // scope throughout the method.
            void definei(string name, int value)
            {
                sb.AppendLine($"#define {name} {value}");
            }
            void define(string name, string value)
            {
                // Escapes double quotes so the value stays one C string literal. For example, My
                // "X" becomes "My \"X\"".
                sb.AppendLine("#define " + name + " \"" + value.Replace("\"", "\\\"") + "\"");
            }
            // Writes the value with no quoting, for enum names the firmware uses as identifiers.
            void definer(string name, string value)
            {
                sb.AppendLine("#define " + name + " " + value);
            }

            File.WriteAllText(filename, sb.ToString());
        }

        /// <summary>
        /// Returns the user's Vid when CustomVIDPID is set, otherwise the derived AutoVid; GetPid
        /// follows the same rule.
        /// </summary>
        internal int GetVid()
        {
            return CustomVIDPID ? Vid : AutoVid;
        }

        internal int GetPid()
        {
            return CustomVIDPID ? Pid : AutoPid;
        }

        /// <summary>
        /// NEXTION counts as having LEDs even though it is not one of the MAIN modes.
        /// </summary>
        [JsonIgnore]
        public bool HasLeds => DEVICE_DISCOVERY == StandardDriver.StandardDiscovery.MAIN_LEDS
                        || DEVICE_DISCOVERY == StandardDriver.StandardDiscovery.MAIN_LEDS_PROTOCOL_V2OVER12C
                        || DEVICE_DISCOVERY == StandardDriver.StandardDiscovery.MAIN_SCREEN_AND_LEDS
                        || DEVICE_DISCOVERY == StandardDriver.StandardDiscovery.MAIN_SCREEN_AND_LEDS_PROTOCOL_V2OVER12C
                        || DEVICE_DISCOVERY == StandardDriver.StandardDiscovery.MAIN_MATRIX_AND_LEDS_PROTOCOL_V2OVER12C
                        || DEVICE_DISCOVERY == StandardDriver.StandardDiscovery.NEXTION
                        ;

        [JsonIgnore]
        public bool HasScreen => DEVICE_DISCOVERY == StandardDriver.StandardDiscovery.MAIN_SCREEN_AND_LEDS
                        || DEVICE_DISCOVERY == StandardDriver.StandardDiscovery.MAIN_SCREEN_AND_LEDS_PROTOCOL_V2OVER12C
                        ;

        [JsonIgnore]
        public bool HasMatrix => DEVICE_DISCOVERY == StandardDriver.StandardDiscovery.MATRIX
                        || DEVICE_DISCOVERY == StandardDriver.StandardDiscovery.MAIN_MATRIX_AND_LEDS_PROTOCOL_V2OVER12C
                        ;

        /// <summary>
        /// Only the standalone fan board mode enables fans.
        /// </summary>
        [JsonIgnore]
        public bool HasFans => DEVICE_DISCOVERY == StandardDriver.StandardDiscovery.BOARD_STAND_ALONE_FAN
                        ;

        /// <summary>
        /// Trimming drops the joining space when either part is empty. For example, an empty brand
        /// with "My device" gives "My device".
        /// </summary>
        [JsonIgnore]
        public string CompleteName => (DEVICE_BRAND + " " + DEVICE_NAME).Trim();

        /// <summary>
        /// Prepends "SHd," when autodetection is allowed, and escapes quotes for use inside a C
        /// string. For example, an empty brand with the default name gives "SHd, My device".
        /// </summary>
        [JsonIgnore]
        public string USBName => ((DEVICE_AUTODETECT_ALLOWED ? "SHd," : "") + DEVICE_BRAND + " " + DEVICE_NAME).Trim().Trim().Replace("\"", "\\\"");

        /// <summary>
        /// Runs for every notified property, including AutoPid and AutoVid themselves. The
        /// recursion stops because recomputing yields the same values, and those setters return
        /// early on equality.
        /// </summary>
        private void StandardFirmwareSettings_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            UpdateAutoPidVid();
        }

        private void UpdateAutoPidVid()
        {
            // The hash of the concatenated brand and name, offset by the random salt, makes the
            // IDs depend on device identity while differing between settings instances.
            var hash = Math.Abs((DEVICE_BRAND + DEVICE_NAME).GetHashCode()) + AutoVIDPIDRandomizerValue;
            // Splits the hash into low and high 16-bit halves. Masking with the unsigned literal
            // promotes the result to long, so the high half shifts down without sign extension.
            var first16 = hash & 0xFFFF;
            var next16 = hash & 0xFFFF0000;
            next16 >>= 16;
            // XOR of the halves gives a PID in 0..0xFFFF. For example, hash 0x00012345 gives
            // 0x2345 ^ 0x0001 = 0x2344.
            AutoPid = (int)(first16 ^ next16);

            // AutoVid ranges from 29 below 0x8887 up to 0x8887, chosen by the high half plus the
            // discovery mode value, modulo 30. For example, a high half of 1 with a mode value of
            // 4 gives 0x8887 - 5.
            AutoVid = (int)(0x8887 - ((next16 + (int)DEVICE_DISCOVERY) % 30));
        }
    }
}
