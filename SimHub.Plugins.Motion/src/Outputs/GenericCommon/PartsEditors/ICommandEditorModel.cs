/*
 * Editor-side counterpart of ICommandParserPart: supplies a WPF control, display text and an
 * owner, and ToCommandParserPart converts the edited model back.
 */
using SimHub.Plugins.Motion.Outputs.GenericCommon.Parts.Enums;
using System.Windows.Controls;

namespace SimHub.Plugins.Motion.Outputs.GenericCommon.PartsEditors
{
    public interface ICommandEditorModel
    {
        Control EditControl { get; }
        ICommandParserPart ToCommandParserPart();
        string DisplayName { get; }
        string Description { get; }
        IGenericProtocolDefinition Owner { get; set; }
    }
}
