/*
 * Holds two overlay display flags, both true by default. Each setter raises PropertyChanged only
 * when the value actually changes, so bindings are not refreshed on repeated assignments of the
 * same value.
 */
using System;
using System.ComponentModel;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.Overlays
{
    public class OverlaySettings : INotifyPropertyChanged
    {
        private bool _showInformationMessage = true;
        private bool _overlaySettingsExpanded = true;

        /// <summary>
        /// The attribute targets the compiler-generated backing field of the event, so serializers
        /// that honour NonSerialized skip the subscriber list.
        /// </summary>
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        public bool ShowInformationMessage
        {
            get => _showInformationMessage; set
            {
                if (_showInformationMessage == value)
                    return;
                _showInformationMessage = value;
                RaisePropertyChanged(nameof(ShowInformationMessage));
            }
        }
        public bool OverlaySettingsExpanded
        {
            get => _overlaySettingsExpanded; set
            {
                if (_overlaySettingsExpanded == value)
                    return;
                _overlaySettingsExpanded = value;
                RaisePropertyChanged(nameof(OverlaySettingsExpanded));
            }
        }

        /// <summary>
        /// Does nothing when there are no subscribers.
        /// </summary>
        protected void RaisePropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
