/*
 * Serves as the editor model for parts with no dedicated editor. It wraps an existing
 * ICommandParserPart, shows its type name and string form, and shows a placeholder message instead
 * of edit fields. ToCommandParserPart returns the wrapped instance unchanged.
 */
using System.Windows.Controls;

using SimHub.Plugins.Motion.Outputs.GenericCommon.Parts;


namespace SimHub.Plugins.Motion.Outputs.GenericCommon.PartsEditors;

public class DummyEditorModel : ICommandEditorModel
{
    public IGenericProtocolDefinition? Owner { get; set; }

    public string DisplayName => Command.GetType().Name;

    public string Description => Command.AsString();

    public Control EditControl => new ScrollViewer
    {
        Content = new TextBlock { Text = "No editor available for this part." }
    };

    public ICommandParserPart Command { get; private set; } = default!;

    public ICommandParserPart ToCommandParserPart() => Command;

    /// <summary>
    /// Copies the part's Owner so the wrapper reports the same owner as the part it holds.
    /// </summary>
    public static DummyEditorModel FromCommand(ICommandParserPart commandParserPart)
    {
        return new DummyEditorModel
        {
            Command = commandParserPart,
            Owner = commandParserPart.Owner
        };
    }
}
