/*
 * Holds the editable state for a part that writes a named setting as a number or as a string, and
 * converts between that state and a CommandParserPartSettingV2. FromCommand loads an existing part
 * into a new model, the UI edits the properties, and ToCommandParserPart builds a new part from
 * the current values. The part keeps clamp and map bounds as nullable values, while the model
 * keeps them as plain doubles with on/off flags so the last edited range survives when a flag is
 * turned off. Every setter raises Description as well as its own name, because Description is
 * built from a freshly generated part.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Controls;
using PropertyChanged;
using WelraLix;

namespace SimHub.Plugins.Motion.Outputs.GenericCommon.PartsEditors
{
    public class CommandParserPartSetting2EditorModel : ICommandEditorModel, INotifyPropertyChanged
    {
        /// <summary>
        /// These defaults apply to a new model, and FromCommand writes the same -1000/1000 ranges
        /// back when a part has no clamp or map bounds.
        /// </summary>
        int backingField_RoundingDigits = 3;
        bool backingField_Clamp;
        double backingField_ClampMin = -1000;
        double backingField_ClampMax = 1000;
        bool backingField_MapValue;
        double backingField_MapSrcMin = -1000;
        double backingField_MapSrcMax = 1000;
        double backingField_MapDstMin = -1000;
        double backingField_MapDstMax = 1000;
        Parts.Enums.PartFormat backingField_PartFormat = Parts.Enums.PartFormat.Float;
        Parts.Enums.StringFormatKind backingField_StringFormat = Parts.Enums.StringFormatKind.String;
        IGenericProtocolDefinition backingField_Owner;
        string backingField_SettingName;
        Endianness backingField_Endianness = Endianness.BigEndian;

        public event PropertyChangedEventHandler PropertyChanged;

        public CommandParserPartSetting2EditorModel()
        {
        }

        /// <summary>
        /// Each setter returns early when the value is unchanged, so setting a value to itself
        /// raises no events; otherwise it stores the value and then raises Description before its
        /// own name.
        /// </summary>
        public int RoundingDigits { get => backingField_RoundingDigits; set { if (backingField_RoundingDigits == value) return; backingField_RoundingDigits = value; OnPropertyChanged(nameof(Description)); OnPropertyChanged(nameof(RoundingDigits)); } }

        /// <summary>
        /// None is left out because ToCommandParserPart writes None only for non-string formats, so
        /// the user never picks it directly.
        /// </summary>
        public IEnumerable<KeyValuePair<System.Enum, string>> AvailableStringFormats => EnumToCollectionConverter.GetEnumValues(typeof(Parts.Enums.StringFormatKind)).Where(i => (Parts.Enums.StringFormatKind)i.Key != Parts.Enums.StringFormatKind.None);

        /// <summary>
        /// Owner is passed into the generated part, and the part's description may depend on it, so
        /// a change also raises Description.
        /// </summary>
        public IGenericProtocolDefinition Owner
        {
            get => backingField_Owner;
            set
            {
                if (Equals(backingField_Owner, value))
                    return;
                backingField_Owner = value;
                OnPropertyChanged(nameof(Description));
                OnPropertyChanged(nameof(Owner));
            }
        }

        public string DisplayName => "Setting numeric output";

        /// <summary>
        /// Each read builds a new part through ToCommandParserPart and asks it for its text, so the
        /// description always reflects every current field.
        /// </summary>
        public string Description => ToCommandParserPart().Description;

        /// <summary>
        /// A new editor control is created on each read and bound to this model, so all such
        /// controls share and edit the same state.
        /// </summary>
        public System.Windows.Controls.Control EditControl => new CommandParserPartSetting2EditorUI()
        {
            EditorModel = this
        };

        public bool Clamp { get => backingField_Clamp; set { if (backingField_Clamp == value) return; backingField_Clamp = value; OnPropertyChanged(nameof(Description)); OnPropertyChanged(nameof(Clamp)); } }
        public double ClampMin { get => backingField_ClampMin; set { if (backingField_ClampMin == value) return; backingField_ClampMin = value; OnPropertyChanged(nameof(Description)); OnPropertyChanged(nameof(ClampMin)); } }
        public double ClampMax { get => backingField_ClampMax; set { if (backingField_ClampMax == value) return; backingField_ClampMax = value; OnPropertyChanged(nameof(Description)); OnPropertyChanged(nameof(ClampMax)); } }
        public bool MapValue { get => backingField_MapValue; set { if (backingField_MapValue == value) return; backingField_MapValue = value; OnPropertyChanged(nameof(Description)); OnPropertyChanged(nameof(MapValue)); } }
        public double MapSrcMin { get => backingField_MapSrcMin; set { if (backingField_MapSrcMin == value) return; backingField_MapSrcMin = value; OnPropertyChanged(nameof(Description)); OnPropertyChanged(nameof(MapSrcMin)); } }
        public double MapSrcMax { get => backingField_MapSrcMax; set { if (backingField_MapSrcMax == value) return; backingField_MapSrcMax = value; OnPropertyChanged(nameof(Description)); OnPropertyChanged(nameof(MapSrcMax)); } }
        public double MapDstMin { get => backingField_MapDstMin; set { if (backingField_MapDstMin == value) return; backingField_MapDstMin = value; OnPropertyChanged(nameof(Description)); OnPropertyChanged(nameof(MapDstMin)); } }
        public double MapDstMax { get => backingField_MapDstMax; set { if (backingField_MapDstMax == value) return; backingField_MapDstMax = value; OnPropertyChanged(nameof(Description)); OnPropertyChanged(nameof(MapDstMax)); } }
        /// <summary>
        /// IsString is derived from PartFormat, so the change is raised for it too, letting
        /// string-only controls update.
        /// </summary>
        public Parts.Enums.PartFormat PartFormat { get => backingField_PartFormat; set { if (backingField_PartFormat == value) return; backingField_PartFormat = value; OnPropertyChanged(nameof(Description)); OnPropertyChanged(nameof(IsString)); OnPropertyChanged(nameof(PartFormat)); } }
        public bool IsString => PartFormat == Parts.Enums.PartFormat.String;

        public Parts.Enums.StringFormatKind StringFormat { get => backingField_StringFormat; set { if (backingField_StringFormat == value) return; backingField_StringFormat = value; OnPropertyChanged(nameof(Description)); OnPropertyChanged(nameof(StringFormat)); } }

        public string SettingName { get => backingField_SettingName; set {
                if (string.Equals(backingField_SettingName, value, System.StringComparison.Ordinal))
                    return;
                backingField_SettingName = value;
                OnPropertyChanged(nameof(Description));
                OnPropertyChanged(nameof(SettingName));
            } }

        public Endianness Endianness { get => backingField_Endianness; set { if (backingField_Endianness == value) return; backingField_Endianness = value; OnPropertyChanged(nameof(Description)); OnPropertyChanged(nameof(Endianness)); } }

        /// <summary>
        /// The flags decide which values reach the part: the stored ranges stay in the model either
        /// way but are written only when enabled.
        /// </summary>
        public ICommandParserPart ToCommandParserPart()
        {
            var part = new CommandParserPartSettingV2();
            part.SettingName = SettingName;
            part.PartFormat = PartFormat;
            part.Owner = Owner;
            part.Endianness = Endianness;
            // With Clamp off, both bounds become null even if ClampMin and ClampMax hold values,
            // e.g. ClampMin -5 and ClampMax 5 with Clamp false give null and null.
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
            // All four map bounds are written or all four are nulled together, matching the
            // all-four check in FromCommand.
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
            // Non-string formats always get StringFormat None, so any string kind chosen earlier
            // is not carried into a numeric part.
            if (PartFormat == Parts.Enums.PartFormat.String)
                part.StringFormat = StringFormat;
            else
                part.StringFormat = Parts.Enums.StringFormatKind.None;
            // RoundingDigits is honoured only for the String format; for any other format the part
            // gets 3, e.g. Float with RoundingDigits 5 yields 3.
            if (PartFormat == Parts.Enums.PartFormat.String)
                part.RoundingDigits = RoundingDigits;
            else
                part.RoundingDigits = 3;

            return part;
        }
        /// <summary>
        /// Builds a model from an existing part, the inverse of ToCommandParserPart. The
        /// initializer runs the setters before anyone can subscribe, so no events reach listeners.
        /// </summary>
        public static CommandParserPartSetting2EditorModel FromCommand(CommandParserPartSettingV2 part)
        {
            CommandParserPartSetting2EditorModel result = new CommandParserPartSetting2EditorModel
            {
                SettingName = part.SettingName,
                PartFormat = part.PartFormat,
                Owner = part.Owner,
                Endianness = part.Endianness
            };
            // Clamp counts as on only when both bounds are present; a part with ClampMin set and
            // ClampMax null loads as unclamped with the default -1000/1000 range.
            result.Clamp = part.ClampMin.HasValue && part.ClampMax.HasValue;
            if (result.Clamp)
            {
                result.ClampMin = part.ClampMin.Value;
                result.ClampMax = part.ClampMax.Value;
            }
            else
            {
                result.ClampMin = -1000;
                result.ClampMax = 1000;
            }
            // Mapping needs all four bounds; if any one is null, MapValue is false and all four
            // fields return to their -1000/1000 defaults.
            result.MapValue = part.MapSrcMin.HasValue && part.MapSrcMax.HasValue && part.MapDstMin.HasValue && part.MapDstMax.HasValue;
            if (result.MapValue)
            {
                result.MapSrcMin = part.MapSrcMin.Value;
                result.MapSrcMax = part.MapSrcMax.Value;
                result.MapDstMin = part.MapDstMin.Value;
                result.MapDstMax = part.MapDstMax.Value;
            }
            else
            {
                result.MapSrcMin = -1000;
                result.MapSrcMax = 1000;
                result.MapDstMin = -1000;
                result.MapDstMax = 1000;
            }
            // The digits are copied as stored whatever the format, so a numeric part written with
            // the forced value 3 loads back as 3.
            result.RoundingDigits = part.RoundingDigits;

            // For non-string parts the stored kind is None, which the editor does not offer, so
            // String is chosen as the starting value for a later switch to the String format.
            if (part.PartFormat == Parts.Enums.PartFormat.String)
                result.StringFormat = part.StringFormat;
            else
                result.StringFormat = Parts.Enums.StringFormatKind.String;
            return result;
        }

        /// <summary>
        /// Raises PropertyChanged for one name; it does nothing when there are no subscribers.
        /// </summary>
        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
