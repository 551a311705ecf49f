/*
 * Encodes one actuator axis value as bytes for a generic protocol command, and converts its
 * settings to and from a bracketed text token. When sending, GetBytes reads the axis value from
 * the protocol context, and GetTransformedValue optionally maps it and then clamps it.
 * FormatConverter.EncodeValue then encodes the result using the chosen format, byte order, string
 * kind and rounding. AsString writes the settings as a token, and ParseActuatorPositionPart reads
 * the inner text back; whenever anything is not understood, it falls back to a plain string part
 * holding the whole bracketed text. Setters raise change notifications, including for Description
 * when they change a value it shows.
 */
using SimHub.Plugins.Motion.Outputs.GenericCommon.Parts.Enums;
using SimHub.Plugins.Motion.Outputs.GenericCommon.PartsEditors;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Text;
using TaltaZa.Extensions;

namespace SimHub.Plugins.Motion.Outputs.GenericCommon
{
    public class CommandParserPartActuatorPosition : ICommandParserPart, INotifyPropertyChanged
    {
        #region PropBindings
        private IGenericProtocolDefinition owner;
        /// <summary>
        /// Zero-based axis index; the text token and Description show it one-based, so 0 appears as
        /// 1.
        /// </summary>
        private int axisSource;
        private Endianness endianness = Endianness.BigEndian;
        /// <summary>
        /// The map bounds take effect only when both are set; otherwise the value passes through
        /// unmapped.
        /// </summary>
        private double? mapDstMin;
        private double? mapDstMax;
        /// <summary>
        /// Each clamp bound is applied on its own in GetTransformedValue, but AsString writes clamp
        /// only when both are set.
        /// </summary>
        private double? clampMin;
        private double? clampMax;
        private PartFormat partFormat = PartFormat.Float;
        private StringFormatKind stringFormat;
        /// <summary>
        /// Passed to the encoder as an unsigned count; the parser accepts only 0 to 10.
        /// </summary>
        private int roundingDigits = 3;

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public IGenericProtocolDefinition Owner
        {
            get => owner;
            set
            {
                // Every setter has an equality guard like this one, so setting the same value
                // twice raises no event.
                if (Equals(owner, value)) return;
                owner = value;

                OnPropertyChanged(nameof(Owner));
            }
        }

        public int AxisSource
        {
            get => axisSource;
            set
            {
                if (axisSource == value) return;
                axisSource = value;

                // Description shows the axis number, so it is announced as changed too.
                OnPropertyChanged(nameof(Description));
                OnPropertyChanged(nameof(AxisSource));
            }
        }

        public Endianness Endianness
        {
            get => endianness;
            set
            {
                if (endianness == value) return;
                endianness = value;

                OnPropertyChanged(nameof(Endianness));
            }
        }

        public double? MapDstMin
        {
            get => mapDstMin;
            set
            {
                if (Nullable.Equals(mapDstMin, value)) return;
                mapDstMin = value;

                OnPropertyChanged(nameof(Description));
                OnPropertyChanged(nameof(MapDstMin));
            }
        }

        public double? MapDstMax
        {
            get => mapDstMax;
            set
            {
                if (Nullable.Equals(mapDstMax, value)) return;
                mapDstMax = value;

                OnPropertyChanged(nameof(MapDstMax));
            }
        }

        public double? ClampMin
        {
            get => clampMin;
            set
            {
                if (Nullable.Equals(clampMin, value)) return;
                clampMin = value;

                OnPropertyChanged(nameof(Description));
                OnPropertyChanged(nameof(ClampMin));
            }
        }

        public double? ClampMax
        {
            get => clampMax;
            set
            {
                if (Nullable.Equals(clampMax, value)) return;
                clampMax = value;

                OnPropertyChanged(nameof(ClampMax));
            }
        }

        public PartFormat PartFormat
        {
            get => partFormat;
            set
            {
                if (partFormat == value) return;
                partFormat = value;

                OnPropertyChanged(nameof(Description));
                OnPropertyChanged(nameof(PartFormat));
            }
        }

