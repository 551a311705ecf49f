/*
 * Holds the settings for an LED device reached over standard HID and finds connected devices that
 * fit them. Each setting raises change notifications through SetProperty, and the report IDs and
 * usage values are serialized through IntAsHexConverter. Matches is a lazily built, cached scan
 * that uses the detection Vid and Pid plus the usage page and usage, and the three count
 * properties read from it. The cache is dropped when Vid or Pid change in DeviceDetection or when
 * Rescan is called, and the next read of Matches scans again.
 */
using LanleLio;
using log4net;
using Newtonsoft.Json;
using SimHub.Plugins.Devices.Registry.DescriptorBuilder.LEDS;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Security.Policy;
using TaltaZa.Extensions;

namespace SimHub.Plugins.Devices.Registry.DescriptorBuilder
{
    public class LedsStandardHIDProtocol : HardwareInterfaceBase, ISerialNumberPicker
    {
        private List<HidMatch> _Matches;
        bool _IsSerialNumberPickerEnabled = true;
        public bool IsSerialNumberPickerEnabled
        {
            get => _IsSerialNumberPickerEnabled;
            set => SetProperty(ref _IsSerialNumberPickerEnabled, value, nameof(IsSerialNumberPickerEnabled));
        }

        int _HIDUsagePage = 0xFF00;
        int _HIDUsage = 119;
        int _HIDReportId = 104;
        int _HIDFansReportId = 105;
        int _HIDMotorsReportId = 106;


        public DeviceDetection DeviceDetection { get; } = new DeviceDetection();

        [JsonConverter(typeof(IntAsHexConverter))]
        public int HIDUsagePage
        {
            get => _HIDUsagePage;
            // Besides its own name, the setter announces the match counts and Matches so bound
            // views read them again; it does not clear the cached list, so within this class a new
            // scan happens only after Rescan or a Vid or Pid change.
            set => SetProperty(ref _HIDUsagePage, value, nameof(HIDUsagePage), nameof(ValidMatches), nameof(InvalidMatches), nameof(TotalMatches), nameof(Matches));
        }

        [JsonConverter(typeof(IntAsHexConverter))]
        public int HIDUsage
        {
            get => _HIDUsage;
            set => SetProperty(ref _HIDUsage, value, nameof(HIDUsage), nameof(ValidMatches), nameof(InvalidMatches), nameof(TotalMatches), nameof(Matches));
        }

        [JsonConverter(typeof(IntAsHexConverter))]
        public int HIDReportId
        {
            get => _HIDReportId;
            set => SetProperty(ref _HIDReportId, value, nameof(HIDReportId));
        }

        [JsonConverter(typeof(IntAsHexConverter))]
        public int HIDFansReportId
        {
            get => _HIDFansReportId;
            set => SetProperty(ref _HIDFansReportId, value, nameof(HIDFansReportId));
        }

        [JsonConverter(typeof(IntAsHexConverter))]
        public int HIDMotorsReportId
        {
            get => _HIDMotorsReportId;
            set => SetProperty(ref _HIDMotorsReportId, value, nameof(HIDMotorsReportId));
        }

        bool _EnableShutdownReport = false;
        public bool EnableShutdownReport
        {
            get => _EnableShutdownReport;
            set => SetProperty(ref _EnableShutdownReport, value, nameof(EnableShutdownReport));
        }

        bool _EnableConnectReport = false;
        public bool EnableConnectReport
        {
            get => _EnableConnectReport;
            set => SetProperty(ref _EnableConnectReport, value, nameof(EnableConnectReport));
        }

        int _HIDReportSize = 64;
        public int HIDReportSize
        {
            get => _HIDReportSize;
            // Raises both ReportSize and HIDReportSize, since ReportSize is only a view onto this
            // value.
            set => SetProperty(ref _HIDReportSize, value, nameof(ReportSize), nameof(HIDReportSize));
        }

        bool _IsLegacySerialFallbackEnabled;
        public bool IsLegacySerialFallbackEnabled
        {
            get => _IsLegacySerialFallbackEnabled;
            set => SetProperty(ref _IsLegacySerialFallbackEnabled, value, nameof(IsLegacySerialFallbackEnabled));
        }

        public DeviceDetection LegacySerialDeviceDetection { get; } = new DeviceDetection();

        /// <summary>
        /// Json.NET looks up ShouldSerialize methods by name, so the fallback flag and its
        /// detection settings are written only while the fallback is enabled.
        /// </summary>
        public bool ShouldSerializeIsLegacySerialFallbackEnabled()
        {
            return IsLegacySerialFallbackEnabled;
        }

        public bool ShouldSerializeLegacySerialDeviceDetection()
        {
            return IsLegacySerialFallbackEnabled;
        }

        [JsonIgnore]
        public override HardwareInterfaceType HardwareInterfaceType => HardwareInterfaceType.StandardHID;

        /// <summary>
        /// Alias of HIDReportSize; a different value is stored in HIDReportSize, which already
        /// notifies ReportSize, and ReportSize is then notified once more, while an equal value
        /// returns early.
        /// </summary>
        public int ReportSize
        {
            get => HIDReportSize;
            set
            {
                if (ReportSize == value)
                {
                    return;
                }

                HIDReportSize = value;
                RaisePropertyChanged(nameof(ReportSize));
            }
        }

        /// <summary>
        /// Always false, so the size appears in JSON only as HIDReportSize.
        /// </summary>
        public bool ShouldSerializeReportSize()
        {
            // Keeping serializing code clean for matching devices
            return false;
        }

        /// <summary>
        /// Several instances are allowed only while the serial number picker is enabled.
        /// </summary>
        public override bool CanHaveMultipleInstances() => IsSerialNumberPickerEnabled;

        [JsonIgnore]
        public int ValidMatches => Matches.Where(i => i.Valid).Count();

        [JsonIgnore]
        public int InvalidMatches => Matches.Where(i => i.Valid == false).Count();

        [JsonIgnore]
        public int TotalMatches => Matches.Count();

        [JsonIgnore]
        public List<HidMatch> Matches { get
            {
                // Scans once and caches the result, sorted by device path so rows come out in the
                // same order on every scan.
                return _Matches ?? (_Matches = StandardHIDLedDriver.ScanDevices(DeviceDetection.Vid, DeviceDetection.Pid, null, HIDUsagePage, HIDUsage, false).OrderBy(i => i.Candidate.DevicePath).ToList());
            }
        }

        public LedsStandardHIDProtocol()
        {
            // Only Vid and Pid changes invalidate the cache; other DeviceDetection changes keep
            // the current list, and only Matches is announced here, not the counts.
            DeviceDetection.PropertyChanged += (s, e) =>
            {
                if (e.PropertyName == nameof(DeviceDetection.Vid) || e.PropertyName == nameof(DeviceDetection.Pid))
                {
                    _Matches = null;
                    RaisePropertyChanged(this, nameof(Matches));
                }
            };
        }

        public override void Rescan()
        {
            // Unlike the Vid and Pid handler, Rescan also notifies the three counts, so count
            // bindings recompute from the new scan.
            _Matches = null;
            RaisePropertyChanged(this, nameof(Matches));
            RaisePropertyChanged(this, nameof(TotalMatches));
            RaisePropertyChanged(this, nameof(InvalidMatches));
            RaisePropertyChanged(this, nameof(ValidMatches));
        }
    }
}
