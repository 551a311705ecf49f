/*
 * Holds the editable settings of an actuator position part for a WPF editor and converts between
 * those settings and a CommandParserPartActuatorPosition. FromCommandParserPartActuatorPosition
 * turns the part's nullable map and clamp bounds into on/off flags plus values.
 * ToCommandParserPart turns those flags back into null bounds when they are off. Every setter
 * returns early on an unchanged value; otherwise it stores the value and raises PropertyChanged
 * for Description and for itself, because Description is computed by building a fresh part from
 * the current settings. EditControl hands this model to a new preview control, which calls
 * ToCommandParserPart on a timer.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Controls;
using SimHub.Plugins.Motion.Outputs.GenericCommon.Parts.Enums;
using WelraLix;

namespace SimHub.Plugins.Motion.Outputs.GenericCommon.PartsEditors
{
    public class CommandParserPartActuatorPositionEditorModel : ICommandEditorModel, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Called by the setters only after the field is stored, so handlers that read the property
        /// see the new value.
        /// </summary>
        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        private IGenericProtocolDefinition owner;

        public IGenericProtocolDefinition Owner
        {
            get => owner;
            set
            {
                // Uses object.Equals, so setting null over null, or the same instance again,
                // raises nothing.
                if (Equals(owner, value))
                {
                    return;
                }

                owner = value;
                OnPropertyChanged(nameof(ICommandEditorModel.Description));
                OnPropertyChanged(nameof(Owner));
            }
        }

        private int axisSource;

        public int AxisSource
        {
            get => axisSource;
            set
            {
                if (axisSource == value)
                {
                    return;
                }

                axisSource = value;
                OnPropertyChanged(nameof(ICommandEditorModel.Description));
                OnPropertyChanged(nameof(AxisSource));
            }
        }

        /// <summary>
        /// BigEndian is only the default for a model made with new;
        /// FromCommandParserPartActuatorPosition overwrites it with the part's value.
        /// </summary>
        private Endianness endianness = Endianness.BigEndian;

        public Endianness Endianness
        {
            get => endianness;
            set
            {
                if (endianness == value)
                {
                    return;
                }

                endianness = value;
                OnPropertyChanged(nameof(ICommandEditorModel.Description));
                OnPropertyChanged(nameof(Endianness));
            }
        }

        private bool mapValue;

        public bool MapValue
        {
            get => mapValue;
            set
            {
                if (mapValue == value)
                {
                    return;
                }

                mapValue = value;
                OnPropertyChanged(nameof(ICommandEditorModel.Description));
                OnPropertyChanged(nameof(MapValue));
            }
        }

        /// <summary>
        /// Kept even while MapValue is false, so turning mapping off and on again restores the
        /// bound; it reaches the part only when MapValue is true.
        /// </summary>
        private double mapDstMin;

        public double MapDstMin
        {
            get => mapDstMin;
            set
            {
                if (mapDstMin == value)
                {
                    return;
                }

                mapDstMin = value;
                OnPropertyChanged(nameof(ICommandEditorModel.Description));
                OnPropertyChanged(nameof(MapDstMin));
            }
        }

        /// <summary>
        /// 65535 matches the fallback used when a part has no MapDstMax.
        /// </summary>
        private double mapDstMax = 65535.0;

        public double MapDstMax
        {
            get => mapDstMax;
            set
            {
                if (mapDstMax == value)
                {
                    return;
                }

                mapDstMax = value;
                OnPropertyChanged(nameof(ICommandEditorModel.Description));
                OnPropertyChanged(nameof(MapDstMax));
            }
        }

        /// <summary>
        /// Like MapValue, this flag decides whether ClampMin and ClampMax reach the part or are
        /// written as null.
        /// </summary>
        private bool clamp;

        public bool Clamp
        {
            get => clamp;
            set
            {
                if (clamp == value)
                {
                    return;
                }

                clamp = value;
                OnPropertyChanged(nameof(ICommandEditorModel.Description));
                OnPropertyChanged(nameof(Clamp));
            }
        }

        private double clampMin;

        public double ClampMin
        {
            get => clampMin;
            set
            {
                if (clampMin == value)
                {
                    return;
                }

                clampMin = value;
                OnPropertyChanged(nameof(ICommandEditorModel.Description));
                OnPropertyChanged(nameof(ClampMin));
            }
        }

        private double clampMax = 65535.0;

        public double ClampMax
        {
            get => clampMax;
            set
            {
                if (clampMax == value)
                {
                    return;
                }

                clampMax = value;
                OnPropertyChanged(nameof(ICommandEditorModel.Description));
                OnPropertyChanged(nameof(ClampMax));
            }
        }

        private PartFormat partFormat = PartFormat.Float;

        public PartFormat PartFormat
        {
            get => partFormat;
            set
            {
                if (partFormat == value)
                {
                    return;
                }

                partFormat = value;
                // IsString is derived from PartFormat and has no setter, so it is announced here;
                // otherwise bindings on it would not refresh.
                OnPropertyChanged(nameof(IsString));
                OnPropertyChanged(nameof(ICommandEditorModel.Description));
                OnPropertyChanged(nameof(PartFormat));
            }
        }

        public bool IsString => PartFormat == PartFormat.String;

        private StringFormatKind stringFormat = StringFormatKind.String;

        public StringFormatKind StringFormat
        {
            get => stringFormat;
            set
            {
                if (stringFormat == value)
                {
                    return;
                }

                stringFormat = value;
                OnPropertyChanged(nameof(ICommandEditorModel.Description));
                OnPropertyChanged(nameof(StringFormat));
            }
        }

        /// <summary>
        /// Reaches the part only for the String format; for any other format ToCommandParserPart
        /// writes 3 instead.
        /// </summary>
        private int roundingDigits = 3;

        public int RoundingDigits
        {
            get => roundingDigits;
            set
            {
                if (roundingDigits == value)
                {
                    return;
                }

                roundingDigits = value;
                OnPropertyChanged(nameof(ICommandEditorModel.Description));
                OnPropertyChanged(nameof(RoundingDigits));
            }
        }

        /// <summary>
        /// Each read creates a new editor control bound to this same model.
        /// </summary>
        public Control EditControl => new CommandParserPartActuatorPositionEditorUI { EditorModel = this };

        public string DisplayName => "Axis output (Custom format)";

        /// <summary>
        /// Built on every read by converting the settings to a part, so the text always reflects
        /// the latest values.
        /// </summary>
        public string Description => ToCommandParserPart().Description;

        /// <summary>
        /// Lists every StringFormatKind except None, which ToCommandParserPart uses for non-string
        /// formats.
        /// </summary>
        public IEnumerable<KeyValuePair<Enum, string>> AvailableStringFormats =>
            EnumToCollectionConverter.GetEnumValues(typeof(StringFormatKind))
                .Where(i => (StringFormatKind)i.Key != StringFormatKind.None);

        public static CommandParserPartActuatorPositionEditorModel FromCommandParserPartActuatorPosition(
            CommandParserPartActuatorPosition source)
        {
            // The setters run inside an object initializer, so their change events fire before
            // anyone can subscribe.
            var result = new CommandParserPartActuatorPositionEditorModel
            {
                AxisSource = source.AxisSource,
                Endianness = source.Endianness,
                Owner = source.Owner
            };

            // Mapping counts as on only when both bounds exist. For example, MapDstMin 10 with
            // MapDstMax null gives MapValue false, MapDstMin 10 and MapDstMax 65535, and
            // converting back then writes both bounds as null.
            result.MapValue = source.MapDstMin != null && source.MapDstMax != null;
            result.MapDstMin = source.MapDstMin ?? 0;
            result.MapDstMax = source.MapDstMax ?? 65535;

            // Same rule as mapping: clamping is on only when ClampMin and ClampMax are both
            // non-null, and 0 and 65535 are the fallbacks.
            result.Clamp = source.ClampMin != null && source.ClampMax != null;
            result.ClampMin = source.ClampMin ?? 0;
            result.ClampMax = source.ClampMax ?? 65535;

            result.PartFormat = source.PartFormat;
            // For a non-string part the editor starts from String rather than the part's
            // StringFormat. ToCommandParserPart writes None in that case, and None is not listed
            // by AvailableStringFormats.
            result.StringFormat = source.PartFormat == PartFormat.String ? source.StringFormat : StringFormatKind.String;
            result.RoundingDigits = source.RoundingDigits;

            return result;
        }

        /// <summary>
        /// Builds a new part on each call with nothing cached; Description and the preview
        /// control's timer both call it repeatedly.
        /// </summary>
        public ICommandParserPart ToCommandParserPart()
        {
            // A disabled map or clamp becomes null bounds. For non-string formats, StringFormat
            // becomes None and RoundingDigits becomes 3, whatever the model holds.
            var result = new CommandParserPartActuatorPosition
            {
                AxisSource = AxisSource,
                Endianness = Endianness,
                Owner = Owner,
                MapDstMin = MapValue ? MapDstMin : null,
                MapDstMax = MapValue ? MapDstMax : null,
                ClampMin = Clamp ? ClampMin : null,
                ClampMax = Clamp ? ClampMax : null,
                PartFormat = PartFormat,
                StringFormat = PartFormat == PartFormat.String ? StringFormat : StringFormatKind.None,
                RoundingDigits = PartFormat == PartFormat.String ? RoundingDigits : 3
            };
            return result;
        }
    }
}
