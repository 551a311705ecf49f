/*
 * Describes one serial device as an observable object: its name, port and baud rate, the hardware
 * counts it reports, a feature string plus an expanded feature list, and live traffic statistics.
 * Each setter skips unchanged values. Otherwise it raises PropertyChanged, and also raises it for
 * any computed property that reads the changed field, so a binding on HasTacho or
 * NamePortAndSpeedDescription refreshes when Features, DeviceName, PortName or CurrentBaudRate
 * change. The computed feature flags all go through the ContainsFeature overloads, which look
 * either for one character in Features or for a whole word in ExpandedFeatures. Json.NET decides
 * what to write from JsonIgnore, DefaultValueHandling and the ShouldSerialize methods, so zero
 * counts, false flags and runtime statistics stay out of the output.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO.Ports;
using System.Linq;

namespace SerialDash
{
    public class DeviceDetails : INotifyPropertyChanged
    {
        /// <summary>
        /// A new Guid is made for each instance and is never written to JSON, so Id identifies the
        /// object only within one run.
        /// </summary>
        public Guid Id = Guid.NewGuid();

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(PropertyChangedEventArgs eventArgs)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            handler?.Invoke(this, eventArgs);
        }

        /// <summary>
        /// Json.NET calls a public bool method named ShouldSerialize plus a member name before
        /// writing that member; returning false here always leaves Id out.
        /// </summary>
        public bool ShouldSerializeId()
        {
            return false;
        }
        private char _connectedModel;
        public char ConnectedModel
        {
            get
            {
                return _connectedModel;
            }
            set
            {
                if (_connectedModel == value)
                {
                    return;
                }
                _connectedModel = value;
                OnPropertyChanged(bl.ConnectedModel);
            }
        }

        private string _features;
        public string Features
        {
            get
            {
                return _features;
            }
            set
            {
                if (string.Equals(_features, value, StringComparison.Ordinal))
                {
                    return;
                }
                _features = value;
                // ContainsFeature(byte) reads Features one character at a time, so changing
                // Features also raises the flags derived from single letters: HasBoost ('U'),
                // HasTacho ('T'), HasGearMatrix ('M'), HasI2CLcd ('L') and HasRGBMatrix ('R').
                // These flag notifications go out before the one for Features itself.
                OnPropertyChanged(bl.HasBoost);
                OnPropertyChanged(bl.HasTacho);
                OnPropertyChanged(bl.HasGearMatrix);
                OnPropertyChanged(bl.HasI2CLcd);
                OnPropertyChanged(bl.HasRGBMatrix);
                OnPropertyChanged(bl.Features);
            }
        }


        private int _TM1638ModulesCount;
        /// <summary>
        /// DefaultValueHandling.Ignore makes Json.NET omit the value when it equals the type
        /// default, here 0, the same effect the ShouldSerialize methods give the other counts.
        /// </summary>
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        public int TM1638ModulesCount
        {
            get
            {
                return _TM1638ModulesCount;
            }
            set
            {
                if (_TM1638ModulesCount == value)
                {
                    return;
                }
                _TM1638ModulesCount = value;
                OnPropertyChanged(bl.TM1638ModulesCount);
            }
        }
        public bool ShouldSerializeModulesCount()
        {
            return TM1638ModulesCount > 0;
        }


        private int _SimpleModuleCount;
        public int SimpleModuleCount
        {
            get
            {
                return _SimpleModuleCount;
            }
            set
            {
                if (_SimpleModuleCount == value)
                {
                    return;
                }
                _SimpleModuleCount = value;
                OnPropertyChanged(bl.SimpleModuleCount);
            }
        }
        /// <summary>
        /// Returns false for 0 and for negative values, so only a positive count is written to
        /// JSON.
        /// </summary>
        public bool ShouldSerializeSimpleModuleCount()
        {
            return SimpleModuleCount > 0;
        }

        private int _rgbLedsCount;

        public int RGBLedsCount
        {
            get
            {
                return _rgbLedsCount;
            }
            set
            {
                if (_rgbLedsCount == value)
                {
                    return;
                }
                _rgbLedsCount = value;
                OnPropertyChanged(bl.RGBLedsCount);
            }
        }

        private string _uniqueId;

        public string UniqueId
        {
            get
            {
                return _uniqueId;
            }
            set
            {
                if (string.Equals(_uniqueId, value, StringComparison.Ordinal))
                {
                    return;
                }
                _uniqueId = value;
                OnPropertyChanged(bl.UniqueId);
            }
        }
        /// <summary>
        /// Sits after UniqueId but governs RGBLedsCount, which it matches by name.
        /// </summary>
        public bool ShouldSerializeRGBLedsCount()
        {
            return RGBLedsCount > 0;
        }

        private int _additionalButtonsCount;

        public int AdditionalButtonsCount
        {
            get
            {
                return _additionalButtonsCount;
            }
            set
            {
                if (_additionalButtonsCount == value)
                {
                    return;
                }
                _additionalButtonsCount = value;
                OnPropertyChanged(bl.AdditionalButtonsCount);
            }
        }

        public bool ShouldSerializeAdditionalButtonsCount()
        {
            return AdditionalButtonsCount > 0;
        }

        private int _currentBaudRate;
        public int CurrentBaudRate
        {
            get
            {
                return _currentBaudRate;
            }
            set
            {
                if (_currentBaudRate == value)
                {
                    return;
                }
                _currentBaudRate = value;
                // The description string embeds the baud rate, so its change notification is
                // raised alongside this one.
                OnPropertyChanged(bl.NamePortAndSpeedDescription);
                OnPropertyChanged(bl.CurrentBaudRate);
            }
        }

        public bool ShouldSerializeCurrentBaudRate()
        {
            return CurrentBaudRate > 0;
        }

        private string _deviceName;

        public string DeviceName
        {
            get
            {
                return _deviceName;
            }
            set
            {
                if (string.Equals(_deviceName, value, StringComparison.Ordinal))
                {
                    return;
                }
                _deviceName = value;
                OnPropertyChanged(bl.NamePortAndSpeedDescription);
                OnPropertyChanged(bl.DeviceName);
            }
        }
        private int _gLCDCount;
        public int GLCDCount
        {
            get
            {
                return _gLCDCount;
            }
            set
            {
                if (_gLCDCount == value)
                {
                    return;
                }
                _gLCDCount = value;
                OnPropertyChanged(bl.GLCDCount);
            }
        }

        public bool ShouldSerializeGLCDCount()
        {
            return GLCDCount > 0;
        }

        private int _oLEDCount;

        public int OLEDCount
        {
            get
            {
                return _oLEDCount;
            }
            set
            {
                if (_oLEDCount == value)
                {
                    return;
                }
                _oLEDCount = value;
                OnPropertyChanged(bl.OLEDCount);
            }
        }
        public bool ShouldSerializeOLEDCount()
        {
            return OLEDCount > 0;
        }

        private int _motorsCount;

        public int MotorsCount
        {
            get
            {
                return _motorsCount;
            }
            set
            {
                if (_motorsCount == value)
                {
                    return;
                }
                _motorsCount = value;
                OnPropertyChanged(bl.MotorsCount);
            }
        }

        public bool ShouldSerializeMotorsCount()
        {
            return MotorsCount > 0;
        }

        [JsonIgnore]
        public string NamePortAndSpeedDescription => $"{DeviceName} ({PortName}@{CurrentBaudRate}bps)";

        private string _portName;

        public string PortName
        {
            get
            {
                return _portName;
            }
            set
            {
                if (string.Equals(_portName, value, StringComparison.Ordinal))
                {
                    return;
                }
                _portName = value;
                // Raises the description first, as the DeviceName and CurrentBaudRate setters also
                // do.
                OnPropertyChanged(bl.NamePortAndSpeedDescription);
                OnPropertyChanged(bl.PortName);
            }
        }

        private double _refreshPerSecond;
        /// <summary>
        /// Runtime statistic kept out of JSON like the datagram counters that follow; its internal
        /// setter limits updates to this assembly.
        /// </summary>
        [JsonIgnore]
        public double RefreshPerSecond
        {
            get
            {
                return _refreshPerSecond;
            }
            internal set
            {
                // Exact double comparison: any difference, however small, counts as a change and
                // raises the event.
                if (_refreshPerSecond == value)
                {
                    return;
                }
                _refreshPerSecond = value;
                OnPropertyChanged(bl.RefreshPerSecond);
            }
        }

        private bool _hasPerformanceStatistics;
        [JsonIgnore]
        public bool HasPerformanceStatistics
        {
            get
            {
                return _hasPerformanceStatistics;
            }
            set
            {
                if (_hasPerformanceStatistics == value)
                {
                    return;
                }
                _hasPerformanceStatistics = value;
                OnPropertyChanged(bl.HasPerformanceStatistics);
            }
        }

        private long _reemitedDatagramsCount;
        [JsonIgnore]
        public long ReemitedDatagramsCount
        {
            get
            {
                return _reemitedDatagramsCount;
            }
            set
            {
                if (_reemitedDatagramsCount == value)
                {
                    return;
                }
                _reemitedDatagramsCount = value;
                OnPropertyChanged(bl.ReemitedDatagramsCount);
            }
        }

        private long _reemitedDatagramsDueToWait;
        [JsonIgnore]
        public long ReemitedDatagramsDueToWait
        {
            get
            {
                return _reemitedDatagramsDueToWait;
            }
            set
            {
                if (_reemitedDatagramsDueToWait == value)
                {
                    return;
                }
                _reemitedDatagramsDueToWait = value;
                OnPropertyChanged(bl.ReemitedDatagramsDueToWait);
            }
        }
        private long _SentDatagramsCount;
        [JsonIgnore]
        public long SentDatagramsCount
        {
            get
            {
                return _SentDatagramsCount;
            }
            set
            {
                if (_SentDatagramsCount == value)
                {
                    return;
                }
                _SentDatagramsCount = value;
                OnPropertyChanged(bl.SentDatagramsCount);
            }
        }

        private long _failedDatagramsCount;
        [JsonIgnore]
        public long FailedDatagramsCount
        {
            get
            {
                return _failedDatagramsCount;
            }
            set
            {
                if (_failedDatagramsCount == value)
                {
                    return;
                }
                _failedDatagramsCount = value;
                OnPropertyChanged(bl.FailedDatagramsCount);
            }
        }

        /// <summary>
        /// Like the JsonIgnore on the property, this keeps RefreshPerSecond out of JSON.
        /// </summary>
        public bool ShouldSerializeRefreshPerSecond()
        {
            return false;
        }

        private int _rotaryEncodersCount;

        public int RotaryEncodersCount
        {
            get
            {
                return _rotaryEncodersCount;
            }
            // Settable only inside this assembly, yet still written to JSON when positive.
            internal set
            {
                if (_rotaryEncodersCount == value)
                {
                    return;
                }
                _rotaryEncodersCount = value;
                OnPropertyChanged(bl.RotaryEncodersCount);
            }
        }

        public bool ShouldSerializeRotaryEncodersCount()
        {
            return RotaryEncodersCount > 0;
        }


        /// <summary>
        /// Reported as 1 or 0 rather than bool, and a 0 is omitted from JSON. The flag is set when
        /// Features contains 'U' or ExpandedFeatures contains "boost"; for example, Features "UT"
        /// gives 1 here and 1 for HasTacho.
        /// </summary>
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        public int HasBoost
        {
            get
            {
                return ContainsFeature('U', "boost") ? 1 : 0;
            }
        }

        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        public int HasSpeedo
        {
            get
            {
                // Looks only at ExpandedFeatures, so no Features letter sets it, and the Features
                // setter accordingly does not raise its change.
                return ContainsFeature("speedo") ? 1 : 0;
            }
        }

        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        public bool IsBluetooth
        {
            get
            {
                // Whole-word match in ExpandedFeatures: List<string>.Contains uses ordinal,
                // case-sensitive equality, so an entry "Bluetooth" with a capital B does not
                // count.
                if (ContainsFeature("bluetooth"))
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
        }

        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        public int HasTacho
        {
            get
            {
                return ContainsFeature('T', "tachometer") ? 1 : 0;
            }
        }

        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        public int HasGearMatrix
        {
            get
            {
                // Character-only check, so ExpandedFeatures entries never set this flag.
                return ContainsFeature('M') ? 1 : 0;
            }
        }
        /// <summary>
        /// Has the same effect as DefaultValueHandling.Ignore on this property: both omit the value
        /// when it is 0.
        /// </summary>
        public bool ShouldSerializeHasGearMatrix()
        {
            return HasGearMatrix > 0;
        }

        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        public bool HasI2CLcd
        {
            get
            {
                // Bool flags with DefaultValueHandling.Ignore are written only when true.
                return ContainsFeature('L');
            }
        }

        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        public bool HasRGBMatrix
        {
            get
            {
                return ContainsFeature('R');
            }
        }

        private bool _inUse;
        [JsonIgnore]
        public bool InUse
        {
            get
            {
                return _inUse;
            }
            set
            {
                if (_inUse == value)
                {
                    return;
                }
                _inUse = value;
                OnPropertyChanged(bl.InUse);
            }
        }

        private bool _isLeonardo;
        public bool IsLeonardo
        {
            get
            {
                return _isLeonardo;
            }
            internal set
            {
                if (_isLeonardo == value)
                {
                    return;
                }
                _isLeonardo = value;
                OnPropertyChanged(bl.IsLeonardo);
            }
        }

        /// <summary>
        /// IsLeonardo is written only when true; a false value is left out.
        /// </summary>
        public bool ShouldSerializeIsLeonardo()
        {
            return IsLeonardo;
        }

        /// <summary>
        /// Starts as an empty list, so ContainsFeature(string) returns false until entries are
        /// added; the setter can still store null, which that method also treats as having no
        /// features.
        /// </summary>
        private List<string> _expandedFeatures = new List<string>();

        public List<string> ExpandedFeatures
        {
            get
            {
                return _expandedFeatures;
            }
            internal set
            {
                // object.Equals on two lists compares references, so assigning a new list with the
                // same entries still raises all five notifications, while adding to the existing
                // list in place raises none.
                if (Equals(_expandedFeatures, value))
                {
                    return;
                }
                _expandedFeatures = value;
                // Notifies the flags that consult ExpandedFeatures: HasBoost, HasSpeedo,
                // IsBluetooth and HasTacho.
                OnPropertyChanged(bl.HasBoost);
                OnPropertyChanged(bl.HasSpeedo);
                OnPropertyChanged(bl.IsBluetooth);
                OnPropertyChanged(bl.HasTacho);
                OnPropertyChanged(bl.ExpandedFeatures);
            }
        }

        private string _motorsBoard;

        public string MotorsBoard
        {
            get
            {
                return _motorsBoard;
            }
            set
            {
                if (string.Equals(_motorsBoard, value, StringComparison.Ordinal))
                {
                    return;
                }
                _motorsBoard = value;
                OnPropertyChanged(bl.MotorsBoard);
            }
        }
        /// <summary>
        /// Written only when not null; an empty string still counts as set and is written.
        /// </summary>
        public bool ShouldSerializeMotorsBoard()
        {
            return MotorsBoard != null;
        }

        private int _maxAheadDatagrams;
        [JsonIgnore]
        public int MaxAheadDatagrams
        {
            get
            {
                return _maxAheadDatagrams;
            }
            internal set
            {
                if (_maxAheadDatagrams == value)
                {
                    return;
                }
                _maxAheadDatagrams = value;
                OnPropertyChanged(bl.MaxAheadDatagrams);
            }
        }
        private int _datagramMaxLength;
        [JsonIgnore]
        public int DatagramMaxLength
        {
            get
            {
                return _datagramMaxLength;
            }
            internal set
            {
                if (_datagramMaxLength == value)
                {
                    return;
                }
                _datagramMaxLength = value;
                OnPropertyChanged(bl.DatagramMaxLength);
            }
        }
        private byte[] _mCUSignature;
        [JsonIgnore]
        public byte[] MCUSignature
        {
            get
            {
                return _mCUSignature;
            }
            internal set
            {
                // Arrays compare by reference, so a new array holding the same bytes still raises
                // both notifications.
                if (Equals(_mCUSignature, value))
                {
                    return;
                }
                _mCUSignature = value;
                // MCUModel is computed from this array, so its change is raised first.
                OnPropertyChanged(bl.MCUModel);
                OnPropertyChanged(bl.MCUSignature);
            }
        }

        /// <summary>
        /// Has no setter and no JsonIgnore, so Json.NET writes it as a read-only value computed
        /// from MCUSignature on each read.
        /// </summary>
        public string MCUModel
        {
            get
            {
                // BitConverter.ToString gives upper-case hex pairs joined by dashes, which Replace
                // strips. Bytes 1E 95 0F become "1E950F", which matches "ATmega328P" below. A null
                // signature is replaced by one zero byte, giving "00", which no case matches.
                string text = BitConverter.ToString(MCUSignature ?? new byte[1]).Replace("-", "");
                if (text != null)
                {
                    switch (text)
                    {
                        case "1E9007": return "ATtiny13";
                        case "1E910A": return "ATtiny2313";
                        case "1E920A": return "ATmega48P";
                        case "1E9307": return "ATmega8";
                        case "1E9406": return "ATmega168";
                        case "1E9502": return "ATmega32";
                        case "1E950F": return "ATmega328P";
                        case "1E9514": return "ATmega328-PU";
                        case "1E9602": return "ATmega64";
                        case "1E9609": return "ATmega644";
                        case "1E9702": return "ATmega128";
                        case "1E9703": return "ATmega1280";
                        case "1E9801": return "ATmega2560";
                        case "1E9587": return "ATmega32U4";
                    }
                }
                // Reached for a null signature and for any signature not in the table, including
                // one with more or fewer bytes.
                return "unknown";
            }
        }

        private string _USBDeviceName;

        /// <summary>
        /// NullValueHandling.Ignore omits the property from JSON while it is null, whereas the
        /// counts are written only when positive.
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string USBDeviceName
        {
            get
            {
                return _USBDeviceName;
            }
            set
            {
                if (string.Equals(_USBDeviceName, value, StringComparison.Ordinal))
                {
                    return;
                }
                _USBDeviceName = value;
                OnPropertyChanged(bl.USBDeviceName);
            }
        }
        private string _USBDriverVersion;

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string USBDriverVersion
        {
            get
            {
                return _USBDriverVersion;
            }
            set
            {
                if (string.Equals(_USBDriverVersion, value, StringComparison.Ordinal))
                {
                    return;
                }
                _USBDriverVersion = value;
                OnPropertyChanged(bl.USBDriverVersion);
            }
        }

        private string _Buffersize;
        [JsonIgnore]
        public string BufferSize
        {
            get
            {
                return _Buffersize;
            }
            internal set
            {
                if (string.Equals(_Buffersize, value, StringComparison.Ordinal))
                {
                    return;
                }
                _Buffersize = value;
                OnPropertyChanged(bl.BufferSize);
            }
        }

        /// <summary>
        /// Only this assembly updates the received count; like the other datagram counters, it is
        /// never saved.
        /// </summary>
        private long _receivedDatagramsCount;
        [JsonIgnore]
        public long ReceivedDatagramsCount
        {
            get
            {
                return _receivedDatagramsCount;
            }
            internal set
            {
                if (_receivedDatagramsCount == value)
                {
                    return;
                }
                _receivedDatagramsCount = value;
                OnPropertyChanged(bl.ReceivedDatagramsCount);
            }
        }

        /// <summary>
        /// Checks whether the byte's character appears anywhere in Features, so "TMU" contains 'M';
        /// a null Features gives false.
        /// </summary>
        public bool ContainsFeature(byte Feature)
        {
            return Features != null && Features.Contains((char)Feature);
        }
        /// <summary>
        /// Exact, case-sensitive whole-string match against the expanded list; a null list gives
        /// false.
        /// </summary>
        public bool ContainsFeature(string Feature)
        {
            if (ExpandedFeatures == null)
                return false;
            return ExpandedFeatures.Contains(Feature);
        }

        public bool ContainsFeature(char v)
        {
            // The char passes through byte, which keeps only its low eight bits; ASCII letters
            // such as 'R' (82) come through unchanged.
            return ContainsFeature((byte)v);
        }
        public bool ContainsFeature(char v, string Feature)
        {
            // The letter in Features or the word in ExpandedFeatures is enough; the word lookup is
            // skipped when the letter is found.
            return ContainsFeature((byte)v) || ContainsFeature(Feature);
        }
    }
}
