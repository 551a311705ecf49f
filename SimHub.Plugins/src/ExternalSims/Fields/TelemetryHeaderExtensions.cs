using System.Collections.Generic;
using System.Linq;
using SimHub.Plugins.ExternalSims.Fields.StandardFields;

namespace SimHub.Plugins.ExternalSims.Fields
{
    public static class TelemetryHeaderExtensions
    {
        /// <summary>
        /// The header fields in declaration order, described from their FieldFormat attributes.
        /// </summary>
        public static IEnumerable<FieldDescription> GetHeaderFields()
        {
            // GetFields does not promise declaration order, so the fields are sorted by metadata
            // token, which follows declaration order within one type.
            foreach (var fi in typeof(TelemetryHeader).GetFields().OrderBy(f => f.MetadataToken))
            {
                var attr = fi.GetCustomAttributes(typeof(FieldFormatAttribute), false).Cast<FieldFormatAttribute>().FirstOrDefault();
                // A header field without a FieldFormat attribute is left out of the description.
                if (attr == null) continue;
                yield return new FieldDescription
                {
                    BinaryDataType = attr.DataType,
                    FieldName = fi.Name,
                    FieldTitle = attr.Name,
                    Description = attr.Description,
                    Length = attr.Length,
                };
            }
        }
    }
}
