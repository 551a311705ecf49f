/*
 * Holds one named value for one placement and notifies bound listeners through
 * INotifyPropertyChanged when Loc, Name or Value changes.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using GameReaderCommon.Enums;

namespace SimHub.Plugins.DataPlugins.ShakeItV3.Effects
{
    public class EffectMetric : INotifyPropertyChanged
    {
        private FFBPlacement _loc;
        private string _name;
        private string _value;

        public FFBPlacement Loc { get => _loc; set { if (_loc != value) { _loc = value; OnPropertyChanged();} } }
        /// <summary>
        /// The string comparison is ordinal, so a change in case alone counts as a change and
        /// raises the event.
        /// </summary>
        public string Name { get => _name; set { if (!string.Equals(_name, value, StringComparison.Ordinal)) { _name = value; OnPropertyChanged();} } }
        public string Value { get => _value; set { if (!string.Equals(_value, value, StringComparison.Ordinal)) { _value = value; OnPropertyChanged();} } }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// CallerMemberName fills in the name of the calling setter, so each setter reports its own
        /// property.
        /// </summary>
        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
