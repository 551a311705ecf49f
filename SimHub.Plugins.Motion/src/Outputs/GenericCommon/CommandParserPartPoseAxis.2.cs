/*
 * Turns one axis of a motion target's sampled state into the bytes of an output command, and
 * converts the same settings to and from a "<Pose:...>" text expression. GetBytes reads the axis
 * value from the context geometry and passes it through reverse, unit conversion, remap and clamp
 * in that order. EncodeValue then writes the result as ASCII text, a float, a double or a
 * fixed-width integer. AsString writes the settings as pipe-separated tokens, and ParsePosePart
 * reads them back, falling back to a literal string part whenever the text does not fit. Property
 * setters skip unchanged values and raise PropertyChanged, plus Description whenever Description
 * reads the changed field.
 */
using SimHub.Plugins.Motion.Contracts;
using SimHub.Plugins.Motion.Geometry;
using SimHub.Plugins.Motion.Models;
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
    /// <summary>
    /// Emits a single axis of one MotionTarget's state as part of an output command.
    /// Supports unit conversion, clamping and generic linear remapping.
    /// </summary>
    public class CommandParserPartPoseAxis : ICommandParserPart, INotifyPropertyChanged
    {
        /// <summary>
        /// NonSerialized on the event's backing field keeps subscribers out of binary serialization
        /// of the part.
        /// </summary>
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        private IGenericProtocolDefinition dfw;
        /// <summary>
        /// The output protocol definition that owns this part.
        /// </summary>
        public IGenericProtocolDefinition Owner
        {
            get { return this.dfw; }
            
            set
            {
                // object.Equals accepts null on either side, so setting or clearing the owner
                // never throws here.
                if (object.Equals(this.dfw, value))
                    return;

                this.dfw = value;
                this.OnPropertyChanged(nameof(this.Owner));
            }
        }


        /// <summary>
        /// Starts at 3, which a parsed part keeps when its expression has no round token;
        /// ParsePosePart only accepts 0 to 10, but the setter itself takes any value.
        /// </summary>
        private int dfx = 3;
        /// <summary>
        /// Number of decimals to round the value to when using the String format.
        /// </summary>
        public int RoundingDigits
        {
            get { return this.dfx; }
            
            set
            {
                if (this.dfx == value)
                    return;

                this.dfx = value;
                this.OnPropertyChanged(nameof(this.RoundingDigits));
            }
        }

        private SimHub.Plugins.Motion.Models.MotionTarget dfy;
        /// <summary>
        /// The moving part whose state is sampled.
        /// </summary>
        public SimHub.Plugins.Motion.Models.MotionTarget Target
        {
            get { return this.dfy; }
            set
            {
                if (this.dfy == value)
                    return;

                this.dfy = value;
                // Description reads Target, so its change is announced as well, ahead of Target's
                // own.
                this.OnPropertyChanged(nameof(this.Description));
                this.OnPropertyChanged(nameof(this.Target));
            }
        }

        private SimHub.Plugins.Motion.Models.MotionAxis dfz;
        /// <summary>
        /// The axis to encode.
        /// </summary>
        public SimHub.Plugins.Motion.Models.MotionAxis Axis
        {
            get { return this.dfz; }
            set
            {
                if (this.dfz == value)
                    return;

                this.dfz = value;
                this.OnPropertyChanged(nameof(this.Description));
                this.OnPropertyChanged(nameof(this.Axis));
            }
        }

        private bool dga;
        /// <summary>
        /// Negates the value before encoding.
        /// </summary>
        public bool ReverseDirection
        {
            get { return this.dga; }
            set
            {
                if (this.dga == value)
                    return;

                this.dga = value;
                this.OnPropertyChanged(nameof(this.Description));
                this.OnPropertyChanged(nameof(this.ReverseDirection));
            }
        }

        private SimHub.Plugins.Motion.Models.UnitKind? dgb;
        /// <summary>
        /// Target unit to convert into before encoding. Null for no conversion.
        /// </summary>
        public SimHub.Plugins.Motion.Models.UnitKind? TargetUnit
        {
            get { return this.dgb; }
            set
            {
                // Nullable.Equals treats two nulls as equal and a null against a value as
                // different, so only a real change raises events.
                if (Nullable.Equals(this.dgb, value))
                    return;

                this.dgb = value;
                this.OnPropertyChanged(nameof(this.Description));
                this.OnPropertyChanged(nameof(this.TargetUnit));
            }
        }

        /// <summary>
        /// GetBytes applies this bound after the remap as well as after unit conversion, so it acts
        /// on the remapped value when a remap is set.
        /// </summary>
        private double? dgc;
        /// <summary>
        /// Lower bound clamp applied after unit conversion, expressed in the target unit.
        /// </summary>
        public double? ClampMin
        {
            get { return this.dgc; }
            set
            {
                if (Nullable.Equals(this.dgc, value))
                    return;

                this.dgc = value;
                this.OnPropertyChanged(nameof(this.Description));
                this.OnPropertyChanged(nameof(this.ClampMin));
            }
        }

        private double? dgd;
        /// <summary>
        /// Upper bound clamp applied after unit conversion, expressed in the target unit.
        /// </summary>
        public double? ClampMax
        {
            get { return this.dgd; }
            set
            {
                if (Nullable.Equals(this.dgd, value))
                    return;

                this.dgd = value;
                // Description only tests ClampMin, so this setter raises just its own change.
                this.OnPropertyChanged(nameof(this.ClampMax));
            }
        }

        private double? dge;
        /// <summary>
        /// Source remap range minimum.
        /// </summary>
        public double? MapSrcMin
        {
            get { return this.dge; }
            set
            {
                if (Nullable.Equals(this.dge, value))
                    return;

                // Description reports "mapped" from MapSrcMin alone, so only this remap bound also
                // announces Description.
                this.dge = value;
                this.OnPropertyChanged(nameof(this.Description));
                this.OnPropertyChanged(nameof(this.MapSrcMin));
            }
        }

        private double? dgf;
        /// <summary>
        /// Source remap range maximum.
        /// </summary>
        public double? MapSrcMax
        {
            get { return this.dgf; }
            set
            {
                if (Nullable.Equals(this.dgf, value))
                    return;

                this.dgf = value;
                this.OnPropertyChanged(nameof(this.MapSrcMax));
            }
        }

        private double? dgg;
        /// <summary>
        /// Destination remap range minimum.
        /// </summary>
        public double? MapDstMin
        {
            get { return this.dgg; }
            set
            {
                if (Nullable.Equals(this.dgg, value))
                    return;

                this.dgg = value;
                this.OnPropertyChanged(nameof(this.MapDstMin));
            }
        }

        private double? dgh;
        /// <summary>
        /// Destination remap range maximum.
        /// </summary>
        public double? MapDstMax
        {
            get { return this.dgh; }
            set
            {
                if (Nullable.Equals(this.dgh, value))
                    return;

                this.dgh = value;
                this.OnPropertyChanged(nameof(this.MapDstMax));
            }
        }

        /// <summary>
        /// Float is the format a new part has until a format token or setter changes it.
        /// </summary>
        private PartFormat dgi = PartFormat.Float;
        /// <summary>
        /// Numeric encoding of the value.
        /// </summary>
        public PartFormat PartFormat
        {
            get { return this.dgi; }
            set
            {
                if (this.dgi == value)
                    return;

                this.dgi = value;
                this.OnPropertyChanged(nameof(this.Description));
                this.OnPropertyChanged(nameof(this.PartFormat));
            }
        }

        private StringFormatKind dgj;
        /// <summary>
        /// Formatting applied when PartFormat = String.
        /// </summary>
        public StringFormatKind StringFormat
        {
            get { return this.dgj; }
            set
            {
                if (this.dgj == value)
                    return;

                this.dgj = value;
                this.OnPropertyChanged(nameof(this.StringFormat));
            }
        }

        /// <summary>
        /// Human readable summary of this part.
        /// </summary>
        public string Description
        {
            get
            {
                // The Primary target is left out of the label, giving "<axis label> → Float";
                // other targets add their name in parentheses before the arrow.
                string head = this.Target != MotionTarget.Primary
                    ? string.Format("{0} ({1}) → {2}", MotionAxisExtensions.GetLabel(this.Axis), this.Target, this.PartFormat)
                    : string.Format("{0} → {1}", MotionAxisExtensions.GetLabel(this.Axis), this.PartFormat);

                // Suffixes follow a fixed order, e.g. a reversed part with a unit and a clamp
                // reads "… → Int16, reversed, unit=…, clamped".
                return head
                    + (this.ReverseDirection ? ", reversed" : "")
                    + (this.TargetUnit.HasValue ? string.Format(", unit={0}", this.TargetUnit) : "")
                    + (this.MapSrcMin.HasValue ? ", mapped" : "")
                    + (this.ClampMin.HasValue ? ", clamped" : "");
            }
        }

        /// <summary>
        /// Gets the bytes encoding the sampled axis value after the configured transforms.
        /// </summary>
        /// <param name="definition">The output protocol definition owning this part.</param>
        /// <param name="ctx">The emission context providing the current geometry.</param>
        /// <returns>Zero or more bytes for this part.</returns>
        public IEnumerable<byte> GetBytes(IGenericProtocolDefinition definition, ProtcolContext ctx)
        {
            // Each ?. link yields null when the geometry, the target lookup or its motion state is
            // null, and ?? turns that into 0.0, so a part still encodes a value when no state is
            // available.
            double value = ctx.Geometry?.GetTarget(this.Target)?.MotionState?.GetAxis(this.Axis) ?? 0.0;

            // Negating first means unit conversion, remap source range and clamps all see the
            // reversed value.
            if (this.ReverseDirection)
                value = -value;

            // Converts from the unit kind that GetUnitKind reports for this axis into TargetUnit;
            // with no TargetUnit the value stays in the axis's own unit.
            if (this.TargetUnit != null)
                value = UnitConversion.Convert(value, SimHub.Plugins.Motion.Models.MotionAxisExtensions.GetUnitKind(this.Axis), this.TargetUnit.Value);

            // The remap runs only when all four bounds are set, matching what AsString writes.
            if (this.MapSrcMin != null && this.MapSrcMax != null && this.MapDstMin != null && this.MapDstMax != null)
                value = value.Map(this.MapSrcMin.Value, this.MapSrcMax.Value, this.MapDstMin.Value, this.MapDstMax.Value);

            // Clamping runs last, so bounds act on the converted and remapped value. If ClampMin
            // exceeds ClampMax, the Min step wins: min 5, max 2, value 3 gives Max(5,3)=5, then
            // Min(2,5)=2.
            if (this.ClampMin != null)
                value = Math.Max(this.ClampMin.Value, value);

            if (this.ClampMax != null)
                value = Math.Min(this.ClampMax.Value, value);

            return this.EncodeValue(value);
        }

        private IEnumerable<byte> EncodeValue(double value)
        {
            // A PartFormat with no case below falls to default and contributes no bytes.
            switch (this.PartFormat)
            {
                case PartFormat.String:
                {
                    string s = FormatString(value);
                    // The invariant formatting only produces digits, '.', '-' and '+', all of
                    // which ASCII encodes one byte each.
                    return Encoding.ASCII.GetBytes(s);
                }
                
                case PartFormat.Float:
                {
                    // Narrowed to single precision; BitConverter gives host byte order, so
                    // reversing on a big-endian host makes the output little-endian on every host.
                    var bytes = BitConverter.GetBytes((float)value);
                    return !BitConverter.IsLittleEndian ? bytes.Reverse() : bytes;
                }
                
                case PartFormat.Double:
                {
                    // Same host-order handling as Float, giving the eight little-endian bytes of
                    // the double.
                    var bytes = BitConverter.GetBytes(value);
                    return !BitConverter.IsLittleEndian ? bytes.Reverse() : bytes;
                }
                
                case PartFormat.Uint8:
                    // The cast truncates toward zero for values in range, e.g. 200.9 becomes 200.
                    return new[] { (byte)value };
                
                case PartFormat.UInt16:
                    // EncodeUInt writes the most significant byte first, so 1000 (0x03E8) gives
                    // 0x03, 0xE8: big-endian, unlike Float and Double.
                    return EncodeUInt((uint)value, 2);
                
                case PartFormat.UInt24:
                    // Three bytes keep only the low 24 bits, e.g. 0x01234567 gives 0x23, 0x45,
                    // 0x67.
                    return EncodeUInt((uint)value, 3);
                
                case PartFormat.UInt32:
                    return EncodeUInt((uint)value, 4);
                
                case PartFormat.Int8:
                    // Going through sbyte keeps the two's-complement pattern, so -1 is sent as
                    // 0xFF.
                    return new[] { (byte)(sbyte)value };
                
                case PartFormat.Int16:
                    // EncodeInt masks to the width and writes two's complement big-endian, so -2
                    // gives 0xFF, 0xFE.
                    return EncodeInt((int)value, 2);
                
                case PartFormat.Int24:
                    return EncodeInt((int)value, 3);
                
                case PartFormat.Int32:
                    return EncodeInt((int)value, 4);
                
                default:
                    return Array.Empty<byte>();
            }
        }

        private string FormatString(double value)
        {
            int digits = this.RoundingDigits;
            // The pattern is "0." plus one '#' per digit: with 3 digits, 1.23456 gives "1.235" and
            // 2.0 gives "2", since the point is dropped when no fraction digits remain. Invariant
            // culture keeps '.' as separator on any machine locale.
            string baseStr = value.ToString("0." + new string('#', digits), CultureInfo.InvariantCulture);

            switch (this.StringFormat)
            {
                case StringFormatKind.String:
                    return baseStr;

                // Zero counts as non-negative, so it is written "+0"; 1.5 becomes "+1.5".
                case StringFormatKind.AlwaysSignedString:
                    // include leading '+' for non-negative numbers; '-' is implicit
                    return (value >= 0.0 ? "+" : "") + baseStr;
                default:
                    return baseStr;
            }
        }

        private IEnumerable<byte> EncodeUInt(uint value, int bytes)
        {
            // Counting i down from bytes-1 emits the highest byte first; for 4 bytes the largest
            // shift is 24.
            for (int i = bytes - 1; i >= 0; i--)
            {
                yield return (byte)((value >> (8 * i)) & 0xFF);
            }
        }

        private IEnumerable<byte> EncodeInt(int value, int bytes)
        {
            // The mask keeps the low bytes*8 bits. For 4 bytes, -1 is used because C# takes an int
            // shift count modulo 32, so 1 << 32 would equal 1 and leave a mask of 0.
            int mask = bytes >= 4 ? -1 : (1 << (bytes * 8)) - 1;
            // E.g. value -2 with 3 bytes: mask 0xFFFFFF, -2 & mask is 0xFFFFFE, emitted as 0xFF,
            // 0xFF, 0xFE.
            uint unsignedValue = (uint)(value & mask);

            for (int i = bytes - 1; i >= 0; i--)
            {
                yield return (byte)((unsignedValue >> (8 * i)) & 0xFF);
            }
        }

        /// <summary>
        /// Builds the expression string representation of this part.
        /// </summary>
        /// <returns>The expression string.</returns>
        public string AsString()
        {
            StringBuilder sb = new StringBuilder();

            // The result has the form "<Pose:header|tokens>", e.g. a reversed Primary Pitch part
            // in Int16 gives "<Pose:Pitch|rev|format=Int16>".
            sb.Append("<Pose:");

            // Primary writes the two-part header, which ParsePosePart reads back as Primary; any
            // other target writes Target:Axis.
            if (this.Target == MotionTarget.Primary)
            {
                sb.Append(this.Axis.ToString());
            }
            else
            {
                sb.Append(this.Target.ToString());
                sb.Append(":");
                sb.Append(this.Axis.ToString());
            }

            if (this.ReverseDirection)
                sb.Append("|rev");

            // The unit is written by enum name, which ParsePosePart reads with a case-insensitive
            // enum parse.
            if (this.TargetUnit != null)
                sb.Append("|convert=").Append(this.TargetUnit.Value.ToString());

            // A clamp with one bound writes the other as infinity, which clamps nothing, so the
            // parser reads back the clamp that GetBytes applies.
            if (this.ClampMin != null || this.ClampMax != null)
                sb.Append("|clamp=").Append((this.ClampMin ?? double.NegativeInfinity).ToString(CultureInfo.InvariantCulture)).Append(",").Append((this.ClampMax ?? double.PositiveInfinity).ToString(CultureInfo.InvariantCulture));

            // The same four-bound condition as GetBytes, so a partly set remap is not written and
            // comes back unset after parsing.
            if (this.MapSrcMin != null && this.MapSrcMax != null && this.MapDstMin != null && this.MapDstMax != null)
                sb.Append("|map=").Append(this.MapSrcMin.Value.ToString(CultureInfo.InvariantCulture)).Append(",").Append(this.MapSrcMax.Value.ToString(CultureInfo.InvariantCulture)).Append(",")
                    .Append(this.MapDstMin.Value.ToString(CultureInfo.InvariantCulture)).Append(",").Append(this.MapDstMax.Value.ToString(CultureInfo.InvariantCulture));

            // The format is always written, so a reparsed part does not depend on the Float
            // default.
            sb.Append("|format=").Append(this.PartFormat.ToString());

            // Rounding and string formatting only affect String output, so they are only written
            // for it; stringformat is left out when it is String.
            if (this.PartFormat == PartFormat.String)
            {
                if (this.StringFormat != StringFormatKind.String)
                    sb.Append("|stringformat=").Append(this.StringFormat.ToString());

                sb.Append("|round=").Append(this.RoundingDigits);
            }

            sb.Append(">");

            return sb.ToString();
        }

        public static ICommandParserPart ParsePosePart(string expr)
        {
            // Every fallback part carries the expression with its angle brackets restored, e.g.
            // "Pose:Foo" becomes the literal "<Pose:Foo>", so unparseable text is still sent as
            // written.
            string initial = "<" + expr + ">";

            try
            {
                // The first token is the header; each later token is an option.
                string[] tokens = expr.Split(new char[] { '|' });

                if (tokens.Length == 0)
                {
                    return new CommandParserPartString()
                    { InitialString = initial, };
                }

                // The header splits on ':', and its first piece must be "Pose", compared
                // case-insensitively.
                string[] header = tokens[0].Split(new char[] { ':' });

                if (!header[0].Equals("Pose", StringComparison.InvariantCultureIgnoreCase))
                {
                    return new CommandParserPartString()
                    { InitialString = initial, };
                }

                // Primary is the target kept by the two-part header form.
                MotionTarget target = MotionTarget.Primary;
                MotionAxis axis;

                if (header.Length == 2)
                {
                    // backwards-compat: <Pose:Pitch|...>
                    if (!Enum.TryParse<MotionAxis>(header[1], true, out axis))
                    {
                        return new CommandParserPartString()
                        { InitialString = initial, };
                    }
                }
                else if (header.Length == 3)
                {
                    // new form: <Pose:Target:Axis|...>
                    if (!Enum.TryParse<MotionTarget>(header[1], true, out target))
                    {
                        return new CommandParserPartString()
                        { InitialString = initial, };
                    }

                    if (!Enum.TryParse<MotionAxis>(header[2], true, out axis))
                    {
                        return new CommandParserPartString()
                        { InitialString = initial, };
                    }
                }
                else
                {
                    return new CommandParserPartString()
                    { InitialString = initial, };
                }

                // Initializing through the setters raises PropertyChanged, but no handler is
                // attached yet.
                CommandParserPartPoseAxis part = new CommandParserPartPoseAxis()
                {
                    Target = target,
                    Axis = axis,
                };

                // Options apply in order, so a repeated key such as two format tokens leaves the
                // later value.
                for (int i = 1; i < tokens.Length; i++)
                {
                    // Trimming allows spaces around tokens; empty tokens from "||" or a trailing
                    // '|' are skipped.
                    string t = tokens[i].Trim();

                    if (string.IsNullOrEmpty(t))
                        continue;

                    if (t.Equals("rev", StringComparison.InvariantCultureIgnoreCase))
                    {
                        part.ReverseDirection = true;
                        continue;
                    }

                    // An option other than "rev" needs exactly one '=', so "map=1=2" or a bare
                    // word rejects the whole expression.
                    string[] kv = t.Split(new char[] { '=' });
                    if (kv.Length != 2)
                    {
                        return new CommandParserPartString()
                        { InitialString = initial, };
                    }

                    // Keys are lowercased so matching ignores case; values are only trimmed and
                    // parsed per key.
                    string key = kv[0].Trim().ToLowerInvariant();
                    string val = kv[1].Trim();

                    switch (key)
                    {
                        case "round":
                        {
                            // Digits outside 0 to 10, or non-numeric text, reject the expression
                            // rather than being clamped.
                            if (int.TryParse(val, out int d) && d >= 0 && d <= 10)
                            {
                                part.RoundingDigits = d;
                            }
                            else
                            {
                                return new CommandParserPartString()
                                { InitialString = initial, };
                            }
                            break;
                        }

                        case "convert":
                        {
                            // Enum.TryParse with ignoreCase lets "convert=" match the unit name in
                            // any case.
                            if (Enum.TryParse<UnitKind>(val, true, out var u))
                            {
                                part.TargetUnit = u;
                            }
                            else
                            {
                                return new CommandParserPartString()
                                { InitialString = initial, };
                            }
                            break;
                        }

                        case "clamp":
                        {
                            // Both bounds are required. Invariant culture reads the "Infinity" and
                            // "-Infinity" that AsString writes for a missing bound, so that bound
                            // comes back infinite rather than null.
                            string[] parts = val.Split(new char[] { ',' });
                            if (parts.Length == 2
                                && double.TryParse(parts[0], NumberStyles.Float, CultureInfo.InvariantCulture, out double cmin)
                                && double.TryParse(parts[1], NumberStyles.Float, CultureInfo.InvariantCulture, out double cmax))
                            {
                                part.ClampMin = cmin;
                                part.ClampMax = cmax;
                            }
                            else
                            {
                                return new CommandParserPartString()
                                { InitialString = initial, };
                            }
                            break;
                        }

                        case "map":
                        {
                            string[] parts = val.Split(new char[] { ',' });
                            // Values are read in the order AsString writes them: source min,
                            // source max, destination min, destination max.
                            if (parts.Length == 4
                                && double.TryParse(parts[0], NumberStyles.Float, CultureInfo.InvariantCulture, out double s0)
                                && double.TryParse(parts[1], NumberStyles.Float, CultureInfo.InvariantCulture, out double s1)
                                && double.TryParse(parts[2], NumberStyles.Float, CultureInfo.InvariantCulture, out double d0)
                                && double.TryParse(parts[3], NumberStyles.Float, CultureInfo.InvariantCulture, out double d1))
                            {
                                part.MapSrcMin = s0;
                                part.MapSrcMax = s1;
                                part.MapDstMin = d0;
                                part.MapDstMax = d1;
                            }
                            else
                            {
                                return new CommandParserPartString()
                                { InitialString = initial, };
                            }
                            break;
                        }

                        case "format":
                        {
                            if (Enum.TryParse<PartFormat>(val, true, out var f))
                            {
                                part.PartFormat = f;
                            }
                            else
                            {
                                return new CommandParserPartString()
                                { InitialString = initial, };
                            }
                            break;
                        }

                        case "stringformat":
                        {
                            if (Enum.TryParse<StringFormatKind>(val, true, out var sf))
                            {
                                part.StringFormat = sf;
                            }
                            else
                            {
                                return new CommandParserPartString()
                                { InitialString = initial, };
                            }
                            break;
                        }

                        default:
                            // An unknown key rejects the whole expression instead of being
                            // ignored.
                            return new CommandParserPartString()
                            { InitialString = initial, };
                    }
                }

                // Checked after all options, so the order of format and stringformat tokens does
                // not matter; a stringformat other than String is only accepted together with
                // format=String.
                if (part.StringFormat != StringFormatKind.String && part.PartFormat != PartFormat.String)
                {
                    return new CommandParserPartString()
                    { InitialString = initial, };
                }

                return part;
            }
            catch
            {
                // Any exception while parsing, including a null expr making Split throw, gives the
                // same literal fallback as a failed check.
                return new CommandParserPartString()
                { InitialString = initial };
            }
        }

        public ICommandEditorModel ToEditorModel()
        {
            // The editor model is built by the editor class's factory from this part's current
            // settings.
            return CommandParserPartPoseAxisEditorModel.FromCommandParserPartPoseAxis(this);
        }

        protected void OnPropertyChanged(string propertyName)
        {
            // Copying the handler to a local means a handler removed on another thread between the
            // null check and the call cannot cause a null invocation.
            PropertyChangedEventHandler handler = this.PropertyChanged;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