        public StringFormatKind StringFormat
        {
            get => stringFormat;
            set
            {
                if (stringFormat == value) return;
                stringFormat = value;

                OnPropertyChanged(nameof(StringFormat));
            }
        }

        public int RoundingDigits
        {
            get => roundingDigits;
            set
            {
                if (roundingDigits == value) return;
                roundingDigits = value;

                OnPropertyChanged(nameof(RoundingDigits));
            }
        }
        #endregion

        public ICommandEditorModel ToEditorModel()
        {
            return CommandParserPartActuatorPositionEditorModel.FromCommandParserPartActuatorPosition(this);
        }

        public string Description
        {
            get
            {
                // Only the min bounds are checked here. For example, AxisSource 0, Float,
                // MapDstMin set and no ClampMin gives "Axis 1 → Float, mapped".
                return $"Axis {AxisSource + 1}"
                    + $" → {PartFormat}"
                    + (MapDstMin.HasValue ? ", mapped" : "")
                    + (ClampMin.HasValue ? ", clamped" : "");
            }
        }

        public IEnumerable<byte> GetBytes(IGenericProtocolDefinition definition, ProtcolContext protcolContext)
        {
            // Looks up this part's axis in the context, then follows the same transform and
            // encoding path as direct callers of GetBytesFromValue.
            var value = protcolContext.GetAxisValue(AxisSource);
            return GetBytesFromValue(value);
        }

        public IEnumerable<byte> GetBytesFromValue(double value)
        {
            value = GetTransformedValue(value);

            // Encoding runs after the transform, so the format always sees the mapped and clamped
            // value.
            return FormatConverter.EncodeValue(value, PartFormat, Endianness, StringFormat, (uint)RoundingDigits);
        }

        public double GetTransformedValue(double value)
        {
            if (MapDstMin.HasValue && MapDstMax.HasValue)
            {
                // Called with -1 and 1 as the source range and the configured bounds as the
                // destination.
                value = value.Map(-1, 1, MapDstMin.Value, MapDstMax.Value, false);
            }

            // Clamping runs after mapping, so the bounds are in destination units. With bounds 0
            // and 100, 120 becomes 100 and -5 becomes 0.
            if (ClampMin.HasValue)
                value = Math.Max(ClampMin.Value, value);

            if (ClampMax.HasValue)
                value = Math.Min(ClampMax.Value, value);
            return value;
        }

        public string AsString()
        {
            var builder = new StringBuilder("<ActuatorPosition:");
            builder.Append(AxisSource + 1);

            if (MapDstMin.HasValue && MapDstMax.HasValue)
                builder.Append("|map=").Append(Format(MapDstMin.Value)).Append(',').Append(Format(MapDstMax.Value));

            if (ClampMin.HasValue && ClampMax.HasValue)
                builder.Append("|clamp=").Append(Format(ClampMin.Value)).Append(',').Append(Format(ClampMax.Value));

            // The enum name is written, which the parser reads back case-insensitively.
            builder.Append("|format=").Append(PartFormat);
            if (PartFormat == PartFormat.String)
            {
                // None is not written. Any other string kind is written, and on reading it is
                // accepted only together with format=String.
                if (StringFormat != StringFormatKind.None)
                    builder.Append("|stringformat=").Append(StringFormat);
                // round is written only for String, so other formats come back from parsing with
                // the default of 3.
                builder.Append("|round=").Append(RoundingDigits);
            }
            else if (Endianness == Endianness.LittleEndian && PartFormat != PartFormat.Uint8 && PartFormat != PartFormat.Int8)
            {
                builder.Append("|littleendian");
            }

            // For example, axis index 1 mapped to 0..255 as Uint8 gives
            // "<ActuatorPosition:2|map=0,255|format=Uint8>".
            return builder.Append('>').ToString();
        }

