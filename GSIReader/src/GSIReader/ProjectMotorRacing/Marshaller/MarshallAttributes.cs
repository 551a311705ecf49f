using System;

namespace GSIReader.ProjectMotorRacing.Marshaller
{
    /// <summary>
    /// A string field sent as one length byte followed by that many UTF-8 bytes.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class LengthPrefixedStringAttribute : Attribute
    {
    }

    /// <summary>
    /// An array field sent as one count byte followed by that many elements.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class LengthPrefixedArrayAttribute : Attribute
    {
    }

    /// <summary>
    /// A string or array field whose length is the value of an earlier field of the same object.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class CollectionSizeHeaderAttribute : Attribute
    {
        public string LengthField { get; }

        public CollectionSizeHeaderAttribute(string lengthField)
        {
            LengthField = lengthField;
        }
    }

    /// <summary>
    /// Number of elements an empty model gets for an array field.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class DefaultArrayLengthAttribute : Attribute
    {
        public int Length { get; }

        public DefaultArrayLengthAttribute(int length)
        {
            Length = length;
        }
    }
}
