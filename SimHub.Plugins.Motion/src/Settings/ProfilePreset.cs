/*
 * A named preset whose Code starts as a fresh GUID string for each instance, so presets differ by
 * code unless one is assigned. Name and Code raise PropertyChanged only when the new value differs
 * under ordinal comparison. ProfileRevision looks up per-effect preset settings by Code and labels
 * their keys by Name.
 */
using System;
using System.ComponentModel;

namespace Simhub.Plugins.Motion.Settings
{
    public class ProfilePreset : INotifyPropertyChanged
    {
        private string _name;
        /// <summary>
        /// A deserialized value replaces this generated code through the setter.
        /// </summary>
        private string _code = Guid.NewGuid().ToString();

        public event PropertyChangedEventHandler PropertyChanged;

        public string Name
        {
            get => _name;
            set
            {
                if (string.Equals(_name, value, StringComparison.Ordinal))
                {
                    return;
                }

                _name = value;
                OnPropertyChanged(nameof(Name));
            }
        }

        public string Code
        {
            get => _code;
            set
            {
                if (string.Equals(_code, value, StringComparison.Ordinal))
                {
                    return;
                }

                _code = value;
                OnPropertyChanged(nameof(Code));
            }
        }

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
