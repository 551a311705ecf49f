/*
 * Editor model for the command counter part, which has no settings of its own, so only Owner
 * passes between the part and this model.
 */
using System.Windows.Controls;
namespace SimHub.Plugins.Motion.Outputs.GenericCommon.PartsEditors
{
public class CommandParserPartCommandCounterEditorModel : ICommandEditorModel
{
  public IGenericProtocolDefinition Owner { get; set; }

  public string DisplayName => "Command counter (string)";

  public string Description => "Outputs a counter as a string";

  /// <summary>
  /// Each read builds a new placeholder, a scroll viewer holding a notice, because this part has
  /// nothing to edit.
  /// </summary>
  public Control EditControl
  {
    get
    {
      return (Control) new ScrollViewer()
      {
        Content = (object) new TextBlock()
        {
          Text = "No editor available for this part."
        }
      };
    }
  }

  /// <summary>
  /// Each call creates a new part that carries only the current Owner.
  /// </summary>
  public ICommandParserPart ToCommandParserPart()
  {
    return (ICommandParserPart) new CommandParserPartCommandCounter()
    {
      Owner = this.Owner
    };
  }

  public static CommandParserPartCommandCounterEditorModel FromCommand(
    CommandParserPartCommandCounter part)
  {
    return new CommandParserPartCommandCounterEditorModel()
    {
      Owner = part.Owner
    };
  }
}
}
