/*
 * Code-behind for the setting output editor, exposing its model as a dependency property and
 * filling the setting name dropdown from the owner's settings builder.
 */
using System.Windows;
using System.Windows.Controls;
using SimHub.Plugins.SettingsBuilderModule;
using TaltaZa.Extensions;
using System.Collections.Generic;
using System.Linq;

namespace SimHub.Plugins.Motion.Outputs.GenericCommon.PartsEditors
{
	/// <summary>
	/// Interaction logic for CommandParserPartSettingEditorUI.xaml
	/// </summary>
	public partial class CommandParserPartSettingEditorUI : UserControl
	{
		/// <summary>
		/// Registered with an empty change callback, so setting the model runs no code in this
		/// class.
		/// </summary>
		public static readonly DependencyProperty EditorModelProperty =
			DependencyProperty.Register(nameof(EditorModel), typeof(CommandParserPartSettingEditorModel), typeof(CommandParserPartSettingEditorUI), new PropertyMetadata((d, e) => { }));

		public CommandParserPartSettingEditorUI()
		{
			InitializeComponent();
		}

		public CommandParserPartSettingEditorModel EditorModel
		{
			get => (CommandParserPartSettingEditorModel) GetValue(EditorModelProperty);
			set => SetValue(EditorModelProperty, value);
		}

		/// <summary>
		/// The list is rebuilt every time the dropdown opens, so it reflects the builder's
		/// properties at that moment. Each key is passed through TrimStart with the "Settings."
		/// prefix. EditorModel and its Owner are dereferenced without checks, so both must be set
		/// before the dropdown can open. A null SettingsBuilder or a null result from GetProperties
		/// gives an empty list.
		/// </summary>
		private void ComboBox_DropDownOpened(object sender, System.EventArgs e)
		{
			var cb = sender as ComboBox;
			cb.ItemsSource =
				EditorModel.Owner.SettingsBuilder?.GetProperties()
					?.Select(i => i.Key.TrimStart("Settings.", System.StringComparison.Ordinal))
					.ToList() ?? new List<string>();
		}
	}
}
