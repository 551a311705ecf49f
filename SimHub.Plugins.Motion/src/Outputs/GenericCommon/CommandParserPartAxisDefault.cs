using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using TaltaZa;
using TaltaZa.Extensions;

namespace SimHub.Plugins.Motion.Outputs.GenericCommon
{
    /// <summary>
    /// A frame part -- used to store the value of a single axis
    /// </summary>
    public class CommandParserPartAxisDefault:ICommandParserPart, INotifyPropertyChanged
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

        private bool _wasShortcut;
        public bool WasShortcut
        {
            get { return _wasShortcut; }
            set 
            { 
                //if there is no actual change, don't do anything
                if (_wasShortcut == value) return;

                _wasShortcut = value;

                //notify
                OnPropertyChanged(nameof(WasShortcut));
            }
        }


        private int _axisSource;
        /// <summary>
        /// Axis to use as BYTE source
        /// </summary>
        public int AxisSource
        {
            get { return _axisSource; }
            set 
            { 
                //if there is no actual change, don't do anything
                if (_axisSource == value) return;

                _axisSource = value;

                //notify
                OnPropertyChanged(nameof(Description));
                OnPropertyChanged(nameof(AxisSource));
            }
        }

        /// <summary>
        /// Description of this item
        /// </summary>
        public string Description
        {
            get { return "Axis " + (AxisSource + 1); }
        }

        /// <summary>
        /// Get a set of all bytes related to this instance
        /// </summary>
        /// <param name="definition">Definition of the protocol</param>
        /// <param name="protcolContext">Context to use for generation of values for protcol</param>
        /// <returns>Enumerable set of all bytes that this part represents</returns>
        public IEnumerable<byte> GetBytes(IGenericProtocolDefinition definition, ProtcolContext protcolContext)
        {
            var axis = protcolContext.GetAxisValue(AxisSource);
            // Largest value the resolution can hold, e.g. 12 bits gives 4095.
            var maxValue = Math.Pow(2,definition.AxisResolution) - 1;
            // Bytes needed for the binary form, rounded up, e.g. 12 bits gives 2 bytes.
            var bytes = (int) Math.Ceiling(definition.AxisResolution/8.0);
            // Maps -1..1 onto 0..maxValue and bounds the result to that range; the uint cast
            // truncates, e.g. axis 0 at 12 bits gives 2047.5, sent as 2047.
            var axisValue = ((uint) ((axis + 1)/2 * maxValue).Clamp(0, maxValue));
            string hexValue;
            List<byte> output;

            switch (definition.AxisFormat)
            {
                case AxisFormat.HexString:
                    // "x32" pads to 32 hex digits and the leading zeros are then trimmed, so the
                    // text is as short as the value allows, in upper case.
                    hexValue =  axisValue.ToString("x32").TrimStart('0').ToUpperInvariant();
                    // Trimming every zero of the value 0 leaves an empty string, so put back a
                    // single "0".
                    if (hexValue == "") hexValue = "0"; //in case of 0
                    
                    // Each hex character is sent as its ASCII byte.
                    return hexValue.Select(i=>(byte) i).ToArray(); //return as string
                case AxisFormat.NumberString:
                    return axisValue.ToString().Select(i => (byte)i).ToArray(); //return as string
                case AxisFormat.Binary:
                default:
                    // Unknown formats fall back to binary as well.
                    output = new List<byte>(bytes);
                    // Big-endian, most significant byte first, e.g. 2047 in 2 bytes gives 0x07,
                    // 0xFF.
                    for (int i = 0; i < bytes; i++)
                        output.Add((byte) ((axisValue >> (((bytes - i) - 1)*8)) & 255));
                    return output;
            }
        }

        /// <summary>
        /// Return this instance as string parsable back into instance
        /// </summary>
        /// <returns>String containing this instance in parsable form</returns>
        public string AsString()
        {
            // Parts that were written as a shortcut keep that form for axes 0 and 1; every other
            // case uses the one-based <AxisN> form.
            if (WasShortcut && AxisSource == 0) return "<Left>";
            if (WasShortcut && AxisSource == 1) return "<Right>";
            return "<Axis" + (AxisSource+1) + ">";
        }

        /// <summary>
        /// Return the object representing this instance as ICommandEditorModel-derrived class, to be used by command editor
        /// </summary>
        /// <returns>Model of this instance as the ICommandEditorModel-derrived object</returns>
        public PartsEditors.ICommandEditorModel ToEditorModel()
        {
            return PartsEditors.CommandParserPartAxisDefaultEditorModel.FromCommand(this);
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
