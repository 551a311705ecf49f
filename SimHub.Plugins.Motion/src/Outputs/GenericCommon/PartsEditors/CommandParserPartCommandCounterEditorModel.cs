/*
 * Editor model for a command counter part, which has no settings other than its owner. Conversions
 * in both directions copy only Owner. Description is fixed text rather than read from a part, and
 * EditControl shows a message inside a ScrollViewer instead of an editor.
 */
using System.Windows.Controls;

namespace SimHub.Plugins.Motion.Outputs.GenericCommon.PartsEditors
{
    public class CommandParserPartCommandCounterEditorModel : ICommandEditorModel
    {
        /// <summary>
        /// A plain auto-property with no change notification; this class does not implement
        /// INotifyPropertyChanged.
        /// </summary>
        public IGenericProtocolDefinition Owner { get; set; }
        public string DisplayName => "Command counter (string)";
        public string Description => "Outputs a counter as a string";

        public Control EditControl => new ScrollViewer()
        {
            Content = new TextBlock() {Text = "No editor available for this part."}
        };

        public ICommandParserPart ToCommandParserPart()
        {
            return new CommandParserPartCommandCounter() {Owner = this.Owner};
        }

        public static CommandParserPartCommandCounterEditorModel FromCommand(CommandParserPartCommandCounter part)
        {
            return new CommandParserPartCommandCounterEditorModel() { Owner = part.Owner};
        }
    }
}
