/*
 * Editable model for the default-format axis output part, with change notification added by the
 * PropertyChanged weaver. FromCommand copies a part's settings in. ToCommandParserPart builds a
 * fresh part from AxisSource, UseShortcut and Owner, and Description is read from that part.
 */
using System;
using System.Runtime.CompilerServices;
using System.Windows.Controls;
using PropertyChanged;
namespace SimHub.Plugins.Motion.Outputs.GenericCommon.PartsEditors
{
[AddINotifyPropertyChangedInterface]
public class CommandParserPartAxisDefaultEditorModel : ICommandEditorModel
{
private string _value = (string)string.Empty;
public IGenericProtocolDefinition Owner { get; set; }

public CommandParserPartAxisDefaultEditorModel()
{
}

public string Value
{
  get
  {
    return this._value;
  }
  set
  {
    if (string.Equals(this._value, value, StringComparison.Ordinal))
      return;
    this._value = value;
  }
}

public Control EditControl
{
  get
  {
    return new CommandParserPartAxisDefaultEditorUI()
    {
      EditorModel = this
    };
  }
}

public string DisplayName => "Axis output (Default format)";

/// <summary>
/// DependsOn makes the weaver raise a Description change whenever Owner, UseShortcut or AxisSource
/// changes, because each read builds a new part to get the text.
/// </summary>
[DependsOn("Owner", "UseShortcut", "AxisSource")]
public string Description => this.ToCommandParserPart().Description;

public bool UseShortcut { get; set; }

/// <summary>
/// For example, AxisSource 1 allows shortcuts, while AxisSource 2 does not.
/// </summary>
public bool CanUseShortcuts => this.AxisSource < 2;

public int AxisSource { get; set; }

public ICommandParserPart ToCommandParserPart()
{
  return (ICommandParserPart) new CommandParserPartAxisDefault()
  {
    AxisSource = this.AxisSource,
    WasShortcut = this.UseShortcut,
    Owner = this.Owner
  };
}

public static CommandParserPartAxisDefaultEditorModel FromCommand(
  CommandParserPartAxisDefault part)
{
  return new CommandParserPartAxisDefaultEditorModel()
  {
    Value = part.Description,
    UseShortcut = part.WasShortcut,
    AxisSource = part.AxisSource,
    Owner = part.Owner
  };
}
}
}
