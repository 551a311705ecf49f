/*
 * Holds four string values, Increment, Decrement, ToggleMute and ResetCalibration, and reports
 * changes to them through INotifyPropertyChanged. Each setter is internal, so only code in the
 * same assembly can assign a value. Each setter stores the value and raises only when the new
 * string differs from the old one. Event arguments come from shared PropertyNames instances and
 * are not built on each call.
 */
using System;
using Newtonsoft.Json;
using System.ComponentModel;
using TaltaZa;
using SimHub.Plugins.ProfilesCommon;

namespace SimHub.Plugins.DataPlugins.ShakeItV3.Settings
{
    public class Actions : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void RaisePropertyChanged(PropertyChangedEventArgs eventArgs)
        {
            // The null-conditional invoke skips raising when nothing is subscribed, so setters can
            // run before any binding is attached.
            PropertyChanged?.Invoke(this, eventArgs);
        }

        public string Increment
        {
            get => _Increment;
            internal set
            {
                // The comparison is ordinal and case-sensitive, so "a" to "A" counts as a change.
                // Null to null counts as equal and raises nothing.
                if (string.Equals(_Increment, value, StringComparison.Ordinal)) return;
                _Increment = value;
                RaisePropertyChanged(PropertyNames.Increment);
            }
        }
        private string _Increment;

        public string Decrement
        {
            get => _Decrement;
            internal set
            {
                if (string.Equals(_Decrement, value, StringComparison.Ordinal)) return;
                _Decrement = value;
                RaisePropertyChanged(PropertyNames.Decrement);
            }
        }
        private string _Decrement;


        public string ToggleMute
        {
            get => _ToggleMute;
            internal set
            {
                if (string.Equals(_ToggleMute, value, StringComparison.Ordinal)) return;
                _ToggleMute = value;
                RaisePropertyChanged(PropertyNames.ToggleMute);
            }
        }
        private string _ToggleMute;


        public string ResetCalibration
        {
            get => _ResetCalibration;
            internal set
            {
                if (string.Equals(_ResetCalibration, value, StringComparison.Ordinal)) return;
                _ResetCalibration = value;
                RaisePropertyChanged(PropertyNames.ResetCalibration);
            }
        }
        private string _ResetCalibration;
    }
}
