/*
 * Abstract base for wind outputs. Subclasses supply IsConnected, Send and FinalizeOutput, and can
 * override Init and the enable hook. Connected is nullable, so it can also mean "unknown". Both
 * bindable properties notify only on real change.
 */
using SimHub.Plugins.DataPlugins.ShakeItWind.Settings;
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace SimHub.Plugins.DataPlugins.ShakeItWind.Outputs
{
    public abstract class OutputBase : INotifyPropertyChanged
    {
        public bool? Connected
        {
            get => _connected;
            set
            {
                if (_connected == value) return;
                _connected = value;
                OnPropertyChanged(nameof(Connected));
            }
        }

        public bool IsEnabled
        {
            get => _isEnabled;
            set
            {
                if (_isEnabled == value) return;
                _isEnabled = value;
                // The hook runs before the notification, so listeners see any state the hook has
                // already changed.
                OnIsEnabledChanged();
                OnPropertyChanged(nameof(IsEnabled));
            }
        }

        public virtual void Init()
        {
        }

        public abstract bool? IsConnected();

        public abstract void Send(OutputStatus status);

        public abstract void FinalizeOutput();

        protected virtual void OnIsEnabledChanged()
        {
        }

        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// CallerMemberName fills the name when a property setter calls this without an argument.
        /// </summary>
        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        private bool? _connected;
        private bool _isEnabled;
    }
}
