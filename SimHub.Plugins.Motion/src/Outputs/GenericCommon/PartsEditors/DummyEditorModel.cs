/*
 * Fallback editor model for parts without a dedicated editor: it wraps the part, shows its type
 * name and text, and returns the same instance unchanged from ToCommandParserPart.
 */
#region
using System.Windows.Controls;
#endregion

namespace SimHub.Plugins.Motion.Outputs.GenericCommon.PartsEditors
{
    public class DummyEditorModel : ICommandEditorModel
    {
        public IGenericProtocolDefinition Owner { get; set; }
        public string DisplayName => Command.GetType().Name;
        public string Description => Command.AsString();
        public Control EditControl => new ScrollViewer { Content = new TextBlock { Text = "No editor available for this part." } };
        public ICommandParserPart Command { get; private set; }

        public ICommandParserPart ToCommandParserPart()
        {
            return Command;
        }
        public static DummyEditorModel FromCommand(ICommandParserPart commandParserPart)
        {
            // Owner is taken from the wrapped part, and Command can only be set here.
            return new DummyEditorModel { Command = commandParserPart, Owner = commandParserPart.Owner };
        }
    }
}
