/*
 * Turns a named setting into command bytes: at build time it looks up the setting in the protocol
 * context, formats it with a .NET format string and sends each character as one byte. Changes to
 * the name or format raise notifications for that property and the derived Description, so bound
 * editors refresh.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using SimHub.Plugins.Motion.Outputs.GenericCommon.PartsEditors;

namespace SimHub.Plugins.Motion.Outputs.GenericCommon
{
    [SuppressMessage("ReSharper", "UnusedAutoPropertyAccessor.Global")]
    public class CommandParserPartSetting : ICommandParserPart, INotifyPropertyChanged
    {
        private IGenericProtocolDefinition _owner;
        private string _settingName;
        private string _format;

        [field: System.NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        public IGenericProtocolDefinition Owner
        {
            get => _owner;
            set
            {
                // Setting the same owner again raises no notification.
                if (Equals(_owner, value)) return;
                _owner = value;
                OnPropertyChanged(nameof(Owner));
            }
        }

        public string AsString()
        {
            // Renders, for example, <Setting,Speed,0.00>; an empty name shows as Undefined, but
            // the format is written as is.
            return $"<Setting,{(!string.IsNullOrEmpty(SettingName) ? SettingName : "Undefined")},{Format}>";
        }

        public string Description => $"Setting {SettingName}, Format {Format}";

        public string SettingName
        {
            get => _settingName;
            set
            {
                if (string.Equals(_settingName, value, System.StringComparison.Ordinal)) return;
                _settingName = value;
                // Description is built from name and format, so both setters notify it too.
                OnPropertyChanged(nameof(Description));
                OnPropertyChanged(nameof(SettingName));
            }
        }

        public string Format
        {
            get => _format;
            set
            {
                if (string.Equals(_format, value, System.StringComparison.Ordinal)) return;
                _format = value;
                OnPropertyChanged(nameof(Description));
                OnPropertyChanged(nameof(Format));
            }
        }

        public IEnumerable<byte> GetBytes(IGenericProtocolDefinition definition, ProtcolContext protcolContext)
        {
            
            var unformatted = string.Empty;

            
            try
            {
                // Name Speed is looked up under key Settings.Speed; a null Settings collection
                // leaves value null.
                var value = protcolContext.Settings?.FirstOrDefault(i => i.Key == $"Settings.{SettingName}").Value;
                if (value != null)
                {
                    // Format 0.00 builds {0:0.00}, so 1.5 becomes 1.50 under the current culture;
                    // any exception here leaves the text empty, and no bytes are sent.
                    unformatted = string.Format("{0:" + Format + "}", value);
                }
            }
            catch{}


            // Each char is cast to a byte, keeping only its low eight bits; ASCII text passes
            // unchanged.
            return unformatted.Select(i => (byte)i).ToArray();
        }

        public ICommandEditorModel ToEditorModel()
        {
            return CommandParserPartSettingEditorModel.FromCommand(this);
        }

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
