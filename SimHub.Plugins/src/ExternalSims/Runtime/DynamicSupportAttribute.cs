using System;
using SimHub.Plugins.ExternalSims.Fields.StandardFields;

namespace SimHub.Plugins.ExternalSims.Runtime
{
    /// <summary>
    /// Ties a value's availability to the manifest fields it is read from.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    public class DynamicSupportAttribute : Attribute
    {
        /// <summary>
        /// A single field defaults to RequiresAll.
        /// </summary>
        public DynamicSupportAttribute(StandardFieldType field) : this(DynamicSupportType.RequiresAll, field)
        {
        }

        public DynamicSupportAttribute(StandardFieldType field1, StandardFieldType field2, DynamicSupportType supportType) : this(supportType, field1, field2)
        {
        }

        public DynamicSupportAttribute(StandardFieldType field1, StandardFieldType field2, StandardFieldType field3, DynamicSupportType supportType) : this(supportType, field1, field2, field3)
        {
        }

        /// <summary>
        /// The support type comes first here so the fields can be a params array. Fields keeps the
        /// order the caller gave.
        /// </summary>
        private DynamicSupportAttribute(DynamicSupportType supportType, params StandardFieldType[] fields)
        {
            SupportType = supportType;
            Fields = fields;
        }

        public StandardFieldType[] Fields { get; }

        public DynamicSupportType SupportType { get; }
    }
}
