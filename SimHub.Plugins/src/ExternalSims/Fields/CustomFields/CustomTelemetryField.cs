/*
 * Describes a user-defined telemetry field with a name, a comment, a binary type and an optional
 * length. Each setter raises a change only when the value actually differs. BinaryType also raises
 * HasLength and EffectiveLength, because both are derived from it. Length is written to JSON only
 * for the types that use it. ToFieldDescription and GetStringSignature turn the field into its
 * runtime description and an identity string.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace SimHub.Plugins.ExternalSims.Fields.CustomFields
{
    public class CustomTelemetryField : TelemetryField
    {
        private string _name;
        public string Name { 
          get => _name;
          set
          {
              // Ordinal comparison means a change in letter case alone still counts as a change.
              if (string.Equals(_name, value, StringComparison.Ordinal)) return;
              _name = value;
              OnChanged(nameof(Name));
          }
        }

        private string _comment; 
        public string Comment
        {
          get => _comment;
          set
          {
              if (string.Equals(_comment, value, StringComparison.Ordinal)) return;
              _comment = value;
              OnChanged(nameof(Comment));
          }
        }

        private BinaryDataType _binaryType; 
        public BinaryDataType BinaryType
        {
          get => _binaryType;
          set
          {
              if (_binaryType == value) return;

              _binaryType = value;
              // HasLength and EffectiveLength depend on the type, so their change notifications
              // are raised together with BinaryType's.
              OnChanged(nameof(HasLength));
              OnChanged(nameof(EffectiveLength));
              OnChanged(nameof(BinaryType));
          }
        }


        /// <summary>
        /// The default of 128 is used only by UTF8String and Ignore fields. For all other types the
        /// size comes from the type itself.
        /// </summary>
        private int _length = 128;
        public int Length
        {
          get => _length;
          set
          {
              if(_length == value) return;

             _length = value;
              OnChanged(nameof(EffectiveLength));
             OnChanged(nameof(Length));
          }
        }

        /// <summary>
        /// Json.NET calls this by naming convention, so Length is left out of the serialized output
        /// for fixed-size types.
        /// </summary>
        public bool ShouldSerializeLength() 
        { 
          return HasLength;
        }

        [JsonIgnore]
        public bool HasLength =>
                BinaryType == BinaryDataType.UTF8String ||
                BinaryType == BinaryDataType.Ignore;

        /// <summary>
        /// For example, a UTF8String field named Title with Length 64 yields "Custom;Title;"
        /// followed by the enum's integer value and ";64". A fixed-size type ends right after its
        /// integer value.
        /// </summary>
        public override string GetStringSignature()
        {
            return $"Custom;{Name};{(int)BinaryType}" + (HasLength ? $";{Length}" : "");
        }
        /// <summary>
        /// For UTF8String and Ignore this is Length. For any other type it is the size reported by
        /// the telemetry parser.
        /// </summary>
        [JsonIgnore]
        public int EffectiveLength =>
         BinaryType switch
         {
             BinaryDataType.Ignore => Length,
             BinaryDataType.UTF8String => Length,
             _ => Parser.ExternalSimTelemetryParser.SizeOf(BinaryType),
         };

        /// <summary>
        /// Name serves as both the field title and the field name, and Length receives
        /// EffectiveLength.
        /// </summary>
        public override FieldDescription ToFieldDescription() =>
                new FieldDescription
                {
                    BinaryDataType = BinaryType,
                    Description=Comment,
                    FieldTitle=Name, 
                    FieldName=Name,
                    Length=EffectiveLength,
                };


        /// <summary>
        /// Lists every BinaryDataType value. It is excluded from JSON.
        /// </summary>
        [JsonIgnore]
        public IEnumerable<BinaryDataType> AvailableDataTypes
                => Enum.GetValues(typeof(BinaryDataType)).Cast<BinaryDataType>();
    }
}
