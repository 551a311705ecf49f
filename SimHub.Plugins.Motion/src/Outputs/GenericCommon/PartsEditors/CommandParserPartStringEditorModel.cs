/*
 * Edits a fixed string output part. It holds the text and its owner, and converts to and from a
 * CommandParserPartString. Changing Value also raises a change for Description, because
 * Description is built from Value. Changing Owner notifies only Owner, since the Description here
 * does not depend on it.
 */
using System.ComponentModel;
using PropertyChanged;
using System.Windows.Controls;

namespace SimHub.Plugins.Motion.Outputs.GenericCommon.PartsEditors
{
	[AddINotifyPropertyChangedInterface]
	public class CommandParserPartStringEditorModel : ICommandEditorModel, INotifyPropertyChanged
	{
		private IGenericProtocolDefinition owner;

		private string value = string.Empty;

		public IGenericProtocolDefinition Owner
		{
			get => owner;
			set
			{
				if (Equals(owner, value)) return;
				owner = value;
				OnPropertyChanged(new PropertyChangedEventArgs(nameof(Owner)));
			}
		}

		public string Value
		{
			get => value;
			set
			{
				// The comparison is ordinal, so a change in case alone, such as "go" to "GO",
				// counts as a change and raises notifications.
				if (string.Equals(this.value, value, System.StringComparison.Ordinal)) return;
				this.value = value;
				OnPropertyChanged(new PropertyChangedEventArgs(nameof(Description)));
				OnPropertyChanged(new PropertyChangedEventArgs(nameof(Value)));
			}
		}

		public Control EditControl => new CommandParserPartStringEditorUI() { EditorModel = this };

		public string DisplayName => "String output";

		/// <summary>
		/// A Value of GO gives Output 'GO'; an empty Value gives Output ''.
		/// </summary>
		public string Description => "Output '" + Value + "'";

		public ICommandParserPart ToCommandParserPart()
		{
			return new CommandParserPartString() { InitialString = Value, Owner = Owner};
		}

		public static CommandParserPartStringEditorModel FromCommand(CommandParserPartString part)
		{
			// Owner is copied along with the text, so the rebuilt part keeps the same owner.
			return new CommandParserPartStringEditorModel() { Owner = part.Owner, Value = part.InitialString};
		}

		public event PropertyChangedEventHandler PropertyChanged;

		protected void OnPropertyChanged(PropertyChangedEventArgs eventArgs)
		{
			PropertyChanged?.Invoke(this, eventArgs);
		}
	}
}
