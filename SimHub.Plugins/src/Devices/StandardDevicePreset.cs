/*
 * Holds a device package's header fields and reports edits through PropertyChanged so bound views
 * refresh. Each setter returns early when the value is unchanged, so events fire only on real
 * changes. The string indexer supplies per-property validation for IDataErrorInfo. IsValid
 * combines those checks, and GenerateId derives the id from Brand and Name.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using Newtonsoft.Json;
using TaltaZa;

namespace SimHub.Plugins.Devices;

/// <summary>
/// Header of a device package, serialized as device.json and kept in the on-disk header cache.
/// </summary>
public class StandardDevicePreset : IDataErrorInfo, INotifyPropertyChanged
{
    private DateTime _sourceFileDate;
    private string _brand;
    private USBRequest _detectionDescriptor;
    private string _inheritedFrom;
    private bool _isDeprecated;
    /// <summary>
    /// Used when device.json does not set a limit.
    /// </summary>
    private int _maximumInstances = 99;
    private string _minimumSimHubVersion;
    private DateTime _generatedAt;
    private string _name;
    private string _standardDeviceId;
    /// <summary>
    /// A fresh preset starts at version 1, which appears as "001" in the generated file name.
    /// </summary>
    private int _templateVersion = 1;

    public DateTime SourceFileDate
    {
        get { return _sourceFileDate; }
        set
        {
            // DateTime equality compares ticks and ignores Kind, so a value that differs only in
            // Kind raises no change.
            if (DateTime.Equals(_sourceFileDate, value)) return;
            _sourceFileDate = value;
            OnPropertyChanged();
        }
    }

    protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
    {
        // The handler is copied to a local first, so a subscriber removed between the null check
        // and the call cannot cause a null invocation.
        PropertyChangedEventHandler propertyChanged = PropertyChanged;
        if (propertyChanged == null) return;
        propertyChanged(this, new PropertyChangedEventArgs(propertyName));
    }

    public event PropertyChangedEventHandler PropertyChanged;

    public string Brand
    {
        get { return _brand; }
        set
        {
            if (string.Equals(_brand, value, StringComparison.Ordinal)) return;
            _brand = value;
            OnPropertyChanged();
        }
    }

    public USBRequest DetectionDescriptor
    {
        get { return _detectionDescriptor; }
        set
        {
            // USBRequest and ScreenUSBRequest define no Equals override, so this is a reference
            // comparison. A new instance with the same VID and PID still counts as a change.
            if (Equals(_detectionDescriptor, value)) return;
            _detectionDescriptor = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// The object-level error is always null; all validation goes through the per-property indexer.
    /// </summary>
    [JsonIgnore]
    public string Error => null;

    /// <summary>
    /// Version is zero padded to three digits, e.g. id "BrandWheel", version 2, minimum "8.0" gives
    /// "BrandWheel_002_8.0".
    /// </summary>
    [JsonIgnore]
    public string GeneratedFileNameWithoutExtension => StandardDeviceId + "_" + TemplateVersion
        .ToString().PadLeft(3, '0') + "_" + MinimumSimHubVersion;

    public string InheritedFrom
    {
        get
        {
            return _inheritedFrom;
        }
        set
        {
            if (string.Equals(_inheritedFrom, value, StringComparison.Ordinal)) return;
            _inheritedFrom = value;
            OnPropertyChanged();
        }
    }

    public bool IsDeprecated
    {
        get { return _isDeprecated; }
        set
        {
            if (_isDeprecated == value) return;
            _isDeprecated = value;
            OnPropertyChanged();
        }
    }

    public int MaximumInstances
    {
        get { return _maximumInstances; }
        set
        {
            // No range check is applied, so zero or negative limits are stored as given.
            if (_maximumInstances == value) return;
            _maximumInstances = value;
            OnPropertyChanged();
        }
    }

    public string MinimumSimHubVersion
    {
        get { return _minimumSimHubVersion; }
        set
        {
            if (string.Equals(_minimumSimHubVersion, value, StringComparison.Ordinal)) return;
            _minimumSimHubVersion = value;
            // The three inputs of GeneratedFileNameWithoutExtension also raise a change for it so
            // bindings refresh.
            OnPropertyChanged(nameof(GeneratedFileNameWithoutExtension));
            OnPropertyChanged();
        }
    }

    public DateTime GeneratedAt
    {
        get { return _generatedAt; }
        set
        {
            if (DateTime.Equals(_generatedAt, value)) return;
            _generatedAt = value;
            OnPropertyChanged();
        }
    }

    public string Name
    {
        get { return _name; }
        set
        {
            if (string.Equals(_name, value, StringComparison.Ordinal)) return;
            _name = value;
            OnPropertyChanged();
        }
    }

    public string StandardDeviceId
    {
        get { return _standardDeviceId; }
        set
        {
            if (string.Equals(_standardDeviceId, value, StringComparison.Ordinal)) return;
            _standardDeviceId = value;
            // Like MinimumSimHubVersion, this also notifies GeneratedFileNameWithoutExtension
            // because the id is part of that name.
            OnPropertyChanged(nameof(GeneratedFileNameWithoutExtension));
            OnPropertyChanged();
        }
    }

    public int TemplateVersion
    {
        get
        {
            return _templateVersion;
        }
        set
        {
            if (_templateVersion == value) return;
            _templateVersion = value;
            // The padding only reaches three digits, so version 1000 appears in full as "1000".
            OnPropertyChanged(nameof(GeneratedFileNameWithoutExtension));
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// IDataErrorInfo per-property validation; null means valid. Only Name, Brand and
    /// StandardDeviceId are checked.
    /// </summary>
    [JsonIgnore]
    public string this[string name]
    {
        get
        {
            string result = null;
            // Names are compared ordinally, and any property other than the three handled here
            // returns null, meaning valid.
            if (name == nameof(Name))
            {
                if(string.IsNullOrWhiteSpace(Name))
                    result = "Empty Name";
            }
            else if (name == nameof(Brand))
            {
                if (string.IsNullOrWhiteSpace(Brand))
                    result = "Empty brand";
            }
            else if (name == nameof(StandardDeviceId))
            {
                // A non-blank id fails if file-name cleaning or removing spaces and hyphens would
                // change it. For example, "My Wheel" fails because removing the space gives
                // "MyWheel", while "MyWheel" passes.
                if (string.IsNullOrWhiteSpace(StandardDeviceId))
                    result = "Empty Standard Device Id";
                else if (StandardDeviceId != FileOP.CleanFileName(StandardDeviceId).Replace(" ", "").Replace("-", ""))
                    result = "Illegal characters in Standard Device Id";
            }
            return result;
        }
    }

    /// <summary>
    /// True only when all three checked properties pass.
    /// </summary>
    public bool IsValid()
    {
        // All stops at the first non-null message, so later checks are skipped once one fails.
        return new [] { nameof(Name), nameof(Brand), nameof(StandardDeviceId) }.Select(i => this[i])
               .All(i => i == null);
    }

    /// <summary>
    /// Assigning StandardDeviceId goes through its setter, so GenerateId raises change events for
    /// both the id and the generated file name.
    /// </summary>
    internal void GenerateId()
    {
        // Brand and name joined by the only underscore left, e.g. "My Brand" and "Wheel-X" give
        // "MyBrand_WheelX".
        StandardDeviceId = FileOP.CleanFileName(Brand).Replace(" ", "").Replace("_", "") + "_" +
                           FileOP.CleanFileName(Name).Replace(" ", "").Replace("-", "").Replace("_", "");
    }
}
