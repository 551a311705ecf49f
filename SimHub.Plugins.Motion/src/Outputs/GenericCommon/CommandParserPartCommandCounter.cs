using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using TaltaZa;

namespace SimHub.Plugins.Motion.Outputs.GenericCommon
{
    /// <summary>
    /// A frame part -- used to store a counter increased with each command
    /// </summary>
    public class CommandParserPartCommandCounter:ICommandParserPart, INotifyPropertyChanged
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

        /// <summary>
        /// Description of this item
        /// </summary>
        public string Description
        {
            // Fixed text, which is why nothing here raises a change for Description.
            get { return "Counter"; }
        }



        /// <summary>
        /// Counter - just counts up ;)
        /// </summary>
        /// <remarks>we don't care about overflow since we don't EVER want to  us it without resetting it before that happens, and we never want negative numbers</remarks>
        public int Counter = 0;

        /// <summary>
        /// Get a set of all bytes related to this instance
        /// </summary>
        /// <param name="definition">Definition of the protocol</param>
        /// <param name="protcolContext">Context to use for generation of values for protcol</param>
        /// <returns>Enumerable set of all bytes that this part represents</returns>
        public IEnumerable<byte> GetBytes(IGenericProtocolDefinition definition, ProtcolContext protcolContext)
        {
            // Incremented before it is formatted, so the first output is "1"; every GetBytes call
            // advances it, even a repeated call for the same command.
            Counter++;
            // Decimal ASCII digits of varying length, e.g. 9 is one byte and 10 is two bytes.
            return Counter.ToString().Select(i => (byte)i).ToArray(); //return number as string
        }

        /// <summary>
        /// Return this instance as string parsable back into instance
        /// </summary>
        /// <returns>String containing this instance in parsable form</returns>
        public string AsString()
        {
            // Only a fixed token is written; the current counter value is not part of the text
            // form.
            return "<CommandCounter>";
        }

        /// <summary>
        /// Return the object representing this instance as ICommandEditorModel-derrived class, to be used by command editor
        /// </summary>
        /// <returns>Model of this instance as the ICommandEditorModel-derrived object</returns>
        public PartsEditors.ICommandEditorModel ToEditorModel()
        {
            return PartsEditors.CommandParserPartCommandCounterEditorModel.FromCommand(this);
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
