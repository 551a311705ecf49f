/*
 * Maps the value of one input axis, picked by AxisSource, from -1..1 onto the MinValue..MaxValue
 * range. It writes the result as the decimal digits of one part of a generic protocol command.
 * AxisSource, MinValue, MaxValue, AxisFormat and Owner raise PropertyChanged when they change, so
 * bound views can refresh. AsString gives the part's text form with a one-based axis number.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using SimHub.Plugins.Motion.Models;
using SimHub.Plugins.Motion.Outputs.GenericCommon.PartsEditors;
using TaltaZa.Extensions;

namespace SimHub.Plugins.Motion.Outputs.GenericCommon {
    public class CommandParserPartAxis : ICommandParserPart, INotifyPropertyChanged {
        private int                   _axisSource;
        private int                   _minValue;
        private int                   _maxValue;
        private AxisFormat            _axisFormat;
        private IGenericProtocolDefinition _owner;

        public IGenericProtocolDefinition Owner {
            get => _owner;
            set {
                if (Equals(_owner, value))
                    return;

                _owner = value;
                OnPropertyChanged();
            }
        }

        public int AxisSource {
            get => _axisSource;
            set {
                if (_axisSource == value)
                    return;

                _axisSource = value;
                OnPropertyChanged( nameof( Description ) );
                OnPropertyChanged();
            }
        }

        public int MinValue {
            get => _minValue;
            set {
                if (_minValue == value)
                    return;

                _minValue = value;
                OnPropertyChanged( nameof( Description ) );
                OnPropertyChanged();
            }
        }

        public int MaxValue {
            get => _maxValue;
            set {
                if (_maxValue == value)
                    return;

                _maxValue = value;
                OnPropertyChanged( nameof( Description ) );
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// AxisSource is zero-based, so source 0 is shown as "Axis 1". The setters of the three
        /// values shown here also announce Description, while AxisFormat's setter does not.
        /// </summary>
        public string Description => $"Axis {AxisSource+1}, {MinValue} -> {MaxValue}";

        public AxisFormat AxisFormat {
            get => _axisFormat;
            set {
                if (_axisFormat == value)
                    return;

                _axisFormat = value;
                OnPropertyChanged();
            }
        }

        public IEnumerable<byte>  GetBytes( IGenericProtocolDefinition definition, ProtcolContext protcolContext ) {
            var value = protcolContext.GetAxisValue( AxisSource );
            // The clamp keeps the mapped value inside MinValue..MaxValue before the cast to int
            // drops any fraction.
            var newValue = (int)MathExtensions.Clamp(
                MathExtensions.Map( value, -1, 1, MinValue, MaxValue, false ),
                MinValue,
                MaxValue
            );
            // Either branch writes the number as its decimal digits, one ASCII byte per character,
            // so -5 gives the bytes for '-' and '5'.
            if (definition.AxisFormat == AxisFormat.NumberString)
                return newValue.ToString().Select(i => (byte)i).ToArray();
            else
                return newValue.ToString().Select(i => (byte)i).ToArray();
        }

        public string AsString() {
            // The format is written with the names the parser reads, as in "<Axis1,string,0,255>".
            return $"<Axis{AxisSource+1},{(AxisFormat == AxisFormat.NumberString ? "string" : AxisFormat == AxisFormat.HexString ? "hex" : AxisFormat.ToString().ToLowerInvariant())},{MinValue},{MaxValue}>";
        }

        public ICommandEditorModel ToEditorModel() {
            return DummyEditorModel.FromCommand( this );
        }

        /// <summary>
        /// The event's backing field is kept out of serialization, so subscribers are not saved
        /// with the part.
        /// </summary>
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// CallerMemberName fills in the calling property's name, so setters that call this without
        /// an argument announce themselves.
        /// </summary>
        protected void OnPropertyChanged( [CallerMemberName] string propertyName = null ) {
            PropertyChanged?.Invoke( this, new PropertyChangedEventArgs( propertyName ) );
        }
    }
}
