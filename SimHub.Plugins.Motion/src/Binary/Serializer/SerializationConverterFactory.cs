/*
 * Keeps a fixed table linking each supported value type to a converter type and a numeric ID,
 * filled once by a static constructor, and builds converters from it on request. GetConverter
 * looks up the exact requested type and creates a fresh converter for each call.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace SimHub.Plugins.Motion.Binary.Serializer
{
    /// <summary>
    /// One immutable table entry; the IDs registered below run from 10 to 20.
    /// </summary>
    class ConverterDescription
    {
        public ConverterDescription(ushort iD, Type sourceType, Type converterType)
        {
            ID = iD;
            SourceType = sourceType;
            ConverterType = converterType;
        }

        public ushort ID { get; }
        public Type SourceType { get; }
        public Type ConverterType { get; }
    }

    static class SerializationConverterFactories
    {
        internal static List<ConverterDescription> Converters;

        static SerializationConverterFactories()
        {
            // Only the first entry per source type can be found, because lookup uses
            // FirstOrDefault.
            Converters = new List<ConverterDescription>();
            Converters.Add(new ConverterDescription(10, typeof(float), typeof(FloatConverter)));
            Converters.Add(new ConverterDescription(11, typeof(double), typeof(DoubleConverter)));
            Converters.Add(new ConverterDescription(12, typeof(string), typeof(StringConverter)));
            Converters.Add(new ConverterDescription(13, typeof(bool), typeof(BoolConverter)));
            Converters.Add(new ConverterDescription(14, typeof(List<bool>), typeof(ListBoolConverter)));
            Converters.Add(new ConverterDescription(15, typeof(List<float>), typeof(ListFloatConverter)));
            Converters.Add(new ConverterDescription(16, typeof(bool[]), typeof(ArrayBoolConverter)));
            Converters.Add(new ConverterDescription(17, typeof(float[]), typeof(ArrayFloatConverter)));
            Converters.Add(new ConverterDescription(18, typeof(int), typeof(IntConverter)));
            Converters.Add(new ConverterDescription(19, typeof(double[]), typeof(ArrayDoubleConverter)));
            Converters.Add(new ConverterDescription(20, typeof(List<double>), typeof(ListDoubleConverter)));
        }

    }


    public class SerializationConverterFactory<TValue>
    {
        public static ISerializationConverter<TValue> GetConverter()
        {
            // Matching is by exact Type, so a subclass or an unlisted collection such as List<int>
            // finds no entry.
            var converter = SerializationConverterFactories.Converters.FirstOrDefault(i => i.SourceType == typeof(TValue));
            if(converter != null)
            {
                // Activator needs a public parameterless constructor on the converter type.
                return (ISerializationConverter<TValue>)Activator.CreateInstance(converter.ConverterType);
            }

            // Reached for any type not in the table, such as long or int[].
            throw new InvalidOperationException();
        }

    }
}
