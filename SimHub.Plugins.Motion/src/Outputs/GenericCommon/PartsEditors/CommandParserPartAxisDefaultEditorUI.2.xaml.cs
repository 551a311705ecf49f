/*
 * Code-behind for the WPF user control that hosts the axis part editor. The axis model's
 * EditControl creates this control and assigns itself to EditorModel.
 */
using System.Windows;
using System.Windows.Controls;
namespace SimHub.Plugins.Motion.Outputs.GenericCommon.PartsEditors
{
public partial class CommandParserPartAxisDefaultEditorUI : UserControl
{
  /// <summary>
  /// Has no default value and no change callback, so the control reacts to a new model only through
  /// its bindings.
  /// </summary>
  public static readonly DependencyProperty EditorModelProperty = DependencyProperty.Register(nameof (EditorModel), typeof (CommandParserPartAxisDefaultEditorModel), typeof (CommandParserPartAxisDefaultEditorUI), new PropertyMetadata((PropertyChangedCallback) null));

  public CommandParserPartAxisDefaultEditorUI() => this.InitializeComponent();

  public CommandParserPartAxisDefaultEditorModel EditorModel
  {
    get
    {
      return (CommandParserPartAxisDefaultEditorModel) this.GetValue(CommandParserPartAxisDefaultEditorUI.EditorModelProperty);
    }
    set => this.SetValue(CommandParserPartAxisDefaultEditorUI.EditorModelProperty, (object) value);
  }
}
}
