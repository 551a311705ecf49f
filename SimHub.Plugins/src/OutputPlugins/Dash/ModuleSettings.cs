/*
 * Holds one module's display settings and raises change notifications for UI binding; each setter
 * ignores assignments of the current value, so listeners fire only on a real change.
 */
using System;
using System.ComponentModel;
using Newtonsoft.Json;
using SimHub.Plugins.Styles;
using GameReaderCommon;
using System.Windows;
using SimHub.Plugins.OutputPlugins.Dash;
using ACSerialDash.Internals;

namespace SimHub.Plugins.OutputPlugins.Dash
{
    public class ModuleSettings : INotifyPropertyChanged
    {
        private int _Luminosity;
        /// <summary>
        /// Raises LuminosityChanged before PropertyChanged, so dedicated listeners see the new
        /// value first; the field starts at 0.
        /// </summary>
        public int Luminosity { get { return _Luminosity; } set { if (_Luminosity == value) { return; } _Luminosity = value; OnLuminosityChanged(); OnPropertyChanged(BindableProperties.Luminosity); } }
        /// <summary>
        /// Handlers receive null rather than EventArgs.Empty, so they must not dereference the
        /// event arguments.
        /// </summary>
        public void OnLuminosityChanged() { LuminosityChanged?.Invoke(this, null); }
        public event EventHandler LuminosityChanged;

        private int _Number = 0;
        public int Number { get { return _Number; } set { if (_Number == value) { return; } _Number = value; OnPropertyChanged(BindableProperties.Number); } }

        private bool _Reverse = false;
        public bool Reverse { get { return _Reverse; } set { if (_Reverse == value) { return; } _Reverse = value; OnReverseChanged(); OnPropertyChanged(BindableProperties.Reverse); } }
        public void OnReverseChanged() { LuminosityChanged?.Invoke(this, null); }

        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged(PropertyChangedEventArgs eventArgs) { PropertyChanged?.Invoke(this, eventArgs); }
    }
}
