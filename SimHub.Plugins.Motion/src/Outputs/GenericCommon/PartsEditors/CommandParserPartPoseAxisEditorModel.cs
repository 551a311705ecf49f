/*
 * Backs the editor for a pose axis output part. WPF bindings read and write its properties, and
 * each setter ignores an unchanged value and otherwise raises PropertyChanged for itself and for
 * the derived values it affects, mostly Description. ToCommandParserPart turns the current
 * settings into a new CommandParserPartPoseAxis, writing optional settings as null when their
 * toggle is off. FromCommandParserPartPoseAxis does the reverse and rebuilds each toggle from
 * which values the part carries. The constructor and the Axis setter keep ConvertTo within the
 * units the current axis offers.
 */
#region
using SimHub.Plugins.Motion.Models;
using SimHub.Plugins.Motion.Outputs.GenericCommon.Parts.Enums;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Controls;

using WelraLix;
#endregion

namespace SimHub.Plugins.Motion.Outputs.GenericCommon.PartsEditors
{
    public class CommandParserPartPoseAxisEditorModel : ICommandEditorModel, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Owner is passed through unchanged into every part built here; the static Equals uses the
        /// definition's own equality, so assigning an equal instance raises no notification.
        /// </summary>
        private IGenericProtocolDefinition owner;
        public IGenericProtocolDefinition Owner
        {
            get => owner;
            set
            {
                if (Equals(owner, value)) { return; }
                owner = value;
                OnPropertyChanged(nameof(Description));
                OnPropertyChanged(nameof(Owner));
            }
        }
        public virtual string DisplayName => "Pose axis output (Legacy format)";
        /// <summary>
        /// Built anew on each read by turning the current settings into a part and asking it for
        /// its text, which is why nearly every setter also notifies Description.
        /// </summary>
        public virtual string Description => ToCommandParserPart().Description;
        /// <summary>
        /// Creates a new editor control on every read, bound back to this model.
        /// </summary>
        public virtual Control EditControl => new CommandParserPartPoseAxisEditorUI { EditorModel = this };
        /// <summary>
        /// False here, which keeps the editor control's byte preview idle; the custom format
        /// subclass returns true.
        /// </summary>
        public virtual bool SupportsCustomEndianness => false;

        /// <summary>
        /// Endianness is kept on the model but never copied into the part built in this class; only
        /// the custom format subclass passes it on.
        /// </summary>
        private Endianness endianness = Endianness.BigEndian;
        public Endianness Endianness
        {
            get => endianness;
            set
            {
                if (endianness == value) { return; }
                endianness = value;
                OnPropertyChanged(nameof(Endianness));
            }
        }
        private MotionTarget target;
        private MotionAxis axis;
        /// <summary>
        /// RoundingDigits starts at 3, the same value ToCommandParserPart writes for parts that are
        /// not string formatted.
        /// </summary>
        private int roundingDigits = 3;
        private UnitKind convertTo;
        /// <summary>
        /// The clamp and map bounds start at -1000 and 1000, and FromCommandParserPartPoseAxis
        /// resets them to these values when a loaded part has no clamp or map.
        /// </summary>
        private double clampMin = -1000;
        private double clampMax = 1000;
        private double mapSrcMin = -1000;
        private double mapSrcMax = 1000;
        private double mapDstMin = -1000;
        private double mapDstMax = 1000;
        private bool reverseDirection, clamp, mapValue;
        private PartFormat partFormat = PartFormat.Float;
        private StringFormatKind stringFormat = StringFormatKind.String;
        /// <summary>
        /// Runs the unit check once so that ConvertTo, which starts at the enum default, is
        /// replaced by the default axis's own unit if that axis does not offer it.
        /// </summary>
        public CommandParserPartPoseAxisEditorModel()
        {
            OnAxisChanged();
        }
        public MotionTarget Target
        {
            get => target;
            set
            {
                if (target == value) { return; }
                target = value;
                OnPropertyChanged(nameof(Description));
                OnPropertyChanged(nameof(Target));
            }
        }
        public MotionAxis Axis
        {
            get => axis;
            set
            {
                if (axis == value) { return; }
                axis = value;
                OnPropertyChanged(nameof(Description));
                OnPropertyChanged(nameof(PositiveLabel));
                OnPropertyChanged(nameof(NegativeLabel));
                OnPropertyChanged(nameof(NormalDirectionLabel));
                OnPropertyChanged(nameof(ReversedDirectionLabel));
                // AvailableConversions is announced before OnAxisChanged so the bound list already
                // holds the new axis's units when ConvertTo may be replaced by that axis's default
                // unit.
                OnPropertyChanged(nameof(AvailableConversions));
                OnAxisChanged();
                OnPropertyChanged(nameof(Axis));
            }
        }

