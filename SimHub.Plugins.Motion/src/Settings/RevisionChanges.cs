/*
 * Represents one entry in a comparison of revisions: a key with its old and new text, bindable
 * through PropertyChanged. Changed is computed from the two values, so the setters for OldValue
 * and NewValue also announce it.
 */
namespace Simhub.Plugins.Motion.Settings;

using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using JetBrains.Annotations;

public class RevisionChanges : INotifyPropertyChanged
{
    private string? _oldValue;
    private string? _newValue;
    private string? _key;

    [CanBeNull]
    public string? OldValue
    {
        get => _oldValue;
        set
        {
            if (string.Equals(_oldValue, value, StringComparison.Ordinal))
            {
                return;
            }

            _oldValue = value;
            OnPropertyChanged(nameof(Changed));
            OnPropertyChanged(nameof(OldValue));
        }
    }

    [CanBeNull]
    public string? NewValue
    {
        get => _newValue;
        set
        {
            if (string.Equals(_newValue, value, StringComparison.Ordinal))
            {
                return;
            }

            _newValue = value;
            OnPropertyChanged(nameof(Changed));
            OnPropertyChanged(nameof(NewValue));
        }
    }

    [CanBeNull]
    public string? Key
    {
        get => _key;
        set
        {
            if (string.Equals(_key, value, StringComparison.Ordinal))
            {
                return;
            }

            _key = value;
            OnPropertyChanged(nameof(Key));
        }
    }

    /// <summary>
    /// Uses string ==, which compares ordinally and treats two nulls as equal. For example, null
    /// and "" count as changed, while two nulls do not.
    /// </summary>
    public bool Changed => OldValue != NewValue;

    /// <summary>
    /// The attribute applies to the event's backing field, so subscribed handlers are left out of
    /// serializers that honour NonSerialized.
    /// </summary>
    [field: NonSerialized]
    public event PropertyChangedEventHandler? PropertyChanged;

    protected void OnPropertyChanged(string propertyName)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
}
