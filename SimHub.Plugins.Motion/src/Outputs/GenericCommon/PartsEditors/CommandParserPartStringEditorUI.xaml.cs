/*
 * Code-behind for the string output editor, exposing the model it edits as a dependency property.
 */
using System.Windows;
using System.Windows.Controls;

namespace SimHub.Plugins.Motion.Outputs.GenericCommon.PartsEditors
{
	/// <summary>
	/// Interaction logic for CommandParserPartStringEditorUI.xaml
	/// </summary>
	public partial class CommandParserPartStringEditorUI : UserControl
	{
		/// <summary>
		/// Registered with an empty change callback, so assigning a model runs no code here; the
		/// model's EditControl sets it when it creates this control.
		/// </summary>
		public static readonly DependencyProperty EditorModelProperty =
			DependencyProperty.Register(nameof(EditorModel), typeof(CommandParserPartStringEditorModel), typeof(CommandParserPartStringEditorUI), new PropertyMetadata((d, e) => { }));

		public CommandParserPartStringEditorUI()
		{
			InitializeComponent();
		}

		public CommandParserPartStringEditorModel EditorModel
		{
			get => (CommandParserPartStringEditorModel) GetValue(EditorModelProperty);
			set => SetValue(EditorModelProperty, value);
		}
	}
}
