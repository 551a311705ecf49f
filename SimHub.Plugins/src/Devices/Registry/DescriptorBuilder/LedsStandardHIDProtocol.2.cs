/*
 * Configures a standard HID LED interface: usage page, usage, report id, report sizes, connect and
 * shutdown report switches, and detection ids, all raising change notifications. Matches scans for
 * HID devices only when first read, using the detection ids and the usage values, then caches the
 * sorted list. The counts are all read through that list. The cache is dropped when
 * DeviceDetection reports a Vid or Pid change or when Rescan runs, and the next read of Matches or
 * of any count scans again.
 */
using LanleLio;
using HidSharp;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using TaltaZa.Extensions;

namespace SimHub.Plugins.Devices.Registry.DescriptorBuilder
{
    public class LedsStandardHIDProtocol : HardwareInterfaceBase, ISerialNumberPicker
    {

        /// <summary>
        /// On by default here, so CanHaveMultipleInstances returns true until the picker is
        /// switched off.
        /// </summary>
        private bool _IsSerialNumberPickerEnabled = true;
        private bool _EnableShutdownReport;
        private bool _EnableConnectReport;
        /// <summary>
        /// Defaults in decimal: usage page 65280, usage 119, report id 104, HID report size 64.
        /// </summary>
        private int _HIDUsagePage = 0xFF00;
        private int _HIDUsage = 0x77;
        private int _HIDReportId = 0x68;
        private int _HIDReportSize = 0x40;
        public DeviceDetection DeviceDetection { get; } = new DeviceDetection();
        /// <summary>
        /// Kept separately from HIDReportSize although both default to 64; each is stored and
        /// notified on its own.
        /// </summary>
        private int _ReportSize = 0x40;
        private List<HidMatch> _Matches;

        public LedsStandardHIDProtocol()
        {
            // The handler filters by property name, so other DeviceDetection changes keep the
            // cached list; only Matches is announced here, not the counts.
            DeviceDetection.PropertyChanged += new PropertyChangedEventHandler((s, e) => {
                if (e.PropertyName == "Vid" || e.PropertyName == "Pid")
                {
                    _Matches = null;
                    RaisePropertyChanged(this, "Matches");
                }
            });
        }

        public override void Rescan()
        {
            // The cache is cleared before the notifications go out, so a view that re-reads
            // Matches or a count in response triggers a fresh scan instead of getting the old
            // list.
            _Matches = null;
            RaisePropertyChanged(this, "Matches");
            RaisePropertyChanged(this, "TotalMatches");
            RaisePropertyChanged(this, "InvalidMatches");
            RaisePropertyChanged(this, "ValidMatches");
        }

        public bool IsSerialNumberPickerEnabled
        {
            get => _IsSerialNumberPickerEnabled;
            set
            {
                if (_IsSerialNumberPickerEnabled == value) return;
                _IsSerialNumberPickerEnabled = value;
                RaisePropertyChanged(nameof(IsSerialNumberPickerEnabled));
            }
        }
        [JsonConverter(typeof(IntAsHexConverter))]
        public int HIDUsagePage
        {
            get => _HIDUsagePage;
            set
            {
                if (_HIDUsagePage == value) return;
                _HIDUsagePage = value;
                // These notifications tell bound views to re-read the match list and its counts
                // along with the usage page itself.
                RaisePropertyChanged(nameof(Matches));
                RaisePropertyChanged(nameof(ValidMatches));
                RaisePropertyChanged(nameof(InvalidMatches));
                RaisePropertyChanged(nameof(TotalMatches));
                RaisePropertyChanged(nameof(HIDUsagePage));
            }
        }
        [JsonConverter(typeof(IntAsHexConverter))]
        public int HIDUsage
        {
            get => _HIDUsage;
            set
            {
                if (_HIDUsage == value) return;
                _HIDUsage = value;
                RaisePropertyChanged(nameof(Matches));
                RaisePropertyChanged(nameof(ValidMatches));
                RaisePropertyChanged(nameof(InvalidMatches));
                RaisePropertyChanged(nameof(TotalMatches));
                RaisePropertyChanged(nameof(HIDUsage));
            }
        }
        [JsonConverter(typeof(IntAsHexConverter))]
        public int HIDReportId
        {
            get => _HIDReportId;
            set
            {
                if (_HIDReportId == value) return;
                _HIDReportId = value;
                RaisePropertyChanged(nameof(HIDReportId));
            }
        }
        public bool EnableShutdownReport
        {
            get => _EnableShutdownReport;
            set
            {
                if (_EnableShutdownReport == value) return;
                _EnableShutdownReport = value;
                RaisePropertyChanged(nameof(EnableShutdownReport));
            }
        }
        public bool EnableConnectReport
        {
            get => _EnableConnectReport;
            set
            {
                if (_EnableConnectReport == value) return;
                _EnableConnectReport = value;
                RaisePropertyChanged(nameof(EnableConnectReport));
            }
        }
        public int HIDReportSize
        {
            get => _HIDReportSize;
            set
            {
                if (_HIDReportSize == value) return;
                _HIDReportSize = value;
                RaisePropertyChanged(nameof(HIDReportSize));
            }
        }
        [JsonIgnore]
        public override HardwareInterfaceType HardwareInterfaceType => HardwareInterfaceType.StandardHID;
        public int ReportSize 
        {
            get => _ReportSize;
            set
            {
                if (_ReportSize == value) return;
                _ReportSize = value;
                RaisePropertyChanged(nameof(ReportSize));
            }
        }

        public override Boolean CanHaveMultipleInstances()
        {
            return IsSerialNumberPickerEnabled;
        }

        [JsonIgnore]
        public int ValidMatches => Matches.Where(i => i.Valid).Count();
        [JsonIgnore]
        public int InvalidMatches => Matches.Where(i => !i.Valid).Count();
        [JsonIgnore]
        public int TotalMatches => Matches.Count();
        [JsonIgnore]
        public List<HidMatch> Matches
        {
            // The ?? assignment stores the scan result, so repeated reads reuse one list until the
            // cache is set back to null.
            get => _Matches ?? (_Matches =
                StandardHIDLedDriver.ScanDevices(
                    DeviceDetection.Vid,
                    DeviceDetection.Pid,
                    null,
                    HIDUsagePage,
                    HIDUsage
                )
                // стабильный порядок — по DevicePath, чтобы UI/выбор не «прыгали»
                .OrderBy(i => i.Candidate.DevicePath)
                .ToList()
            );
        }

    }
}
