/*
 * Edits a single byte output part. It holds the byte and a hex-format flag, offers a 256-entry
 * list of labelled byte choices, and converts to and from a CommandParserPartHexChar. Each setter
 * returns early when the value is unchanged and otherwise raises a change for Description as well
 * as for itself. Description is rebuilt from a fresh part on every read, so it has to be refreshed
 * whenever its inputs change. Each read of EditControl creates a new editor control bound to this
 * instance.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using PropertyChanged;
using System.Windows.Controls;

namespace SimHub.Plugins.Motion.Outputs.GenericCommon.PartsEditors
{
	[AddINotifyPropertyChangedInterface]
	public class CommandParserPartHexCharEditorModel : ICommandEditorModel, INotifyPropertyChanged
	{
		public CommandParserPartHexCharEditorModel()
		{
			for (int i = 0; i <= 255; i++)
			{
				// Each label is the two-digit uppercase hex code followed by the character itself,
				// or by nothing for control characters: 65 gives "0x41 A" and 10 gives "0x0A "
				// with a trailing space.
				AllChars.Add(new KeyValuePair<byte, string>((byte)i, "0x" + i.ToString("x2").ToUpper() + " " + (!Char.IsControl((char)i) ? ((char)i).ToString() : string.Empty)));
			}
		}

		private IGenericProtocolDefinition owner;

		private byte charValue = 0;

		private bool hexFormat = false;

		[System.Diagnostics.CodeAnalysis.SuppressMessage("Design", "CA1002:Do not expose generic lists", Justification = "<Pending>")]
		public List<KeyValuePair<byte, string>> AllChars { get; } = new List<KeyValuePair<byte, string>>();

		public IGenericProtocolDefinition Owner
		{
			get => owner;
			set
			{
				if (Equals(owner, value)) return;
				owner = value;
				// Description is built from a part that carries Owner, so listeners are told to
				// re-read it when the owner changes.
				OnPropertyChanged(new PropertyChangedEventArgs(nameof(Description)));
				OnPropertyChanged(new PropertyChangedEventArgs(nameof(Owner)));
			}
		}

		public byte CharValue
		{
			get => charValue;
			set
			{
				if (charValue == value) return;
				charValue = value;
				OnPropertyChanged(new PropertyChangedEventArgs(nameof(Description)));
				OnPropertyChanged(new PropertyChangedEventArgs(nameof(CharValue)));
			}
		}

		public Control EditControl => new CommandParserPartHexCharEditorUI() { EditorModel = this };

		public string DisplayName => "Byte output";

		/// <summary>
		/// Builds a new part from the current values, uses that part's own Description, and appends
		/// the decimal value, so a CharValue of 65 ends in "(65)".
		/// </summary>
		public string Description => $"Output {ToCommandParserPart().Description} ({(int)CharValue})";

		public bool HexFormat
		{
			get => hexFormat;
			set
			{
				if (hexFormat == value) return;
				hexFormat = value;
				OnPropertyChanged(new PropertyChangedEventArgs(nameof(Description)));
				OnPropertyChanged(new PropertyChangedEventArgs(nameof(HexFormat)));
			}
		}

		public ICommandParserPart ToCommandParserPart()
		{
			return new CommandParserPartHexChar() { CharValue = CharValue, HexFormat = HexFormat, Owner = Owner};
		}

		public static CommandParserPartHexCharEditorModel FromCommand(CommandParserPartHexChar commandParserPartHexChar)
		{
			// CharValue and HexFormat are copied from the part; Owner is not assigned here.
			return new CommandParserPartHexCharEditorModel() { CharValue = commandParserPartHexChar.CharValue, HexFormat = commandParserPartHexChar.HexFormat};
		}

		public event PropertyChangedEventHandler PropertyChanged;

		protected void OnPropertyChanged(PropertyChangedEventArgs eventArgs)
		{
			PropertyChanged?.Invoke(this, eventArgs);
		}
	}
}
