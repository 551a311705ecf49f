using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using SimHub.Plugins.Motion.Outputs.GenericCommon.Parts.Enums;
using SimHub.Plugins.Motion.Outputs.GenericCommon.PartsEditors;
using TaltaZa.Extensions;

namespace SimHub.Plugins.Motion.Outputs.GenericCommon
{
/// <summary>
/// Setting command part, used for inputting a setting (slider, animation)
/// The format is &lt;Setting:Learning|round=XX|clamp=-123.5,123.0|map=-123.5,123.0,-1.0,1.0|stringformat=XX|littleendian&gt;
/// </summary>
    public class CommandParserPartSettingV2 : ICommandParserPart, INotifyPropertyChanged
    {
        /// <summary>
        /// The attribute targets the event's backing field, so subscribers such as bound editors
        /// are not carried along when the object is serialized by a formatter that honours
        /// NonSerialized.
        /// </summary>
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        private IGenericProtocolDefinition _owner;
        public IGenericProtocolDefinition Owner
        {
            get => _owner;
            set
            {
                if (Equals(_owner, value)) return;
                _owner = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Big-endian is the default, so AsString writes a flag only for little-endian, and
        /// ParsePosePart needs only a bare littleendian flag to switch.
        /// </summary>
        private Endianness _endianness = Endianness.BigEndian;
        public Endianness Endianness
        {
            get => _endianness;
            set
            {
                if (_endianness == value) return;
                _endianness = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// The default of 3 is what ParsePosePart leaves when no round feature is given. The value
        /// is passed on as the number of decimal places and only affects the String format.
        /// </summary>
        private int _roundingDigits = 3;
        public int RoundingDigits
        {
            get => _roundingDigits;
            set
            {
                if (_roundingDigits == value) return;
                _roundingDigits = value;
                OnPropertyChanged();
            }
        }

        private string _settingName;
        public string SettingName
        {
            get => _settingName;
            set
            {
                if (string.Equals(_settingName, value, StringComparison.Ordinal)) return;
                _settingName = value;
                // Description reads the name, so its change is announced too. ClampMin and
                // MapSrcMin are the only other values Description reads, and their setters do the
                // same.
                OnPropertyChanged(nameof(Description));
                OnPropertyChanged();
            }
        }

        private double? _clampMin;
        public double? ClampMin
        {
            get => _clampMin;
            set
            {
                if (Nullable.Equals(_clampMin, value)) return;
                _clampMin = value;
                OnPropertyChanged(nameof(Description));
                OnPropertyChanged();
            }
        }

        private double? _clampMax;
        public double? ClampMax
        {
            get => _clampMax;
            set
            {
                if (Nullable.Equals(_clampMax, value)) return;
                _clampMax = value;
                OnPropertyChanged();
            }
        }

        private double? _mapSrcMin;
        public double? MapSrcMin
        {
            get => _mapSrcMin;
            set
            {
                if (Nullable.Equals(_mapSrcMin, value)) return;
                _mapSrcMin = value;
                OnPropertyChanged(nameof(Description));
                OnPropertyChanged();
            }
        }

        private double? _mapSrcMax;
        public double? MapSrcMax
        {
            get => _mapSrcMax;
            set
            {
                if (Nullable.Equals(_mapSrcMax, value)) return;
                _mapSrcMax = value;
                OnPropertyChanged();
            }
        }

        private double? _mapDstMin;
        public double? MapDstMin
        {
            get => _mapDstMin;
            set
            {
                if (Nullable.Equals(_mapDstMin, value)) return;
                _mapDstMin = value;
                OnPropertyChanged();
            }
        }

        private double? _mapDstMax;
        public double? MapDstMax
        {
            get => _mapDstMax;
            set
            {
                if (Nullable.Equals(_mapDstMax, value)) return;
                _mapDstMax = value;
                OnPropertyChanged();
            }
        }

        private PartFormat _partFormat = PartFormat.Float;
        public PartFormat PartFormat
        {
            get => _partFormat;
            set
            {
                if (_partFormat == value) return;
                _partFormat = value;
                OnPropertyChanged();
            }
        }

        private StringFormatKind _stringFormat = StringFormatKind.String;
        public StringFormatKind StringFormat
        {
            get => _stringFormat;
            set
            {
                if (_stringFormat == value) return;
                _stringFormat = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Only ClampMin and MapSrcMin are tested because parsing sets clamp bounds in pairs and
        /// map bounds in fours. For example, the name "Gain" with a map and a clamp gives "Gain,
        /// mapped, clamped", and an empty or blank name shows as "Undefined".
        /// </summary>
        public string Description => (string.IsNullOrWhiteSpace(SettingName) ? "Undefined" : SettingName)
                                    + (MapSrcMin.HasValue ? ", mapped" : "")
                                    + (ClampMin.HasValue ? ", clamped" : "");

        public static double ToDoubleOrZero(object value)
        {
            if (value == null)
                return 0.0;

            switch (value)
            {
                case double d:
                    return d;
                case float f:
                    return f;
                case int i:
                    return i;
                case long l:
                    return l;
                case short s:
                    return s;
                case byte b:
                    return b;
                case decimal dec:
                    return (double)dec;
                case bool bo:
                    return bo ? 1.0 : 0.0;
                case string str:
                    return double.TryParse(str, NumberStyles.Any, CultureInfo.InvariantCulture, out var parsedDouble) ? parsedDouble : 0.0;
                default:
                    try
                    {
                        return Convert.ToDouble(value);
                    }
                    catch
                    {
                        return 0.0;
                    }
            }
        }

        public IEnumerable<byte> GetBytes(IGenericProtocolDefinition definition, ProtcolContext ctx)
        {
            // The setting is found as the first entry whose key equals the "Settings." prefix plus
            // the name. A null value is replaced by 0.0 before conversion.
            var settingKey = "Settings." + SettingName;
            var rawValue = ToDoubleOrZero(ctx.Settings.FirstOrDefault(i=>i.Key==settingKey).Value ?? 0.0);
            var data = rawValue;
            // 2. Apply mapping (source to destination range), if enabled
            if (MapSrcMin.HasValue)
            {
                // All four bounds are read with .Value, so this relies on them being set together
                // whenever MapSrcMin is set, as ParsePosePart does.
                var srcMin = MapSrcMin.Value;
                var srcMax = MapSrcMax.Value;
                var dstMin = MapDstMin.Value;
                var dstMax = MapDstMax.Value;
                data = data.Map(srcMin, srcMax, dstMin, dstMax, false);
            }

            // 3. Apply clamping, if enabled
            if (ClampMin.HasValue)
                data = Math.Max(ClampMin.Value, data);
            // Clamping runs after mapping, so both clamp bounds are in the mapped range, and each
            // bound applies on its own when set. The minimum is applied before the maximum, so if
            // the minimum exceeds the maximum, the maximum wins.
            if (ClampMax.HasValue)
                data = Math.Min(ClampMax.Value, data);

            // RoundingDigits is cast to uint; ParsePosePart keeps it within 0 to 10.
            return FormatConverter.EncodeValue(data, PartFormat, Endianness, StringFormat, (uint)RoundingDigits);
        }

        /// <summary>
        /// Rebuilds the text form read by ParsePosePart. Clamp is written only when both bounds are
        /// set and map only when all four are, while format is always written. For example, name
        /// "Gain", clamp 0 and 1, Float and big-endian give
        /// "&lt;Setting:Gain|clamp=0,1|format=Float&gt;". Numbers use the invariant culture, so dot
        /// decimals never clash with the comma separators during parsing.
        /// </summary>
        public string AsString()
        {
            var settingName = string.IsNullOrWhiteSpace(SettingName) ? "Undefined" : SettingName;

            var sb = new StringBuilder();
            sb.Append("<Setting:");
            sb.Append(settingName);

            if (ClampMin.HasValue && ClampMax.HasValue)
                sb.Append("|clamp=").Append(ClampMin.Value.ToString(CultureInfo.InvariantCulture)).Append(",").Append(ClampMax.Value.ToString(CultureInfo.InvariantCulture));

            if (MapSrcMin.HasValue && MapSrcMax.HasValue && MapDstMin.HasValue && MapDstMax.HasValue)
                sb.Append("|map=").Append(MapSrcMin.Value.ToString(CultureInfo.InvariantCulture)).Append(",").Append(MapSrcMax.Value.ToString(CultureInfo.InvariantCulture)).Append(",")
                    .Append(MapDstMin.Value.ToString(CultureInfo.InvariantCulture)).Append(",").Append(MapDstMax.Value.ToString(CultureInfo.InvariantCulture));

            sb.Append("|format=").Append(PartFormat.ToString());

            // Rounding and sign style only matter for text output, so they are written only for
            // the String format, and stringformat only when it differs from the default.
            // Endianness only matters for the binary formats handled in the else branch.
            if (PartFormat == PartFormat.String)
            {
                if (StringFormat != StringFormatKind.String)
                    sb.Append("|stringformat=").Append(StringFormat.ToString());
                sb.Append("|round=").Append(RoundingDigits);
            }
            else
            {
                if (Endianness == Endianness.LittleEndian
                    && PartFormat != PartFormat.Uint8
                    && PartFormat != PartFormat.Int8) // mark littleendian only if not single byte! saves command length
                {
                    sb.Append("|littleendian");
                }
            }

            sb.Append(">");

            return sb.ToString();
        }

        /// <summary>
        /// Parses the text between the angle brackets of a setting part. For example,
        /// "Setting:Gain|map=0,100,-1,1|format=Int16|littleendian" gives a Gain part with those map
        /// bounds, Int16 and little-endian order. The head must split on ':' into exactly "Setting"
        /// (in any case) and a name, so a name containing ':' is rejected. A malformed piece, an
        /// unknown key or an exception returns a CommandParserPartString holding the original
        /// bracketed text.
        /// </summary>
        public static ICommandParserPart ParsePosePart(string expr)
        {
            var raw = "<" + expr+">";
            try
            {
                var pipeFeatures = expr.Split('|');
                if(pipeFeatures.Length == 0){
                    return new CommandParserPartString(){InitialString = raw};
                }
                var main = pipeFeatures[0].Split(':');
                if (!main[0].Equals("Setting", StringComparison.InvariantCultureIgnoreCase)){
                    return new CommandParserPartString(){InitialString = raw};
                }
                string settingName;
                if (main.Length == 2)
                {
                    settingName = main[1];
                }else{
                    return new CommandParserPartString(){InitialString = raw};
                }
                // The name is stored untrimmed, so spaces around it become part of the settings
                // key looked up in GetBytes.
                var part = new CommandParserPartSettingV2()
                {
                    SettingName = settingName
                };
                // Parse features, skipping the main part (first after split)
                for (var i = 1; i < pipeFeatures.Length; i++)
                {
                    var raw1 = pipeFeatures[i].Trim();
                    if(string.IsNullOrEmpty(raw1)){
                        continue;// Ignore empty features
                    }
                    // Keys are trimmed and lower-cased, so matching ignores case, while values are
                    // only trimmed. A repeated feature overwrites the earlier one.
                    var featureParts = raw1.Split('=');
                    var featureKey = featureParts[0].Trim().ToLowerInvariant();
                    // littleendian is a bare flag. Written as littleendian=something, it has two
                    // parts, falls through to the default case and rejects the part.
                    if (featureKey == "littleendian" && featureParts.Length == 1)
                    {
                        part.Endianness = Endianness.LittleEndian;
                        continue;
                    }
                    if (featureParts.Length != 2)
                    {
                        return new CommandParserPartString(){InitialString = raw};
                    }
                    var featureValue = featureParts[1].Trim();
                    switch (featureKey)
                    {
                        case "round":
                        {
                            // Accepts 0 to 10 digits; a non-integer or out-of-range value rejects
                            // the whole part.
                            if (!int.TryParse(featureValue, out var roundingDigits) || roundingDigits < 0 || roundingDigits > 10)
                                return new CommandParserPartString(){InitialString = raw};
                            part.RoundingDigits = roundingDigits;
                            break;
                        }
                        case "clamp":
                        {
                            // Splitting on ',' means "-1.5,2" is read as min -1.5 and max 2. A
                            // missing or extra value rejects the part.
                            var clampParts = featureValue.Split(',');
                            if (clampParts.Length != 2
                                || !double.TryParse(clampParts[0], NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out var clampMin)
                                || !double.TryParse(clampParts[1], NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out var clampMax)
                                )
                                return new CommandParserPartString(){InitialString = raw};
                            part.ClampMin = clampMin;
                            part.ClampMax = clampMax;
                            break;
                        }
                        case "map":
                        {
                            var mapParts = featureValue.Split(',');
                            if (mapParts.Length != 4
                                || !double.TryParse(mapParts[0], NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out var srcMin)
                                || !double.TryParse(mapParts[1], NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out var srcMax)
                                || !double.TryParse(mapParts[2], NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out var dstMin)
                                || !double.TryParse(mapParts[3], NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out var dstMax)
                               )
                                return new CommandParserPartString(){InitialString = raw};
                            part.MapSrcMin = srcMin;
                            part.MapSrcMax = srcMax;
                            part.MapDstMin = dstMin;
                            part.MapDstMax = dstMax;
                            break;
                        }
                        case "format":
                        {
                            if (!Enum.TryParse(featureValue, true, out PartFormat format))
                                return new CommandParserPartString(){InitialString = raw};
                            part.PartFormat = format;
                            break;
                        }
                        case "stringformat":
                        {
                            if (!Enum.TryParse(featureValue, true, out StringFormatKind strFormat))
                            {
                                return new CommandParserPartString(){InitialString = raw};
                            }
                            part.StringFormat = strFormat;
                            break;
                        }
                        default:
                            return new CommandParserPartString(){InitialString = raw};
                    }
                }
                // Validaion post processing
                if (part.StringFormat != StringFormatKind.String && part.PartFormat != PartFormat.String)
                    return new CommandParserPartString(){InitialString = raw};
                // The check above rejects a non-default stringformat unless format=String.
                // Checking after the loop makes the order of those two features irrelevant.
                return part;
            }
            catch
            {
            }
            // Reached only when parsing threw, because every path inside the try returns; the
            // catch discards the exception.
            return new CommandParserPartString(){InitialString = raw};
        }

        public ICommandEditorModel ToEditorModel()
        {
            return CommandParserPartSetting2EditorModel.FromCommand(this);
        }
    }
}
