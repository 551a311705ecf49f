/*
 * Turns one axis of a motion pose into output bytes for a generic protocol, and saves or loads
 * that setting as a text tag of the form <PoseAxis:...|option=...>. GetBytes reads the axis from
 * the motion state for the part's target, then GetBytesFromValue applies reversal, unit
 * conversion, range mapping and clamping, in that order, before encoding with the chosen format
 * and byte order. AsString writes the tag and ParsePoseAxisPart reads it back. Any tag the parser
 * can't accept becomes a plain string part holding the original text.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using SimHub.Plugins.Motion.Contracts;
using SimHub.Plugins.Motion.Models;
using SimHub.Plugins.Motion.Outputs.GenericCommon.Parts;
using SimHub.Plugins.Motion.Outputs.GenericCommon.Parts.Enums;
using SimHub.Plugins.Motion.Outputs.GenericCommon.PartsEditors;
using TaltaZa.Extensions;

namespace SimHub.Plugins.Motion.Outputs.GenericCommon
{
    public class CommandParserPartPoseAxisV2 : CommandParserPartPoseAxis
    {
        /// <summary>
        /// Defaults to big-endian. AsString only ever writes "|littleendian", so a tag with no
        /// byte-order option reads back as big-endian.
        /// </summary>
        private Endianness _endianness = Endianness.BigEndian;
        /// <summary>
        /// Raises the change notification only when the value actually changes.
        /// </summary>
        public Endianness Endianness { get => _endianness; set { if (_endianness == value) return; _endianness = value; OnPropertyChanged(nameof(Endianness)); } }
        public override IEnumerable<byte> GetBytes(IGenericProtocolDefinition definition, ProtcolContext context)
        {
            var source = this.GetSourceMotionState(context);
            // When no source state is found, the axis value falls back to 0, so the part still
            // emits encoded bytes.
            var value = source?.GetAxis(Axis) ?? 0d;
            return GetBytesFromValue(value);
        }

        /// <summary>
        /// The steps run in a fixed order, so clamp bounds apply to the value after unit conversion
        /// and mapping. For example, with ClampMin 0 and ClampMax 100, a mapped value of -5 is
        /// encoded as 0 and 130 as 100.
        /// </summary>
        public override IEnumerable<byte> GetBytesFromValue(double value)
        {
            if (ReverseDirection)
                value = -value;
            if (TargetUnit != null)
                value = UnitConversion.Convert(value, Axis.GetUnitKind(), TargetUnit.Value);
            // Mapping runs only when all four bounds are set. A partial set is ignored.
            if (MapSrcMin != null && MapSrcMax != null && MapDstMin != null && MapDstMax != null)
                value = value.Map(MapSrcMin.Value, MapSrcMax.Value, MapDstMin.Value, MapDstMax.Value);
            if (ClampMin != null)
                value = Math.Max(ClampMin.Value, value);
            if (ClampMax != null)
                value = Math.Min(ClampMax.Value, value);

            // RoundingDigits is cast to uint here. The parser only accepts 0 to 10 for it.
            return FormatConverter.EncodeValue(value, PartFormat, Endianness, StringFormat, (uint)RoundingDigits);
        }

        public override string AsString()
        {
            var builder = new StringBuilder("<PoseAxis:");
            // The primary target is left out of the tag. The parser treats a two-part head as
            // Primary, so both forms read back the same.
            if (Target != MotionTarget.Primary)
                builder.Append(Target).Append(':');
            builder.Append(Axis);
            if (ReverseDirection)
                builder.Append("|rev");
            if (TargetUnit != null)
                builder.Append("|convert=").Append(TargetUnit.Value);
            // Clamp is written only when both bounds are set, matching the parser, which sets both
            // together.
            if (ClampMin != null && ClampMax != null)
                builder.Append("|clamp=").Append(Format(ClampMin.Value)).Append(',').Append(Format(ClampMax.Value));
            if (MapSrcMin != null && MapSrcMax != null && MapDstMin != null && MapDstMax != null)
                builder.Append("|map=").Append(Format(MapSrcMin.Value)).Append(',').Append(Format(MapSrcMax.Value)).Append(',').Append(Format(MapDstMin.Value)).Append(',').Append(Format(MapDstMax.Value));
            builder.Append("|format=").Append(PartFormat);
            // Rounding is written for the String format even at its current value, so the tag
            // states it explicitly.
            if (PartFormat == PartFormat.String)
            {
                if (StringFormat != StringFormatKind.None)
                    builder.Append("|stringformat=").Append(StringFormat);
                builder.Append("|round=").Append(RoundingDigits);
            }
            // Byte order is written only for multi-byte numeric formats, and only when it differs
            // from the big-endian default. The parser rejects a byte-order option combined with
            // String.
            if (PartFormat != PartFormat.String && PartFormat != PartFormat.Uint8 && PartFormat != PartFormat.Int8 && Endianness == Endianness.LittleEndian)
                builder.Append("|littleendian");
            return builder.Append('>').ToString();
        }

        public override ICommandEditorModel ToEditorModel()
        {
            return CommandParserPartPoseAxisV2EditorModel.FromCommandParserPartPoseAxis(this);
        }

        /// <summary>
        /// Takes the tag text without its angle brackets. The brackets are added back for the
        /// literal fallback, so a rejected tag keeps its original text.
        /// </summary>
        public static ICommandParserPart ParsePoseAxisPart(string expression)
        {
            string fullLiteral = "<" + expression + ">";
            try
            {
                var parts = expression.Split('|');
                var head = parts[0].Split(':');
                // The head must be "PoseAxis:axis" or "PoseAxis:target:axis". The prefix is
                // matched case-insensitively, and any other shape falls back to a literal.
                if (head.Length < 2 || head.Length > 3 || !head[0].Equals("PoseAxis", StringComparison.InvariantCultureIgnoreCase))
                    return Literal(fullLiteral);
                var target = MotionTarget.Primary;
                string axisText;
                if (head.Length == 2)
                    axisText = head[1];
                else if (TryParseDefinedEnum(head[1], out target))
                    axisText = head[2];
                else
                    return Literal(fullLiteral);
                if (!TryParseDefinedEnum(axisText, out MotionAxis axis))
                    return Literal(fullLiteral);
                var result = new CommandParserPartPoseAxisV2 { Target = target, Axis = axis };
                // Tracks whether a byte order was given, so that a second byte-order option, or
                // byte order combined with the String format, can be rejected.
                bool endiannessDefined = false;
                for (int i = 1; i < parts.Length; i++)
                {
                    // Options are trimmed and empty ones skipped, so "||" or a trailing "|" are
                    // accepted.
                    var option = parts[i].Trim();
                    if (option.Length == 0)
                        continue;
                    if (option.Equals("rev", StringComparison.InvariantCultureIgnoreCase))
                    {
                        result.ReverseDirection = true;
                        continue;
                    }
                    if (option.Equals("littleendian", StringComparison.InvariantCultureIgnoreCase) || option.Equals("bigendian", StringComparison.InvariantCultureIgnoreCase))
                    {
                        if (endiannessDefined)
                            return Literal(fullLiteral);
                        result.Endianness = option.StartsWith("little", StringComparison.InvariantCultureIgnoreCase) ? Endianness.LittleEndian : Endianness.BigEndian;
                        endiannessDefined = true;
                        continue;
                    }
                    // Splitting on '=' means a value that itself contains '=' gives more than two
                    // pieces and rejects the whole tag.
                    var pair = option.Split('=');
                    if (pair.Length != 2)
                        return Literal(fullLiteral);
                    var name = pair[0].Trim().ToLowerInvariant();
                    var value = pair[1].Trim();
                    // A repeated key here overwrites the earlier one, whereas a repeated
                    // byte-order option rejects the tag.
                    switch (name)
                    {
                        case "round":
                            if (!int.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out var round) || round < 0 || round > 10)
                                return Literal(fullLiteral);
                            result.RoundingDigits = round;
                            break;
                        case "convert":
                            if (!TryParseDefinedEnum(value, out UnitKind unit))
                                return Literal(fullLiteral);
                            result.TargetUnit = unit;
                            break;
                        case "clamp":
                            if (!TryParseValues(value, 2, out var clamp))
                                return Literal(fullLiteral);
                            result.ClampMin = clamp[0]; result.ClampMax = clamp[1];
                            break;
                        case "map":
                            if (!TryParseValues(value, 4, out var map))
                                return Literal(fullLiteral);
                            result.MapSrcMin = map[0]; result.MapSrcMax = map[1]; result.MapDstMin = map[2]; result.MapDstMax = map[3];
                            break;
                        case "format":
                            if (!TryParseDefinedEnum(value, out PartFormat format))
                                return Literal(fullLiteral);
                            result.PartFormat = format;
                            break;
                        case "stringformat":
                            if (!TryParseDefinedEnum(value, out StringFormatKind strFormat))
                                return Literal(fullLiteral);
                            result.StringFormat = strFormat;
                            break;
                        default:
                            return Literal(fullLiteral);
                    }
                }
                // The cross-option checks run after the loop because options may come in any
                // order. A string-format option given with a non-String format is rejected.
                if ((result.StringFormat != StringFormatKind.None && result.PartFormat != PartFormat.String) || (result.PartFormat == PartFormat.String && endiannessDefined))
                    return Literal(fullLiteral);
                return result;
            }
            catch
            {
                // Any exception while parsing also yields the literal, so the caller always
                // receives a part.
                return Literal(fullLiteral);
            }
        }

        private static ICommandParserPart Literal(string value) => new CommandParserPartString { InitialString = value };
        /// <summary>
        /// The "R" format with invariant culture gives text that double.TryParse in TryParseValues
        /// reads back to the same value.
        /// </summary>
        private static string Format(double value) => value.ToString("R", CultureInfo.InvariantCulture);
        /// <summary>
        /// Enum.TryParse also accepts numeric text and comma-joined names. IsDefined then rejects
        /// values that are not single declared members, such as "99". Name matching ignores case.
        /// </summary>
        private static bool TryParseDefinedEnum<TEnum>(string value, out TEnum result) where TEnum : struct => Enum.TryParse(value, true, out result) && Enum.IsDefined(typeof(TEnum), result);
        /// <summary>
        /// Requires exactly expectedCount comma-separated numbers, parsed with invariant culture.
        /// The result array is allocated before any check, so it is never null, even when the
        /// method returns false.
        /// </summary>
        private static bool TryParseValues(string value, int expectedCount, out double[] result)
        {
            var parts = value.Split(',');
            result = new double[expectedCount];
            if (parts.Length != expectedCount)
                return false;
            for (int i = 0; i < parts.Length; i++)
                if (!double.TryParse(parts[i], NumberStyles.Float, CultureInfo.InvariantCulture, out result[i]))
                    return false;
            return true;
        }
    }
}
