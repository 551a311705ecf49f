/*
 * A single command part turns itself into bytes from a definition and context, renders as text,
 * and converts into an editor model.
 */
using SimHub.Plugins.Motion.Outputs.GenericCommon.PartsEditors;
using System.Collections.Generic;

namespace SimHub.Plugins.Motion.Outputs.GenericCommon
{
    public interface ICommandParserPart
    {
        string Description { get; }
        IEnumerable<byte> GetBytes(IGenericProtocolDefinition definition, ProtcolContext protcolContext);
        string AsString();
        IGenericProtocolDefinition Owner { get; set; }
        ICommandEditorModel ToEditorModel();
    }
}
