/*
 * Edit model for a part that outputs a named setting as text using a format string, with
 * ToCommandParserPart and FromCommand converting to and from CommandParserPartSetting. The editor
 * control binds to this model, and the part's three fields, Owner, SettingName and Format, are
 * copied directly both ways.
 */
using PropertyChanged;
using System.ComponentModel;
using System.Windows.Controls;

namespace SimHub.Plugins.Motion.Outputs.GenericCommon.PartsEditors
{
    public class CommandParserPartSettingEditorModel : ICommandEditorModel, INotifyPropertyChanged
    {
        IGenericProtocolDefinition backingField_Owner;
        /// <summary>
        /// Starts empty rather than null, so Description reads Output setting '' before a name is
        /// chosen.
        /// </summary>
        string backingField_SettingName = string.Empty;
        /// <summary>
        /// Default format for a new model; FromCommand replaces it with the part's own value.
        /// </summary>
        string backingField_Format = "0";

        public event PropertyChangedEventHandler PropertyChanged;

        public CommandParserPartSettingEditorModel()
        {
        }

        /// <summary>
        /// Description does not use Owner, so only Owner itself is raised here.
        /// </summary>
        public IGenericProtocolDefinition Owner
        {
            get => backingField_Owner;
            set
            {
                if (Equals(backingField_Owner, value))
                    return;
                backingField_Owner = value;
                OnPropertyChanged(nameof(Owner));
            }
        }

        public string SettingName { get => backingField_SettingName; set {
                if (string.Equals(backingField_SettingName, value, System.StringComparison.Ordinal))
                    return;
                backingField_SettingName = value;
                OnPropertyChanged(nameof(Description));
                OnPropertyChanged(nameof(SettingName));
            } }
        /// <summary>
        /// Format is not part of Description, so only Format is raised. An ordinal comparison means
        /// a change in letter case still counts as a change.
        /// </summary>
        public string Format { get => backingField_Format; set {
                if (string.Equals(backingField_Format, value, System.StringComparison.Ordinal))
                    return;
                backingField_Format = value;
                OnPropertyChanged(nameof(Format));
            } }

        public System.Windows.Controls.Control EditControl => new CommandParserPartSettingEditorUI()
        {
            EditorModel = this
        };

        public string DisplayName => "Setting output (string)";
        /// <summary>
        /// Built from SettingName alone, which is why only the SettingName setter also raises
        /// Description.
        /// </summary>
        public string Description => "Output setting '" + SettingName + "'";

        /// <summary>
        /// Each call returns a new part holding the current values, so later edits do not change
        /// parts that were already built.
        /// </summary>
        public ICommandParserPart ToCommandParserPart()
        {
            return new CommandParserPartSetting()
            {
                Owner = Owner,
                SettingName = SettingName,
                Format = Format
            };
        }
        /// <summary>
        /// Runs the setters in an initializer, so a null SettingName or Format from the part is
        /// stored as null, replacing the defaults.
        /// </summary>
        public static CommandParserPartSettingEditorModel FromCommand(CommandParserPartSetting part)
        {
            return new CommandParserPartSettingEditorModel()
            {
                Owner = part.Owner,
                SettingName = part.SettingName,
                Format = part.Format
            };
        }

        /// <summary>
        /// Raises PropertyChanged for one name; it does nothing when there are no subscribers.
        /// </summary>
        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
