/*
 * Wraps a polled input axis: a value provider plus an optional connectivity check, with change
 * notification for bindings. UpdateValue is the poll step and refreshes IsConnected and the
 * private LastValue. UpdateUIValue then copies LastValue into the public CurrentValue, so
 * CurrentValueChanged follows only that second call. Every setter returns early on an unchanged
 * value.
 */
using System;
using System.ComponentModel;

namespace SimHub.Plugins
{
    public sealed class RegisteredAxis : INotifyPropertyChanged
    {
        public event EventHandler CurrentValueChanged;

        public event EventHandler IsConnectedChanged;

        public event PropertyChangedEventHandler PropertyChanged;

        private double currentValue;

        private double lastValue;

        private bool initialized;

        private bool isConnected;

        /// <summary>
        /// If this is null or returns null, the axis reads as 0.0.
        /// </summary>
        internal Func<double?> Provider;

        public double CurrentValue
        {
            get
            {
                return this.currentValue;
            }
            private set
            {
                if (this.currentValue == value)
                    return;
                this.currentValue = value;
                this.OnCurrentValueChanged();
                this.OnPropertyChanged(nameof(CurrentValue));
            }
        }

        private void OnCurrentValueChanged()
        {
            EventHandler currentValueChanged = this.CurrentValueChanged;
            if (currentValueChanged == null)
                return;
            currentValueChanged(this, EventArgs.Empty);
        }

        private void OnIsConnectedChanged()
        {
            EventHandler isConnectedChanged = this.IsConnectedChanged;
            if (isConnectedChanged != null)
                isConnectedChanged(this, EventArgs.Empty);
            // A connection change also raises CurrentValueChanged, because GetCurrentValue
            // switches between a number and null even when LastValue stays the same.
            EventHandler currentValueChanged = this.CurrentValueChanged;
            if (currentValueChanged == null)
                return;
            currentValueChanged(this, EventArgs.Empty);
        }

        /// <summary>
        /// Holds the latest polled reading and raises only PropertyChanged.
        /// </summary>
        private double LastValue
        {
            get
            {
                return this.lastValue;
            }
            set
            {
                if (this.lastValue == value)
                    return;
                this.lastValue = value;
                this.OnPropertyChanged(nameof(LastValue));
            }
        }

        public string Name { get; }

        public bool Initialized
        {
            get
            {
                return this.initialized;
            }
            private set
            {
                if (this.initialized == value)
                    return;
                this.initialized = value;
                this.OnPropertyChanged(nameof(Initialized));
            }
        }

        public bool IsConnected
        {
            get
            {
                return this.isConnected;
            }
            private set
            {
                if (this.isConnected == value)
                    return;
                this.isConnected = value;
                this.OnIsConnectedChanged();
                this.OnPropertyChanged(nameof(IsConnected));
            }
        }

        /// <summary>
        /// When null, the axis counts as always connected.
        /// </summary>
        private Func<bool> ValidProvider { get; }

        internal RegisteredAxis(string name, Func<double?> provider, bool alreadyInitialized, Func<bool> validProvider)
        {
            this.Name = name;
            this.Provider = provider;
            // Seeds LastValue with the first reading, so UpdateValue counts only a later,
            // different reading as movement.
            this.LastValue = provider?.Invoke() ?? 0.0;
            this.Initialized = alreadyInitialized;
            // This must be assigned before IsConnected below, which reads it.
            this.ValidProvider = validProvider;
            this.IsConnected = this.ValidProvider?.Invoke() ?? true;
        }

        internal void UpdateValue()
        {
            this.IsConnected = this.ValidProvider?.Invoke() ?? true;
            // A disconnected axis keeps its previous LastValue and Initialized state.
            if (!this.IsConnected)
                return;
            double newValue = this.Provider?.Invoke() ?? 0.0;
            // Initialized is set only on a change. If the axis was built from a reading of 0.5, a
            // poll returning 0.5 leaves it false and GetCurrentValue stays null until the reading
            // moves, say to 0.6, unless alreadyInitialized was true.
            if (this.LastValue == newValue)
                return;
            this.Initialized = true;
            this.LastValue = newValue;
        }

        public double? GetCurrentValue()
        {
            return this.Initialized && this.IsConnected ? new double?(this.LastValue) : new double?();
        }

        internal void UpdateUIValue()
        {
            // Goes through the CurrentValue setter, so events fire only when LastValue differs
            // from the value last copied.
            this.CurrentValue = this.LastValue;
        }

        private void OnPropertyChanged(string propertyName)
        {
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
