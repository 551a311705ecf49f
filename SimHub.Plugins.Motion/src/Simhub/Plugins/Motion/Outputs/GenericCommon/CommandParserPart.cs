/*
 * Holds one part of a parsed command as four bindable values. Each setter raises PropertyChanged
 * only when the stored value actually changes, so assigning the same value again sends no
 * notification. AxisSource starts at -1 rather than 0.
 */
using System;
using System.ComponentModel;

namespace SimHub.Plugins.Motion.Outputs.GenericCommon;

public class CommandParserPart : INotifyPropertyChanged
{
    private string _initialString;

    private bool _isFromRegEx;

    private bool _isConstant;

    private int _axisSource = -1;

    /// <summary>
    /// The field: target puts the attribute on the compiler-generated backing field, so subscribers
    /// are left out when the object is serialized with the binary formatter.
    /// </summary>
    [field: NonSerialized]
    public event PropertyChangedEventHandler PropertyChanged;

    public string InitialString
    {
        get
        {
            return _initialString;
        }
        set
        {
            // Ordinal comparison counts strings that differ only by case or culture as a change.
            // The static Equals accepts null on either side without throwing.
            if (!string.Equals(_initialString, value, System.StringComparison.Ordinal))
            {
                _initialString = value;
                this.OnPropertyChanged("InitialString");
            }
        }
    }

    public bool IsFromRegEx
    {
        get
        {
            return _isFromRegEx;
        }
        set
        {
            if (_isFromRegEx != value)
            {
                _isFromRegEx = value;
                this.OnPropertyChanged("IsFromRegEx");
            }
        }
    }

    public bool IsConstant
    {
        get
        {
            return _isConstant;
        }
        set
        {
            if (_isConstant != value)
            {
                _isConstant = value;
                this.OnPropertyChanged("IsConstant");
            }
        }
    }

    public int AxisSource
    {
        get
        {
            return _axisSource;
        }
        set
        {
            if (_axisSource != value)
            {
                _axisSource = value;
                this.OnPropertyChanged("AxisSource");
            }
        }
    }

    protected void OnPropertyChanged(string propertyName)
    {
        // Copying the delegate to a local first means a subscriber removed on another thread
        // between the null check and the call cannot cause a null reference.
        PropertyChangedEventHandler handler = PropertyChanged;
        if (handler != null)
        {
            handler(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
