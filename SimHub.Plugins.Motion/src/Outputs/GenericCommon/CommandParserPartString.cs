/*
 * Holds a literal text segment of a generic protocol command: it stores a string, shows it as its
 * description, and turns it into bytes in GetBytes, which ignores its definition and context
 * arguments. Setters raise PropertyChanged only on an actual change, so bound editors refresh
 * Description and InitialString together.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using SimHub.Plugins.Motion.Outputs.GenericCommon.PartsEditors;

namespace SimHub.Plugins.Motion.Outputs.GenericCommon
{
    public class CommandParserPartString : ICommandParserPart, INotifyPropertyChanged
    {
        private IGenericProtocolDefinition owner;

        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        public IGenericProtocolDefinition Owner
        {
            get => owner;
            set
            {
                // Assigning the same owner again, or null over null, raises no notification.
                if (Equals(owner, value))
                {
                    return;
                }
                owner = value;
                OnPropertyChanged(nameof(Owner));
            }
        }

        /// <summary>
        /// Null falls back to an empty string, so callers such as GetBytes never see null.
        /// </summary>
        public string AsString() => InitialString ?? "";

        private string initialString;

        public string InitialString
        {
            get => initialString;
            set
            {
                // Ordinal comparison, so a change of letter case alone counts as a change.
                if (string.Equals(initialString, value, StringComparison.Ordinal))
                {
                    return;
                }

                initialString = value;
                // Description simply returns InitialString, so it must be notified as well.
                OnPropertyChanged(nameof(Description));
                OnPropertyChanged(nameof(InitialString));
            }
        }

        public string Description => InitialString;

        public IEnumerable<byte> GetBytes(IGenericProtocolDefinition definition, ProtcolContext protcolContext)
        {
            // Each char keeps only its low 8 bits, so '€' (U+20AC) is sent as 0xAC. A null
            // InitialString yields an empty array.
            return AsString().Select(i => (byte)i).ToArray();
        }

        public ICommandEditorModel ToEditorModel()
        {
            return CommandParserPartStringEditorModel.FromCommand(this);
        }

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
