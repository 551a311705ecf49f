/*
 * Code-behind for a WPF user control that edits the default-format actuator part. The model it
 * shows is supplied through the EditorModel dependency property, which is null until a caller sets
 * it.
 */
using System.Windows;
using System.Windows.Controls;
namespace SimHub.Plugins.Motion.Outputs.GenericCommon.PartsEditors
{
public partial class CommandParserPartActuatorDefaultEditorUI : UserControl
{
  /// <summary>
  /// Registered with a null default and no change callback, so assigning EditorModel only stores
  /// the value for bindings to read.
  /// </summary>
  public static readonly DependencyProperty EditorModelProperty = DependencyProperty.Register(nameof (EditorModel), typeof (CommandParserPartActuatorDefaultEditorModel), typeof (CommandParserPartActuatorDefaultEditorUI), new PropertyMetadata(null));

  public CommandParserPartActuatorDefaultEditorUI() => this.InitializeComponent();

  public CommandParserPartActuatorDefaultEditorModel EditorModel
  {
    get
    {
      return (CommandParserPartActuatorDefaultEditorModel) this.GetValue(CommandParserPartActuatorDefaultEditorUI.EditorModelProperty);
    }
    set => this.SetValue(CommandParserPartActuatorDefaultEditorUI.EditorModelProperty, value);
  }
}
}