        private static string Format(double value)
        {
            // The "R" format with invariant culture writes a double so that parsing it back gives
            // the same value.
            return value.ToString("R", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Expects the token text without its angle brackets, such as
        /// "ActuatorPosition:2|format=Float".
        /// </summary>
        public static ICommandParserPart ParseActuatorPositionPart(string expression)
        {
            // The brackets are added back so that the literal fallback reproduces the token. A
            // null expression gives "<>"; Split then throws, and the catch returns "<>" as a
            // literal.
            var original = "<" + expression + ">";
            try
            {
                var chunks = expression.Split('|');
                // The name is compared case-insensitively. "ActuatorPosition" with no colon, or
                // with a second colon, fails the length check.
                var targetParts = chunks[0].Split(':');
                if (targetParts.Length != 2 || !targetParts[0].Equals("ActuatorPosition", StringComparison.InvariantCultureIgnoreCase))
                    return Literal(original);

                // Values below 1, such as 0, are rejected because the stored index is axis - 1.
                if (!int.TryParse(targetParts[1], NumberStyles.Integer, CultureInfo.InvariantCulture, out var axis) || axis < 1)
                    return Literal(original);

                var part = new CommandParserPartActuatorPosition { AxisSource = axis - 1 };
                for (var i = 1; i < chunks.Length; i++)
                {
                    var chunk = chunks[i].Trim();
                    var keyValue = chunk.Split('=');
                    // littleendian is a bare flag, so it is matched before the key=value length
                    // check.
                    if (chunk.Equals("littleendian", StringComparison.InvariantCultureIgnoreCase))
                    {
                        part.Endianness = Endianness.LittleEndian;
                        continue;
                    }

                    // A chunk without '=', with two '=', or left empty by "||" makes the whole
                    // token a literal.
                    if (keyValue.Length != 2)
                        return Literal(original);

                    // Keys are case-insensitive and trimmed. A repeated key overwrites the earlier
                    // value.
                    var key = keyValue[0].Trim().ToLowerInvariant();
                    var value = keyValue[1].Trim();
                    switch (key)
                    {
                        case "map":
                            if (!TryParsePair(value, out var min, out var max)) return Literal(original);
                            part.MapDstMin = min;
                            part.MapDstMax = max;
                            break;
                        case "clamp":
                            if (!TryParsePair(value, out var clampMin, out var clampMax)) return Literal(original);
                            part.ClampMin = clampMin;
                            part.ClampMax = clampMax;
                            break;
                        case "format":
                            // IsDefined rejects numeric strings such as "99", which TryParse
                            // accepts even when no member has that value.
                            if (!Enum.TryParse<PartFormat>(value, true, out var format) || !Enum.IsDefined(typeof(PartFormat), format)) return Literal(original);
                            part.PartFormat = format;
                            break;
                        case "stringformat":
                            if (!Enum.TryParse<StringFormatKind>(value, true, out var stringFormat) || !Enum.IsDefined(typeof(StringFormatKind), stringFormat)) return Literal(original);
                            part.StringFormat = stringFormat;
                            break;
                        case "round":
                            if (!int.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out var round) || round < 0 || round > 10) return Literal(original);
                            part.RoundingDigits = round;
                            break;
                        default:
                            return Literal(original);
                    }
                }

                // This check runs after the loop, so chunk order does not matter:
                // "stringformat=X|format=String" passes.
                if (part.StringFormat != StringFormatKind.None && part.PartFormat != PartFormat.String)
                    return Literal(original);

                return part;
            }
            catch
            {
                // Any exception during parsing yields the literal instead of propagating.
                return Literal(original);
            }
        }

        private static bool TryParsePair(string value, out double min, out double max)
        {
            // The out values must be assigned before returning. Inputs like "1" or "1,2,3" fail on
            // the count, and NumberStyles.Float allows a sign, a decimal point and an exponent.
            min = 0;
            max = 0;
            var split = value.Split(',');
            return split.Length == 2 && double.TryParse(split[0], NumberStyles.Float, CultureInfo.InvariantCulture, out min) && double.TryParse(split[1], NumberStyles.Float, CultureInfo.InvariantCulture, out max);
        }

        /// <summary>
        /// Wraps text that is not understood as a plain string part, so the token is kept as typed
        /// rather than being dropped.
        /// </summary>
        private static ICommandParserPart Literal(string value) => new CommandParserPartString { InitialString = value };
    }
}
