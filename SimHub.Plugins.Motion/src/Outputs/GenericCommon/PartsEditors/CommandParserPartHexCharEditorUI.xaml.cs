/*
 * Code-behind for the byte output editor, exposing the model it edits as a dependency property.
 */
using System.Windows;
using System.Windows.Controls;

namespace SimHub.Plugins.Motion.Outputs.GenericCommon.PartsEditors
{
	/// <summary>
	/// Interaction logic for CommandParserPartHexCharEditorUI.xaml
	/// </summary>
	public partial class CommandParserPartHexCharEditorUI : UserControl
	{
		/// <summary>
		/// Registered with an empty change callback, so assigning a model runs no code here; the
		/// model's EditControl sets it when it creates this control.
		/// </summary>
		public static readonly DependencyProperty EditorModelProperty =
			DependencyProperty.Register(nameof(EditorModel), typeof(CommandParserPartHexCharEditorModel), typeof(CommandParserPartHexCharEditorUI), new PropertyMetadata((d, e) => { }));

		public CommandParserPartHexCharEditorUI()
		{
			InitializeComponent();
		}

		public CommandParserPartHexCharEditorModel EditorModel
		{
			get => (CommandParserPartHexCharEditorModel) GetValue(EditorModelProperty);
			set => SetValue(EditorModelProperty, value);
		}
	}
}
