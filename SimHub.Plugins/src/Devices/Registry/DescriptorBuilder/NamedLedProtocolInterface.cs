/*
 * Describes an LED device that uses a named protocol and carries free-form key/value metadata for
 * it. MetadataRows is the only storage: editing happens row by row, while Metadata is a dictionary
 * rebuilt from the rows on each read and, when assigned, replaces all rows. The typed getters look
 * a key up in the rows, trim the value and parse it with invariant culture. When the key is
 * absent, blank or unparsable, they log a warning and return null.
 */
using LanleLio;
using SimHub.Plugins.Devices.Registry.DescriptorBuilder.LEDS;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using Newtonsoft.Json;

namespace SimHub.Plugins.Devices.Registry.DescriptorBuilder
{
    /// <summary>
    /// One editable metadata row; each setter skips ordinal-equal values so a no-op assignment
    /// fires no event.
    /// </summary>
    public class NamedProtocolMetadataEntry : INotifyPropertyChanged
    {
        private string _Key;
        private string _Value;

        public event PropertyChangedEventHandler PropertyChanged;

        public string Key
        {
            get => _Key;
            set
            {
                if (string.Equals(_Key, value, StringComparison.Ordinal)) return;
                _Key = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(Key)));
            }
        }

        public string Value
        {
            get => _Value;
            set
            {
                if (string.Equals(_Value, value, StringComparison.Ordinal)) return;
                _Value = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(Value)));
            }
        }

        protected void OnPropertyChanged(PropertyChangedEventArgs eventArgs)
        {
            PropertyChanged?.Invoke(this, eventArgs);
        }
    }

    public class LedsNamedProtocol : HardwareInterfaceBase, ISerialNumberPicker
    {
        private readonly ObservableCollection<NamedProtocolMetadataEntry> metadataRows = new ObservableCollection<NamedProtocolMetadataEntry>();
        private string _InterfaceId;
        private bool _IsSerialNumberPickerEnabled;

        public string InterfaceId
        {
            get => _InterfaceId;
            set => SetProperty(ref _InterfaceId, value, nameof(InterfaceId));
        }

        public bool IsSerialNumberPickerEnabled
        {
            get => _IsSerialNumberPickerEnabled;
            set => SetProperty(ref _IsSerialNumberPickerEnabled, value, nameof(IsSerialNumberPickerEnabled));
        }

        /// <summary>
        /// Replace makes Json.NET build a new dictionary and hand it to the setter; adding to the
        /// getter's result would only fill a throwaway copy.
        /// </summary>
        [JsonProperty(ObjectCreationHandling = ObjectCreationHandling.Replace)]
        public Dictionary<string, string> Metadata
        {
            get
            {
                // Keys compare case-insensitively after trimming, so a later row overwrites an
                // earlier one: rows ('Speed','1') and (' speed ','2') give one entry under 'Speed'
                // with value '2'. Blank keys are skipped and a null value becomes an empty string.
                var result = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                foreach (var entry in MetadataRows.Where(entry => !string.IsNullOrWhiteSpace(entry.Key)))
                {
                    result[entry.Key.Trim()] = entry.Value ?? string.Empty;
                }
                return result;
            }
            set
            {
                if (Equals(Metadata, value)) return;

                // Assigning null leaves no rows; otherwise one row is added per entry, with keys
                // and values as given.
                MetadataRows.Clear();
                foreach (var source in value ?? new Dictionary<string, string>())
                {
                    MetadataRows.Add(new NamedProtocolMetadataEntry
                    {
                        Key = source.Key,
                        Value = source.Value
                    });
                }
                RaisePropertyChanged(this, nameof(Metadata));
            }
        }

        [JsonIgnore]
        public ObservableCollection<NamedProtocolMetadataEntry> MetadataRows => metadataRows;

        public override HardwareInterfaceType HardwareInterfaceType => HardwareInterfaceType.NamedProtocol;

        public DeviceDetection DeviceDetection { get; } = new DeviceDetection();

        public override bool CanHaveMultipleInstances() => IsSerialNumberPickerEnabled;

        /// <summary>
        /// A '0x' prefix selects hex, e.g. '0x1F' gives 31; otherwise the value is read as a
        /// decimal with optional sign, e.g. '-5'. '0x' alone fails both parses and is logged.
        /// </summary>
        public int? GetMetadataInt(string name)
        {
            if (!TryGetMetadataString(name, out var value)) return null;

            if (value.StartsWith("0x", StringComparison.OrdinalIgnoreCase)
                && int.TryParse(value.Substring(2), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out var hex))
                return hex;

            if (int.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out var number))
                return number;

            LogMetadataConversionError(name, value, "integer");
            return null;
        }

        /// <summary>
        /// Accepts 'true' or 'false' in any letter case, or '0' and '1'; anything else, such as
        /// 'yes', is logged and gives null.
        /// </summary>
        public bool? GetMetadataBool(string name)
        {
            if (!TryGetMetadataString(name, out var value)) return null;

            if (bool.TryParse(value, out var parsed))
                return parsed;

            if (value == "0" || value == "1")
                return value == "1";

            LogMetadataConversionError(name, value, "boolean");
            return null;
        }

        /// <summary>
        /// Parses with invariant culture and NumberStyles.Float, so '1.5' and '2e3' are accepted
        /// while '1,5' is rejected and logged.
        /// </summary>
        public double? GetMetadataDouble(string name)
        {
            if (!TryGetMetadataString(name, out var value)) return null;

            if (double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out var parsed))
                return parsed;

            LogMetadataConversionError(name, value, "number");
            return null;
        }

        /// <summary>
        /// Takes the last row whose trimmed key matches ignoring case, the same row that wins in
        /// Metadata. If that row's value is blank, earlier rows with the same key are not checked;
        /// the method logs a warning and returns false with value null.
        /// </summary>
        public bool TryGetMetadataString(string name, out string value)
        {
            var entry = MetadataRows.LastOrDefault(candidate =>
                string.Equals(candidate.Key?.Trim(), name, StringComparison.OrdinalIgnoreCase));
            value = entry?.Value?.Trim();

            if (!string.IsNullOrWhiteSpace(value))
                return true;

            Logging.Current.Warn($"Named LED protocol '{InterfaceId}': metadata value '{name}' was not found.");
            value = null;
            return false;
        }

        private void LogMetadataConversionError(string name, string value, string targetType)
        {
            Logging.Current.Warn($"Named LED protocol '{InterfaceId}': metadata value '{name}' ('{value}') could not be converted to {targetType}.");
        }
    }
}
