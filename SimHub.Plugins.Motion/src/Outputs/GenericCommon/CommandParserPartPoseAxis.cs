/*
 * Turns one axis of a motion pose into the bytes of one part of a protocol command, and converts
 * that part to and from its `<Pose:...>` text form. `GetBytes` takes the axis value from the
 * context's geometry result for the chosen target. `GetBytesFromValue` then reverses, converts,
 * maps and clamps it, in that order, and `EncodeValue` writes it in the chosen binary or text
 * format. `AsString` and `ParsePosePart` are meant to round-trip. Text that does not parse comes
 * back as a plain string part holding the original text. The properties raise change notifications
 * for an editor, and `ToEditorModel` builds that editor's model.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Text;
using SimHub.Plugins.Motion.Contracts;
using SimHub.Plugins.Motion.Models;
using SimHub.Plugins.Motion.Outputs.GenericCommon.Parts.Enums;
using TaltaZa.Extensions;

namespace SimHub.Plugins.Motion.Outputs.GenericCommon
{
    public class CommandParserPartPoseAxis : INotifyPropertyChanged, ICommandParserPart
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
            => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));

        private IGenericProtocolDefinition owner;
        /// <summary>
        /// Each setter returns early when the value is unchanged, so listeners get no notification
        /// for no-op assignments.
        /// </summary>
        public IGenericProtocolDefinition Owner { get => owner; set {
            if (Equals(owner, value))
                return;
            owner = value;
            OnPropertyChanged(nameof(Owner));
        } }

        private int roundingDigits = 3;
        /// <summary>
        /// Number of decimals kept when `PartFormat` is `String`; the parser accepts only 0 to 10.
        /// </summary>
        public int RoundingDigits { get => roundingDigits; set {
            if (this.roundingDigits == value)
                return;
            this.roundingDigits = value;
            OnPropertyChanged(nameof(RoundingDigits));
        } }

        private MotionTarget target;
        /// <summary>
        /// Setters of values shown in `Description` also raise a change for `Description`, because
        /// it is computed and has no setter of its own.
        /// </summary>
        public MotionTarget Target { get => target; set {
            if (this.target == value)
                return;
            this.target = value;
            OnPropertyChanged(nameof(Description));
            OnPropertyChanged(nameof(Target));
        } }

        private MotionAxis axis;
        public MotionAxis Axis { get => axis; set {
            if (axis == value)
                return;
            axis = value;
            OnPropertyChanged(nameof(Description));
            OnPropertyChanged(nameof(Axis));
        } }

        private bool reverseDirection;
        public bool ReverseDirection { get => reverseDirection; set {
            if (reverseDirection == value)
                return;
            reverseDirection = value;
            OnPropertyChanged(nameof(Description));
            OnPropertyChanged(nameof(ReverseDirection));
        } }

        private UnitKind? targetUnit;
        public UnitKind? TargetUnit { get => targetUnit; set {
            if (targetUnit == value)
                return;
            targetUnit = value;
            OnPropertyChanged(nameof(Description));
            OnPropertyChanged(nameof(TargetUnit));
        } }

        private double? clampMin;
        public double? ClampMin { get => clampMin; set {
            if (clampMin == value)
                return;
            clampMin = value;
            OnPropertyChanged(nameof(Description));
            OnPropertyChanged(nameof(ClampMin));
        } }

        private double? clampMax;
        public double? ClampMax { get => clampMax; set {
            if (clampMax == value)
                return;
            clampMax = value;
            OnPropertyChanged(nameof(ClampMax));
        } }

        private double? mapSrcMin;
        public double? MapSrcMin { get => mapSrcMin; set {
            if (mapSrcMin == value)
                return;
            mapSrcMin = value;
            OnPropertyChanged(nameof(Description));
            OnPropertyChanged(nameof(MapSrcMin));
        } }

        private double? mapSrcMax;
        public double? MapSrcMax { get => mapSrcMax; set {
            if (mapSrcMax == value)
                return;
            mapSrcMax = value;
            OnPropertyChanged(nameof(MapSrcMax));
        } }

        private double? mapDstMin;
        public double? MapDstMin { get => mapDstMin; set {
            if (mapDstMin == value)
                return;
            mapDstMin = value;
            OnPropertyChanged(nameof(MapDstMin));
        } }

        private double? mapDstMax;
        public double? MapDstMax { get => mapDstMax; set {
            if (mapDstMax == value)
                return;
            mapDstMax = value;
            OnPropertyChanged(nameof(MapDstMax));
        } }

        private PartFormat partFormat = PartFormat.Float;
        public PartFormat PartFormat { get => partFormat; set {
            if (partFormat == value)
                return;
            partFormat = value;
            OnPropertyChanged(nameof(Description));
            OnPropertyChanged(nameof(PartFormat));
        } }

        private StringFormatKind stringFormat;
        public StringFormatKind StringFormat { get => stringFormat; set {
            if (stringFormat == value)
                return;
            stringFormat = value;
            OnPropertyChanged(nameof(StringFormat));
        } }

        /// <summary>
        /// Builds a summary such as "&lt;axis label&gt; (Target) → Int16, reversed, unit=...,
        /// mapped, clamped". The target appears only when it is not `Primary`, and each flag
        /// appears only when its option is active. Mapping and clamping are detected by their
        /// minimum bound alone.
        /// </summary>
        public virtual string Description => $"{Axis.GetLabel()}{(Target == MotionTarget.Primary ? "" : $" ({Target})")} → {PartFormat}" + (ReverseDirection ? ", reversed" : "") + (TargetUnit.HasValue ? $", unit={TargetUnit}" : "") + (MapSrcMin.HasValue ? $", mapped" : "") + (ClampMin.HasValue ? ", clamped" : "");

        /// <summary>
        /// A missing geometry or motion state yields 0, so the part still produces bytes of the
        /// right length.
        /// </summary>
        public virtual IEnumerable<byte> GetBytes(IGenericProtocolDefinition definition, ProtcolContext ctx)
        {
            var motionState = GetSourceMotionState(ctx);

            var value = motionState?.GetAxis(Axis) ?? 0;

            return GetBytesFromValue(value);
        }

        protected Contracts.IMotionState GetSourceMotionState(ProtcolContext context)
        {
            // Picks the geometry result for this part's `Target`; a null geometry gives null here.
            var geometryResult = context.Geometry?.GetTarget(Target);

            // Prefers the final motion state and falls back to the plain one when the final state
            // is null.
            return geometryResult?.FinalMotionState ?? geometryResult?.MotionState;
        }


        /// <summary>
        /// Transforms run in a fixed order: reverse, unit conversion, map, then clamp. The clamp
        /// bounds are therefore in output units after mapping. For example, clamp 0..100 turns a
        /// mapped 150 into 100.
        /// </summary>
        public virtual IEnumerable<byte> GetBytesFromValue(double value)
        {
            if (ReverseDirection)
                value = -value;

            if (TargetUnit.HasValue)
                value = UnitConversion.Convert(value, Axis.GetUnitKind(), TargetUnit.Value);

            // Only `MapSrcMin` is tested, so the other three bounds must be set whenever it is.
            // The parser always sets all four together.
            if (MapSrcMin.HasValue)
            {
                double srcMin = MapSrcMin.Value;
                double srcMax = MapSrcMax!.Value;
                double dstMin = MapDstMin!.Value;
                double dstMax = MapDstMax!.Value;
                value = value.Map(srcMin, srcMax, dstMin, dstMax, false);
            }
            // Each bound applies on its own, so a clamp with only a minimum or only a maximum
            // still works.
            if (ClampMin.HasValue)
                value = Math.Max(ClampMin.Value, value);
            if (ClampMax.HasValue)
                value = Math.Min(ClampMax.Value, value);

            return EncodeValue(value);
        }

        private IEnumerable<byte> EncodeValue(double value)
        {
            switch (PartFormat)
            {
                case PartFormat.String:
                    return Encoding.ASCII.GetBytes(FormatString(value));
                // Float and double are always written little-endian: the bytes are reversed on
                // big-endian hosts so output does not depend on the machine.
                case PartFormat.Float:
                    var floatValue = BitConverter.GetBytes((float)value);
                    return !BitConverter.IsLittleEndian ? Enumerable.Reverse(floatValue) : floatValue;
                case PartFormat.Double:
                    var doubleValue = BitConverter.GetBytes(value);
                    return !BitConverter.IsLittleEndian ? Enumerable.Reverse(doubleValue) : doubleValue;
                // Integer formats below are written big-endian, most significant byte first,
                // unlike the float formats above.
                case PartFormat.Uint8:
                    return [(byte)value];
                case PartFormat.UInt16:
                    return EncodeUInt((uint)value, 2);
                case PartFormat.UInt24:
                    return EncodeUInt((uint)value, 3);
                case PartFormat.UInt32:
                    return EncodeUInt((uint)value, 4);
                case PartFormat.Int8:
                    return [(byte)(sbyte)value];
                case PartFormat.Int16:
                    return EncodeInt((int)value, 2);
                case PartFormat.Int24:
                    return EncodeInt((int)value, 3);
                case PartFormat.Int32:
                    return EncodeInt((int)value, 4);
                // A format with no case here produces no bytes at all.
                default:
                    return [];
            }
        }

        private string FormatString(double value)
        {
            // The pattern has one optional '#' digit per rounding digit, so trailing zeros are
            // dropped. With 3 digits, 1.23456 gives "1.235" and 2.5 gives "2.5". The invariant
            // culture always uses '.' as the decimal separator.
            var str = value.ToString("0." + new string('#', RoundingDigits), CultureInfo.InvariantCulture);
            // With `AlwaysSignedString`, zero and positive values get a leading '+', e.g. 0
            // becomes "+0". Negative values already carry '-'.
            return StringFormat == StringFormatKind.AlwaysSignedString && value >= 0 ? "+" + str : str;
        }

        /// <summary>
        /// Emits the low `bytes` bytes, most significant first. For example, 0x1234 with 3 bytes
        /// gives 0x00, 0x12, 0x34.
        /// </summary>
        private static IEnumerable<byte> EncodeUInt(uint value, int bytes)
        {
            for (int i = bytes - 1; i >= 0; i--)
                yield return (byte)((value >> (8 * i)) & 0xFF);
        }

        private static IEnumerable<byte> EncodeInt(int value, int bytes)
        {
            // The mask is built in `long` because in `int`, `1 << 32` wraps to 1 and the 4-byte
            // mask would become 0. The sign is extended by the `long` conversion and then cut to
            // the width. For example, -2 with 2 bytes gives mask 0xFFFF, encoded 0xFFFE, bytes
            // 0xFF, 0xFE.
            long mask = (1L << (bytes * 8)) - 1;
            uint encoded = (uint)(value & mask);
            for (int i = bytes - 1; i >= 0; i--)
                yield return (byte)((encoded >> (8 * i)) & 0xFF);
        }

        /// <summary>
        /// Writes options in the same syntax `ParsePosePart` reads, with invariant-culture numbers
        /// so they parse back in any locale. The target is left out when it is `Primary`, matching
        /// the two-segment form the parser accepts.
        /// </summary>
        public virtual string AsString()
        {
            var sb = new StringBuilder();
            sb.Append("<Pose:");
            if (Target == MotionTarget.Primary)
                sb.Append(Axis.ToString());
            else
            {
                sb.Append(Target.ToString());
                sb.Append(":");
                sb.Append(Axis.ToString());
            }
            if (ReverseDirection)
                sb.Append("|rev");
            if (TargetUnit != null)
                sb.Append("|convert=").Append(TargetUnit.Value.ToString());
            
            // The parser needs every value in one option: a clamp with one bound writes the
            // other as infinity, which clamps nothing, and map is written only when all its
            // bounds are set.
            if (ClampMin != null || ClampMax != null)
                sb.Append("|clamp=").Append((ClampMin ?? double.NegativeInfinity).ToString(CultureInfo.InvariantCulture)).Append(",").Append((ClampMax ?? double.PositiveInfinity).ToString(CultureInfo.InvariantCulture));
            
            // Map bounds go out in the order source min, source max, destination min, destination
            // max, the same order the parser assigns them.
            if (MapSrcMin != null && MapSrcMax != null && MapDstMin != null && MapDstMax != null)
                sb.Append("|map=").Append(MapSrcMin.Value.ToString(CultureInfo.InvariantCulture)).Append(",").Append(MapSrcMax.Value.ToString(CultureInfo.InvariantCulture)).Append(",").Append(MapDstMin.Value.ToString(CultureInfo.InvariantCulture)).Append(",").Append(MapDstMax.Value.ToString(CultureInfo.InvariantCulture));

            // The format is always written, even when it is the default `Float`, so the text
            // states the format explicitly.
            sb.Append("|format=").Append(PartFormat.ToString());
            // String format and rounding are written only for the `String` format. The parser
            // rejects a string format on any other format.
            if (PartFormat == PartFormat.String)
            {
                if (StringFormat != StringFormatKind.None)
                    sb.Append("|stringformat=").Append(StringFormat.ToString());
                sb.Append("|round=").Append(RoundingDigits);
            }
            sb.Append(">");
            return sb.ToString();
        }

        /// <summary>
        /// Takes the text inside the angle brackets. Options are separated by '|' and may come in
        /// any order; when an option repeats, the later value wins. On any failure the result is a
        /// plain string part holding the bracketed text, so the command keeps its literal text.
        /// </summary>
        public static ICommandParserPart ParsePosePart(string expr)
        {
            // The brackets are put back so a fallback string part reproduces the text exactly as
            // it appeared.
            var source = "<" + expr + ">";
            try
            {
                string[] parts = expr.Split('|');
                if (parts.Length == 0)
                    return new CommandParserPartString() { InitialString = source };

                // parse target and input motion axis
                string[] inSpecs = parts[0].Split(':');
                // The "Pose" keyword is matched case-insensitively, as are enum names below.
                if (!inSpecs[0].Equals("Pose", StringComparison.InvariantCultureIgnoreCase))
                    return new CommandParserPartString() { InitialString = source };

                MotionTarget target;
                MotionAxis axis;
                // Two segments mean target `Primary`; three mean an explicit target. Any other
                // count falls back to a string part.
                if (inSpecs.Length == 2)
                {
                    // <Pose:Axis>
                    if (!Enum.TryParse(inSpecs[1], true, out axis))
                        return new CommandParserPartString() { InitialString = source };

                    target = MotionTarget.Primary;
                }
                else if (inSpecs.Length == 3)
                {
                    // <Pose:Target:Axis>
                    if (!Enum.TryParse(inSpecs[1], true, out target))
                        return new CommandParserPartString() { InitialString = source };
                    if (!Enum.TryParse(inSpecs[2], true, out axis))
                        return new CommandParserPartString() { InitialString = source };
                }
                else
                    return new CommandParserPartString() { InitialString = source };

                // Starts from the property defaults, such as `Float` format and 3 rounding digits.
                // Each option below only overrides what it names.
                var part = new CommandParserPartPoseAxis() { Target = target, Axis = axis };

                for (int i = 1; i < parts.Length; i++)
                {
                    // Whitespace around options is ignored, and empty segments such as those from
                    // "||" are skipped.
                    var raw = parts[i].Trim();
                    if (string.IsNullOrEmpty(raw))
                        continue;

                    // "rev" is the only option without '='; every other option must be exactly one
                    // key=value pair.
                    if (raw.Equals("rev", StringComparison.InvariantCultureIgnoreCase))
                    {
                        part.ReverseDirection = true;
                        continue;
                    }

                    var specification = raw.Split('=');
                    if (specification.Length != 2)
                        return new CommandParserPartString() { InitialString = source };

                    // Keys are trimmed and lowercased, so "Format=" and " format " both match.
                    var key = specification[0].Trim().ToLowerInvariant();
                    var value = specification[1].Trim();
                    switch (key)
                    {
                        case "round":
                            if (!int.TryParse(value, out int roundingDigits) || roundingDigits < 0 || roundingDigits > 10)
                                return new CommandParserPartString() { InitialString = source };
                            part.RoundingDigits = roundingDigits;
                            continue;
                        case "convert":
                            if (!Enum.TryParse(value, true, out UnitKind convertUnit))
                                return new CommandParserPartString() { InitialString = source };
                            part.TargetUnit = convertUnit;
                            continue;
                        case "clamp":
                            var clampParts = value.Split(',');
                            // Both bounds are required here. The invariant culture's "Infinity"
                            // and "-Infinity" parse, which lets the one-sided clamps written by
                            // `AsString` read back.
                            if (clampParts.Length != 2 || !double.TryParse(clampParts[0], NumberStyles.Float, CultureInfo.InvariantCulture, out double min) || !double.TryParse(clampParts[1], NumberStyles.Float, CultureInfo.InvariantCulture, out double max))
                                return new CommandParserPartString() { InitialString = source };
                            part.ClampMin = min;
                            part.ClampMax = max;
                            continue;
                        case "map":
                            var mapParts = value.Split(',');
                            // All four numbers are required, so a parsed part never has only some
                            // map bounds set.
                            if (mapParts.Length != 4 || !double.TryParse(mapParts[0], NumberStyles.Float, CultureInfo.InvariantCulture, out double map_inMin) || !double.TryParse(mapParts[1], NumberStyles.Float, CultureInfo.InvariantCulture, out double map_inMax) || !double.TryParse(mapParts[2], NumberStyles.Float, CultureInfo.InvariantCulture, out double map_outMin) || !double.TryParse(mapParts[3], NumberStyles.Float, CultureInfo.InvariantCulture, out double map_outMax))
                                return new CommandParserPartString() { InitialString = source };
                            part.MapSrcMin = map_inMin;
                            part.MapSrcMax = map_inMax;
                            part.MapDstMin = map_outMin;
                            part.MapDstMax = map_outMax;
                            continue;
                        case "format":
                            if (!Enum.TryParse(value, true, out PartFormat format))
                                return new CommandParserPartString() { InitialString = source };
                            part.PartFormat = format;
                            continue;
                        case "stringformat":
                            if (!Enum.TryParse(value, true, out StringFormatKind stringFormat))
                                return new CommandParserPartString() { InitialString = source };
                            part.StringFormat = stringFormat;
                            continue;
                        default:
                            return new CommandParserPartString() { InitialString = source };
                    }
                }

                // This check runs after the loop, so it holds whether "format" or "stringformat"
                // comes first.
                if (part.StringFormat != StringFormatKind.None && part.PartFormat != PartFormat.String)
                    return new CommandParserPartString() { InitialString = source };

                return part;
            }
            catch
            {
                return new CommandParserPartString() { InitialString = source };
            }
        }

        /// <summary>
        /// Delegates to the editor model's factory, passing this part so the editor works on its
        /// settings.
        /// </summary>
        public virtual Outputs.GenericCommon.PartsEditors.ICommandEditorModel ToEditorModel()
            => Outputs.GenericCommon.PartsEditors.CommandParserPartPoseAxisEditorModel.FromCommandParserPartPoseAxis(this);
    }
}