        /// <summary>
        /// Resets ConvertTo to the axis's default unit only when the current choice is not among
        /// the units the axis supports; a choice that is still valid survives an axis change.
        /// </summary>
        public void OnAxisChanged()
        {            
            if (!AvailableConversions.Contains(ConvertTo))
            {
                ConvertTo = Axis.GetUnitKind();
            }
        }
        public int RoundingDigits
        {
            get => roundingDigits;
            set
            {
                if (roundingDigits == value) { return; }
                roundingDigits = value;
                OnPropertyChanged(nameof(Description));
                OnPropertyChanged(nameof(RoundingDigits));
            }
        }
        /// <summary>
        /// Without reversal the positive side takes the axis's second direction label; reversing
        /// swaps the two, and NegativeLabel mirrors this, so both are notified by the
        /// ReverseDirection setter.
        /// </summary>
        public string PositiveLabel
        {
            get
            {
                if (!ReverseDirection) return Axis.GetDirectionLabel2();
                return Axis.GetDirectionLabel1();
            }
        }
        public string NegativeLabel
        {
            get
            {
                if (!ReverseDirection) return Axis.GetDirectionLabel1();
                return Axis.GetDirectionLabel2();
            }
        }
        /// <summary>
        /// Two-line texts for both direction choices, independent of ReverseDirection, so only an
        /// axis change refreshes them.
        /// </summary>
        public string NormalDirectionLabel => $"Negative : {Axis.GetDirectionLabel1()} \r\nPositive : {Axis.GetDirectionLabel2()}";
        public string ReversedDirectionLabel => $"Negative : {Axis.GetDirectionLabel2()} \r\nPositive : {Axis.GetDirectionLabel1()}";
        public UnitKind ConvertTo
        {
            get => convertTo;
            set
            {
                if (convertTo == value) { return; }
                convertTo = value;
                OnPropertyChanged(nameof(Description));
                OnPropertyChanged(nameof(ConvertTo));
            }
        }
        /// <summary>
        /// None is left out because it is the value ToCommandParserPart writes for non-string
        /// formats, not a choice for the user.
        /// </summary>
        public IEnumerable<KeyValuePair<System.Enum, string>> AvailableStringFormats => EnumToCollectionConverter.GetEnumValues(typeof(StringFormatKind)).Where(i => (StringFormatKind)i.Key != StringFormatKind.None);
        /// <summary>
        /// Only axes that allow controller output are offered, each paired with its label.
        /// </summary>
        public IEnumerable<KeyValuePair<MotionAxis, string>> AvailableAxis => MotionAxisExtensions.GetAllAxes().Where(i => i.AllowedAsControllerOutput()).Select(i => new KeyValuePair<MotionAxis, string>(i, i.GetLabel()));
        /// <summary>
        /// A new list per read, computed from the current axis.
        /// </summary>
        public IList<UnitKind> AvailableConversions => Axis.GetAvailableUnits().ToList();
        public bool ReverseDirection
        {
            get => reverseDirection;
            set
            {
                if (reverseDirection == value) { return; }
                reverseDirection = value;
                OnPropertyChanged(nameof(Description));
                OnPropertyChanged(nameof(PositiveLabel));
                OnPropertyChanged(nameof(NegativeLabel));
                OnPropertyChanged(nameof(ReverseDirection));
            }
        }
        public bool Clamp
        {
            get => clamp;
            set
            {
                if (clamp == value) { return; }
                clamp = value;
                OnPropertyChanged(nameof(Description));
                OnPropertyChanged(nameof(Clamp));
            }
        }
        public double ClampMin
        {
            get => clampMin;
            set
            {
                if (clampMin == value) { return; }
                clampMin = value;
                OnPropertyChanged(nameof(Description));
                OnPropertyChanged(nameof(ClampMin));
            }
        }
        public double ClampMax
        {
            get => clampMax;
            set
            {
                if (clampMax == value) { return; }
                clampMax = value;
                OnPropertyChanged(nameof(Description));
                OnPropertyChanged(nameof(ClampMax));
            }
        }
        public bool MapValue
        {
            get => mapValue;
            set
            {
                if (mapValue == value) { return; }
                mapValue = value;
                OnPropertyChanged(nameof(Description));
                OnPropertyChanged(nameof(MapValue));
            }
        }
        public double MapSrcMin
        {
            get => mapSrcMin;
            set
            {
                if (mapSrcMin == value) { return; }
                mapSrcMin = value;
                OnPropertyChanged(nameof(Description));
                OnPropertyChanged(nameof(MapSrcMin));
            }
        }
        public double MapSrcMax
        {
            get => mapSrcMax;
            set
            {
                if (mapSrcMax == value) { return; }
                mapSrcMax = value;
                OnPropertyChanged(nameof(Description));
                OnPropertyChanged(nameof(MapSrcMax));
            }
        }
        public double MapDstMin
        {
            get => mapDstMin;
            set
            {
                if (mapDstMin == value) { return; }
                mapDstMin = value;
                OnPropertyChanged(nameof(Description));
                OnPropertyChanged(nameof(MapDstMin));
            }
        }
        public double MapDstMax
        {
            get => mapDstMax;
            set
            {
                if (mapDstMax == value) { return; }
                mapDstMax = value;
                OnPropertyChanged(nameof(Description));
                OnPropertyChanged(nameof(MapDstMax));
            }
        }
        public PartFormat PartFormat
        {
            get => partFormat;
            set
            {
                if (partFormat == value) { return; }
                partFormat = value;
                OnPropertyChanged(nameof(Description));
                OnPropertyChanged(nameof(IsString));
                OnPropertyChanged(nameof(PartFormat));
            }
        }
        /// <summary>
        /// Derived from PartFormat, so the PartFormat setter notifies it.
        /// </summary>
        public bool IsString => PartFormat == PartFormat.String;
        public StringFormatKind StringFormat
        {
            get => stringFormat;
            set
            {
                if (stringFormat == value) { return; }
                stringFormat = value;
                OnPropertyChanged(nameof(Description));
                OnPropertyChanged(nameof(StringFormat));
            }
        }
        /// <summary>
        /// Builds a fresh part on each call; the model keeps no reference to it.
        /// </summary>
        public virtual ICommandParserPart ToCommandParserPart()
        {
            var part = new CommandParserPartPoseAxis
            {
                Target = Target,
                Axis = Axis,
                ReverseDirection = ReverseDirection,
                PartFormat = PartFormat,
                Owner = Owner
            };
            // TargetUnit is set only when the chosen unit differs from the axis's default;
            // choosing the default stores null, which FromCommandParserPartPoseAxis reads back as
            // that default.
            var defaultUnitKind = Axis.GetUnitKind();
            if (ConvertTo != defaultUnitKind)
            {
                part.TargetUnit = ConvertTo;
            }
            else
            {
                part.TargetUnit = null;
            }
            // With Clamp off both bounds become null, so edited ClampMin and ClampMax values are
            // not kept in the part.
            if (Clamp)
            {
                part.ClampMin = ClampMin;
                part.ClampMax = ClampMax;
            }
            else
            {
                part.ClampMin = null;
                part.ClampMax = null;
            }
            // Mapping is all or nothing: either all four bounds are written or all four are null,
            // matching the check that reads them back.
            if (MapValue)
            {
                part.MapSrcMin = MapSrcMin;
                part.MapSrcMax = MapSrcMax;
                part.MapDstMin = MapDstMin;
                part.MapDstMax = MapDstMax;
            }
            else
            {
                part.MapSrcMin = null;
                part.MapSrcMax = null;
                part.MapDstMin = null;
                part.MapDstMax = null;
            }
            // Non-string formats get StringFormatKind.None and a fixed rounding of 3, so the
            // string-only settings on the model never reach them.
            if (PartFormat == PartFormat.String)
            {
                part.StringFormat = StringFormat;
            }
            else
            {
                part.StringFormat = StringFormatKind.None;
            }
            if (PartFormat == PartFormat.String)
            {
                part.RoundingDigits = RoundingDigits;
            }
            else
            {
                part.RoundingDigits = 3;
            }
            return part;
        }
        /// <summary>
        /// The object initializer runs setters in order, and ConvertTo is assigned only after Axis
        /// below because the Axis setter may reset ConvertTo to the axis default.
        /// </summary>
        public static CommandParserPartPoseAxisEditorModel FromCommandParserPartPoseAxis(CommandParserPartPoseAxis part)
        {
            var model = new CommandParserPartPoseAxisEditorModel
            {
                Target = part.Target,
                Axis = part.Axis,
                ReverseDirection = part.ReverseDirection,
                PartFormat = part.PartFormat,
                Owner = part.Owner
            };
            var defaultUnitKind = part.Axis.GetUnitKind();
            // A null TargetUnit means the axis default unit, so a part saved with the default unit
            // shows that unit again in ConvertTo.
            model.ConvertTo = part.TargetUnit ?? defaultUnitKind;
            // Clamping counts as on only when both bounds are present; a part with ClampMin 0 and
            // ClampMax null loads with Clamp off and bounds reset to -1000 and 1000.
            model.Clamp = part.ClampMin.HasValue && part.ClampMax.HasValue;
            if (model.Clamp)
            {
                model.ClampMin = part.ClampMin.Value;
                model.ClampMax = part.ClampMax.Value;
            }
            else
            {
                model.ClampMin = -1000;
                model.ClampMax = 1000;
            }
            // Mapping needs all four bounds; any missing one turns it off and resets every map
            // bound to its default.
            model.MapValue = part.MapSrcMin.HasValue && part.MapSrcMax.HasValue && part.MapDstMin.HasValue && part.MapDstMax.HasValue;
            if (model.MapValue)
            {
                model.MapSrcMin = part.MapSrcMin.Value;
                model.MapSrcMax = part.MapSrcMax.Value;
                model.MapDstMin = part.MapDstMin.Value;
                model.MapDstMax = part.MapDstMax.Value;
            }
            else
            {
                model.MapSrcMin = -1000;
                model.MapSrcMax = 1000;
                model.MapDstMin = -1000;
                model.MapDstMax = 1000;
            }
            // Copied whatever the format; for non-string parts this is the 3 that
            // ToCommandParserPart wrote.
            model.RoundingDigits = part.RoundingDigits;
            // Non-string parts carry None, so StringFormat falls back to String, the field's
            // default, keeping a valid choice for when the format is switched to String.
            if (part.PartFormat == PartFormat.String)
            {
                model.StringFormat = part.StringFormat;
            }
            else
            {
                model.StringFormat = StringFormatKind.String;
            }
            return model;
        }
    }
}
