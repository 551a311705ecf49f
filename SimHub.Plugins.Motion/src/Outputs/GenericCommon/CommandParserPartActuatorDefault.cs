/*
 * Turns the position of one actuator, picked by Target and Role, into the bytes of one part of a
 * generic protocol command, using the resolution and format that the passed definition asks for.
 * Role, Target and Owner raise PropertyChanged when they change. AsString gives the part's text
 * form, and ToEditorModel hands the part to its editor model.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using SimHub.Plugins.Motion.Models;
using SimHub.Plugins.Motion.Outputs.ActuatorOrdering;
using SimHub.Plugins.Motion.Outputs.GenericCommon.PartsEditors;
using TaltaZa.Extensions;

namespace SimHub.Plugins.Motion.Outputs.GenericCommon {
    public class CommandParserPartActuatorDefault : ICommandParserPart, INotifyPropertyChanged {
        private IGenericProtocolDefinition _owner;
        private ActuatorRole           _role;
        private MotionTarget           _target;

        public IGenericProtocolDefinition Owner {
            get => _owner;
            set {
                if (Equals(_owner, value))
                    return;

                _owner = value;
                OnPropertyChanged();
            }
        }

        public ICommandEditorModel ToEditorModel() {
            return CommandParserPartActuatorDefaultEditorModel.FromCommandParserPartActuatorDefault(this);
        }

        public ActuatorRole Role {
            get => _role;
            set {
                if (_role == value)
                    return;

                _role = value;
                // Description is built from Role, so it is announced as changed too; Target does
                // not appear in it.
                OnPropertyChanged( nameof( Description ) );
                OnPropertyChanged();
            }
        }

        public MotionTarget Target {
            get => _target;
            set {
                if ( _target == value)
                    return;

                _target = value;
                OnPropertyChanged();
            }
        }

        public string Description => "Actuator " + Role;

        public IEnumerable<byte> GetBytes( IGenericProtocolDefinition definition, ProtcolContext protcolContext ) {
            // A position the context does not supply becomes 0, which is the middle of the -1..1
            // range.
            var value = protcolContext.GetActuatorPosition((Target, Role)) ?? 0;

            var maxBits = Math.Pow( 2, definition.AxisResolution ) - 1;
            var byteCount = (int)Math.Ceiling( definition.AxisResolution / 8.0 );

            // The -1..1 position is moved to 0..1 and scaled, and results outside 0..maxBits are
            // held to it. With an AxisResolution of 10, maxBits is 1023 and byteCount is 2, and a
            // position of 0 gives 511.5, which the cast cuts to 511.
            var newValue  = (uint)MathExtensions.Clamp( ( value + 1 ) / 2 * maxBits, 0, maxBits );

            switch (definition.AxisFormat) {
                case AxisFormat.NumberString:
                    return newValue.ToString().Select( i => (byte)i ).ToArray();
                case AxisFormat.HexString:
                    // "x32" pads to 32 hex digits and the zeros are trimmed, so 511 becomes "1FF".
                    // A value of 0 leaves an empty string, which is why it is set back to "0".
                    var hexString = newValue.ToString( "x32" ).TrimStart( '0' ).ToUpperInvariant();
                    if (hexString == "")
                        hexString = "0";
                    
                    return hexString.Select( i => (byte)i ).ToArray();
                default:
                    var result = new List<byte>(byteCount);
                    for (int i = 0; i < byteCount; i++) {
                        // Bytes go most significant first, so 511 written in two bytes gives 0x01
                        // and then 0xFF.
                        result.Add( (byte)( ( newValue >> ( byteCount - i - 1 ) * 8 ) & 0xFF ) );
                    }
                    return result;
            }
        }

        public string AsString() {
            // The Primary target is written without a target field.
            return Target == MotionTarget.Primary 
                ? $"<Actuator,{Role}>" 
                : $"<Actuator,{Role},{Target}>";
        }

        /// <summary>
        /// The event's backing field is kept out of serialization, so subscribers are not saved
        /// with the part.
        /// </summary>
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged( [CallerMemberName] string propertyName = null ) {
            PropertyChanged?.Invoke( this, new PropertyChangedEventArgs( propertyName ) );
        }
    }
}
