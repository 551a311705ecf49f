/*
 * Editor model for an axis output part in default format, holding the axis index, a shortcut flag
 * and the owner. ToCommandParserPart builds a CommandParserPartAxisDefault from these, mapping
 * UseShortcut to WasShortcut, and FromCommand copies them back from a part. Description is read
 * from a freshly built part, so the setters for Owner, UseShortcut and AxisSource raise
 * Description as well as their own name.
 */
using System.ComponentModel;
using System.Windows.Controls;

namespace SimHub.Plugins.Motion.Outputs.GenericCommon.PartsEditors
{
    public class CommandParserPartAxisDefaultEditorModel : ICommandEditorModel, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        private IGenericProtocolDefinition owner;
        public IGenericProtocolDefinition Owner
        {
            get => this.owner;
            set
            {
                if (Equals(this.owner, value))
                {
                    return;
                }

                this.owner = value;
                this.OnPropertyChanged(nameof(ICommandEditorModel.Description));
                this.OnPropertyChanged(nameof(Owner));
            }
        }

        private string value = string.Empty;

        public CommandParserPartAxisDefaultEditorModel()
        {
        }

        public string Value
        {
            get => value;
            set
            {
                // Compared ordinally, so a change in letter case alone counts as a change and
                // raises the event.
                if (string.Equals(this.value, value, System.StringComparison.Ordinal))
                {
                    return;
                }

                this.value = value;
                OnPropertyChanged(nameof(Value));
            }
        }

        public Control EditControl => new CommandParserPartAxisDefaultEditorUI { EditorModel = this };
        public string DisplayName => "Axis output (Default format)";
        public string Description => ToCommandParserPart().Description;

        private bool useShortcut;

        public bool UseShortcut
        {
            get => this.useShortcut;
            set
            {
                if (this.useShortcut == value)
                {
                    return;
                }

                this.useShortcut = value;
                this.OnPropertyChanged(nameof(ICommandEditorModel.Description));
                this.OnPropertyChanged(nameof(UseShortcut));
            }
        }

        /// <summary>
        /// Shortcuts are offered only for axis indices below 2: AxisSource 0 or 1 gives true, and 2
        /// gives false.
        /// </summary>
        public bool CanUseShortcuts => this.AxisSource < 2;

        private int axisSource;

        public int AxisSource
        {
            get => axisSource;
            set
            {
                if (axisSource == value)
                {
                    return;
                }

                axisSource = value;
                this.OnPropertyChanged(nameof(ICommandEditorModel.Description));
                // CanUseShortcuts depends on AxisSource, so it is announced here. UseShortcut is
                // not cleared when AxisSource reaches 2 or more, and it still reaches the part as
                // WasShortcut.
                this.OnPropertyChanged(nameof(CanUseShortcuts));
                this.OnPropertyChanged(nameof(this.AxisSource));
            }
        }

        public ICommandParserPart ToCommandParserPart()
        {
            // Returns a new part on every call; Description also calls this on each read.
            return new CommandParserPartAxisDefault { AxisSource = this.AxisSource, WasShortcut = this.UseShortcut, Owner = this.Owner };
        }

        public static CommandParserPartAxisDefaultEditorModel FromCommand(CommandParserPartAxisDefault part)
        {
            return new CommandParserPartAxisDefaultEditorModel
            {
                Value = part.Description,
                UseShortcut = part.WasShortcut,
                AxisSource = part.AxisSource,
                Owner = part.Owner
            };
        }
    }
}
