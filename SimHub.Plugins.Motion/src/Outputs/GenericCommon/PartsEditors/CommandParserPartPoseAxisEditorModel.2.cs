/*
 * Gives the UI an editable, bindable form of a pose-axis command part. ToCommandParserPart builds
 * a CommandParserPartPoseAxis from the flat properties, and FromCommandParserPartPoseAxis loads
 * one back. The part keeps clamp, map and unit settings as nullable values. The model turns these
 * into on/off toggles with values that are always filled, using -1000..1000 when a range is
 * absent. A target unit is stored only when it differs from the axis's own unit, and OnAxisChanged
 * keeps ConvertTo within the units the current axis offers.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Controls;

using PropertyChanged;

using SimHub.Plugins.Motion.Models;
using SimHub.Plugins.Motion.Outputs.GenericCommon.Parts;
using SimHub.Plugins.Motion.Outputs.GenericCommon.Parts.Enums;

using WelraLix;


namespace SimHub.Plugins.Motion.Outputs.GenericCommon.PartsEditors;

[AddINotifyPropertyChangedInterface]
public class CommandParserPartPoseAxisEditorModel : ICommandEditorModel
{
    public CommandParserPartPoseAxisEditorModel()
    {
        // Makes ConvertTo start as a unit the default Axis offers.
        OnAxisChanged();
    }

    public IGenericProtocolDefinition? Owner { get; set; }

    public string DisplayName => "Pose component output";

    /// <summary>
    /// Builds a new part on each read, so the text follows the current settings.
    /// </summary>
    public string Description => ToCommandParserPart().Description;

    /// <summary>
    /// Each read creates a new control bound to this model.
    /// </summary>
    public Control EditControl => new CommandParserPartPoseAxisEditorUI
    {
        EditorModel = this
    };

    public MotionTarget Target { get; set; }

    public MotionAxis Axis { get; set; }

    /// <summary>
    /// The PropertyChanged weaver calls this when Axis is set. A ConvertTo the new axis still
    /// offers is kept; otherwise it falls back to the axis's native unit.
    /// </summary>
    public void OnAxisChanged()
    {
        if (!AvailableConversions.Contains(ConvertTo))
        {
            ConvertTo = Axis.GetUnitKind();
        }
    }

    public int RoundingDigits { get; set; } = 3;

    /// <summary>
    /// By default direction label 2 is the positive side and label 1 the negative; reversing swaps
    /// them.
    /// </summary>
    public string PositiveLabel => ReverseDirection ? Axis.GetDirectionLabel1() : Axis.GetDirectionLabel2();

    public string NegativeLabel => ReverseDirection ? Axis.GetDirectionLabel2() : Axis.GetDirectionLabel1();

    public string NormalDirectionLabel => $"Negative : {Axis.GetDirectionLabel1()} \r\nPositive : {Axis.GetDirectionLabel2()}";

    public string ReversedDirectionLabel => $"Negative : {Axis.GetDirectionLabel2()} \r\nPositive : {Axis.GetDirectionLabel1()}";

    public UnitKind ConvertTo { get; set; }

    /// <summary>
    /// Offers every StringFormatKind except Unknown.
    /// </summary>
    public IEnumerable<KeyValuePair<Enum, string>> AvailableStringFormats => EnumToCollectionConverter.GetEnumValues(typeof(StringFormatKind)).Where(i => (StringFormatKind)i.Key != StringFormatKind.Unknown);

    /// <summary>
    /// Only axes allowed as controller output are listed, each paired with its label.
    /// </summary>
    public IEnumerable<KeyValuePair<MotionAxis, string>> AvailableAxis => MotionAxisExtensions.GetAllAxes().Where(i => i.AllowedAsControllerOutput()).Select(i => new KeyValuePair<MotionAxis, string>(i, i.GetLabel()));

    public IList<UnitKind> AvailableConversions => Axis.GetAvailableUnits().ToList();

    public bool ReverseDirection { get; set; }

    public bool Clamp { get; set; }

    public double ClampMin { get; set; } = -1000;

    public double ClampMax { get; set; } = 1000;

    public bool MapValue { get; set; }

    public double MapSrcMin { get; set; } = -1000;

    public double MapSrcMax { get; set; } = 1000;

    public double MapDstMin { get; set; } = -1000;

    public double MapDstMax { get; set; } = 1000;

    public PartFormat PartFormat { get; set; } = PartFormat.Float;

    public bool IsString => PartFormat == PartFormat.String;

    public StringFormatKind StringFormat { get; set; } = StringFormatKind.String;

    public ICommandParserPart ToCommandParserPart()
    {
        var res = new CommandParserPartPoseAxis
        {
            Target = Target,
            Axis = Axis,
            ReverseDirection = ReverseDirection,
            PartFormat = PartFormat,
            Owner = Owner
        };

        // A null TargetUnit means no conversion, and FromCommandParserPartPoseAxis reads null back
        // as the native unit.
        var usedUnit = Axis.GetUnitKind();
        res.TargetUnit = ConvertTo != usedUnit ? ConvertTo : null;

        // With Clamp off both bounds are null, which the loader reads as clamping disabled.
        if (Clamp)
        {
            res.ClampMin = ClampMin;
            res.ClampMax = ClampMax;
        }
        else
        {
            res.ClampMin = null;
            res.ClampMax = null;
        }

        // Mapping is stored as all four bounds or none; the loader treats any missing bound as
        // mapping off.
        if (MapValue)
        {
            res.MapSrcMin = MapSrcMin;
            res.MapSrcMax = MapSrcMax;
            res.MapDstMin = MapDstMin;
            res.MapDstMax = MapDstMax;
        }
        else
        {
            res.MapSrcMin = null;
            res.MapSrcMax = null;
            res.MapDstMin = null;
            res.MapDstMax = null;
        }

        // For non-string formats, StringFormat is saved as None and RoundingDigits as 3, whatever
        // the model holds.
        res.StringFormat = PartFormat == PartFormat.String ? StringFormat : StringFormatKind.None;
        res.RoundingDigits = PartFormat == PartFormat.String ? RoundingDigits : 3;

        return res;
    }

    public static CommandParserPartPoseAxisEditorModel FromCommandParserPartPoseAxis(CommandParserPartPoseAxis part)
    {
        var res = new CommandParserPartPoseAxisEditorModel
        {
            Target = part.Target,
            Axis = part.Axis,
            ReverseDirection = part.ReverseDirection,
            PartFormat = part.PartFormat,
            Owner = part.Owner
        };

        var usedUnit = part.Axis.GetUnitKind();
        // A null target unit loads as the axis's native unit.
        res.ConvertTo = part.TargetUnit ?? usedUnit;

        // Clamp loads as on only when both bounds exist. For example, ClampMin 5 with ClampMax
        // null loads as off with -1000..1000.
        res.Clamp = part.ClampMin.HasValue && part.ClampMax.HasValue;
        if (res.Clamp)
        {
            res.ClampMin = part.ClampMin!.Value;
            res.ClampMax = part.ClampMax!.Value;
        }
        else
        {
            res.ClampMin = -1000;
            res.ClampMax = 1000;
        }

        res.MapValue = part.MapSrcMin.HasValue && part.MapSrcMax.HasValue && part.MapDstMin.HasValue && part.MapDstMax.HasValue;
        if (res.MapValue)
        {
            res.MapSrcMin = part.MapSrcMin!.Value;
            res.MapSrcMax = part.MapSrcMax!.Value;
            res.MapDstMin = part.MapDstMin!.Value;
            res.MapDstMax = part.MapDstMax!.Value;
        }
        else
        {
            res.MapSrcMin = -1000;
            res.MapSrcMax = 1000;
            res.MapDstMin = -1000;
            res.MapDstMax = 1000;
        }

        res.RoundingDigits = part.RoundingDigits;
        // Non-string parts load with String, the property default, instead of their stored format.
        res.StringFormat = part.PartFormat == PartFormat.String ? part.StringFormat : StringFormatKind.String;

        return res;
    }
}
