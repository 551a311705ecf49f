using System;

namespace GSIReader.ForzaMotorsport7
{
    /// <summary>
    /// Names the converter that turns a packet field's raw number into the text it is shown as.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public class ValueConverterAttribute : Attribute
    {
        public Type ConverterType { get; }

        public ValueConverterAttribute(Type converterType)
        {
            ConverterType = converterType;
        }
    }
}
