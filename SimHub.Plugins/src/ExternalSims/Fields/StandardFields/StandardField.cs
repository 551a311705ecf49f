using System.Linq;
using Newtonsoft.Json;

namespace SimHub.Plugins.ExternalSims.Fields.StandardFields
{
    /// <summary>
    /// A field from the standard list; its wire type and texts come from the attribute on its
    /// StandardFieldType member.
    /// </summary>
    public class StandardField : TelemetryField
    {
        private StandardFieldType fieldType;

        public StandardFieldType FieldType
        {
            get => fieldType;
            set
            {
                if (fieldType == value) return;
                fieldType = value;
                OnChanged(nameof(Format));
                OnChanged(nameof(FieldType));
            }
        }

        [JsonIgnore]
        public FieldFormatAttribute Format => typeof(StandardFieldType).GetField(FieldType.ToString())?
            .GetCustomAttributes(typeof(FieldFormatAttribute), false).Cast<FieldFormatAttribute>().FirstOrDefault();

        /// <summary>
        /// The enum number, which stays the same when members are renamed or reordered.
        /// </summary>
        public override string GetStringSignature()
        {
            return $"Standard;{(int)FieldType}";
        }

        public override FieldDescription ToFieldDescription()
        {
            var format = Format;
            return new FieldDescription
            {
                BinaryDataType = format?.DataType ?? BinaryDataType.Ignore,
                FieldName = FieldType.ToString(),
                FieldTitle = format?.Name ?? FieldType.ToString(),
                Description = format?.Description,
                Length = format?.Length ?? 0,
            };
        }
    }
}
