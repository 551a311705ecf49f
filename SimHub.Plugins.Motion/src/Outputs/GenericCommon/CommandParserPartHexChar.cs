using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using TaltaZa;

namespace SimHub.Plugins.Motion.Outputs.GenericCommon
{
    /// <summary>
    /// A frame bite -- used to store a basic single-byte value
    /// </summary>
    public class CommandParserPartHexChar:ICommandParserPart, INotifyPropertyChanged
    {
        private IGenericProtocolDefinition _owner;
        /// <summary>
        /// IGenericProtocolDefinition this frame block is part of
        /// </summary>
        public IGenericProtocolDefinition Owner
        {
            get { return _owner; }
            set 
            { 
                //if there is no actual change, don't do anything
                if (Equals(_owner, value)) return;

                _owner = value;

                //notify
                OnPropertyChanged(nameof(Owner));
            }
        }






        private string _initialString;
        public string InitialString
        {
            get { return _initialString; }
            set 
            { 
                //if there is no actual change, don't do anything
                if (string.Equals(_initialString, value)) return;

                _initialString = value;

                //notify
                OnPropertyChanged(nameof(InitialString));
            }
        }

        private byte _charValue;
        public byte CharValue
        {
            get { return _charValue; }
            set 
            { 
                //if there is no actual change, don't do anything
                if (_charValue == value) return;

                _charValue = value;

                //notify
                OnPropertyChanged(nameof(Description));
                OnPropertyChanged(nameof(CharValue));
            }
        }

        /// <summary>
        /// Get a set of all bytes related to this instance
        /// </summary>
        /// <param name="definition">Definition of the protocol</param>
        /// <param name="protcolContext">Context to use for generation of values for protcol</param>
        /// <returns>Enumerable set of all bytes that this part represents</returns>
        public IEnumerable<byte> GetBytes(IGenericProtocolDefinition definition, ProtcolContext protcolContext)
        {
            // Iterator method: CharValue is read when the result is enumerated, not when GetBytes
            // is called, and exactly one byte is yielded.
            yield return CharValue;
        }

        /// <summary>
        /// Description of this item
        /// </summary>
        public string Description
        {
            // "x2" always gives two digits for a byte, e.g. 10 becomes "0x0A".
            get { return "0x" + CharValue.ToString("x2").ToUpperInvariant();; }
        }

        /// <summary>
        /// Return this instance as string parsable back into instance
        /// </summary>
        /// <returns>String containing this instance in parsable form</returns>
        public string AsString()
        {
            // Chooses the text form; the value 10 is written as "<0x0A>" in hex form and "<10>"
            // otherwise.
            if(HexFormat)
                return "<0x" + CharValue.ToString("x2").ToUpperInvariant().PadLeft(2, '0') + ">";

            return "<" + CharValue.ToString() + ">";
        }


        private bool _hexFormat;
        public bool HexFormat
        {
            get { return _hexFormat; }
            // Only code in this assembly can change the output format.
            internal set 
            { 
                //if there is no actual change, don't do anything
                if (_hexFormat == value) return;

                _hexFormat = value;

                //notify
                OnPropertyChanged(nameof(HexFormat));
            }
        }

        /// <summary>
        /// Return the object representing this instance as ICommandEditorModel-derrived class, to be used by command editor
        /// </summary>
        /// <returns>Model of this instance as the ICommandEditorModel-derrived object</returns>
        public PartsEditors.ICommandEditorModel ToEditorModel()
        {
            return PartsEditors.CommandParserPartHexCharEditorModel.FromCommand(this);
        }

        /// <summary>
        /// Raised when a property value changes
        /// </summary>
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            // Local copy so a handler removed between the check and the call cannot cause a null
            // invoke.
            var handler = PropertyChanged;
            if (handler != null) handler(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
