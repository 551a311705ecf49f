using System;

namespace SimHub.Plugins.ExternalSims.Fields.StandardFields
{
    /// <summary>
    /// Binary format of one telemetry field: its title, its meaning and its wire type.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class FieldFormatAttribute : Attribute
    {
        public FieldFormatAttribute(string name, string description, BinaryDataType dataType)
        {
            Name = name;
            Description = description;
            DataType = dataType;
        }

        public string Name { get; }

        public string Description { get; }

        public BinaryDataType DataType { get; }

        /// <summary>
        /// Bytes taken on the wire: the fixed size of the type.
        /// </summary>
        public virtual int Length => Parser.ExternalSimTelemetryParser.SizeOf(DataType);
    }

    /// <summary>
    /// A fixed-size number.
    /// </summary>
    public class NumericFieldFormatAttribute : FieldFormatAttribute
    {
        public NumericFieldFormatAttribute(BinaryDataType dataType, string name, string description) : base(name, description, dataType)
        {
        }
    }

    /// <summary>
    /// A zero-terminated UTF8 string held in a fixed number of bytes.
    /// </summary>
    public class StringFieldFormatAttribute : FieldFormatAttribute
    {
        private readonly int length;

        public StringFieldFormatAttribute(int length, string name, string description) : base(name, description, BinaryDataType.UTF8String)
        {
            this.length = length;
        }

        public override int Length => length;
    }
}
