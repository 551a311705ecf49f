/*
 * Binds one container property to a wire index and a type-specific converter, and holds that
 * field's most recent value between records. Writing calls SetCurrentValue to capture and compare
 * the value, then WriteCurrentValue. Reading calls Read for each tag present and later
 * AssignCurrentValue to copy the value into a new container.
 */
using System;
using System.IO;

namespace SimHub.Plugins.Motion.Binary.Serializer
{
    public abstract class FieldDescriptor<ContainerType>
    {
        public ushort FieldIndex { get; protected set; }
        public byte[] FieldIndexBytes { get; protected set; }

        public abstract void WriteCurrentValue(BinaryWriter fs);
        public abstract EqualityResult SetCurrentValue(ContainerType container);
        public abstract void Read(BinaryReader fileStream);
        internal abstract void AssignCurrentValue(ContainerType item);
    }

    public class FieldDescriptor<ContainerType, FieldType> : FieldDescriptor<ContainerType>
    {
        public FieldDescriptor(ushort fieldIndex, Func<ContainerType, FieldType> valueReader, Action<ContainerType, FieldType> valueSetter)
        {
            FieldIndex = fieldIndex;
            ValueReader = valueReader;
            ValueSetter = valueSetter;
            FieldIndexBytes = BitConverter.GetBytes(FieldIndex);
            Converter = SerializationConverterFactory<FieldType>.GetConverter();
        }

        public ISerializationConverter<FieldType> Converter { get; }

        public Func<ContainerType, FieldType> ValueReader { get; }

        public Action<ContainerType, FieldType> ValueSetter { get; }

        FieldType lastValue;

        public override EqualityResult SetCurrentValue(ContainerType container)
        {
            var currentValue = ValueReader(container);
            // For value types the null test is always false, so the first call compares against
            // default; for example, a first bool of false reports Unchanged. lastValue is updated
            // whether or not the value changed.
            var hasChanged = lastValue == null || !Converter.AreEqual(currentValue, lastValue);
            lastValue = currentValue;
            return hasChanged ? EqualityResult.Changed : EqualityResult.Unchanged;
        }

        public override void WriteCurrentValue(BinaryWriter fs)
        {
            Converter.WriteValue(lastValue, fs);
        }


        bool ReadingInitialized;
        public override void Read(BinaryReader fileStream)
        {
            lastValue = Converter.Read(fileStream);
            ReadingInitialized = true;
        }

        internal override void AssignCurrentValue(ContainerType item)
        {
            // Values persist across records. A field absent from a later record still sets its
            // previously read value, while a field that was never read leaves the container's own
            // default.
            if (ReadingInitialized)
            {
                ValueSetter(item, lastValue);
            }
        }
    }
}
