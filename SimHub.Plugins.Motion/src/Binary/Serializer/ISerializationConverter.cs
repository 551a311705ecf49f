/*
 * Per-type converter contract that compares two values and reads or writes one value through
 * binary readers and writers.
 */
using System.IO;

namespace SimHub.Plugins.Motion.Binary.Serializer;

public enum EqualityResult
{
    Unchanged,
    Changed
}

public interface ISerializationConverter<TValue>
{
    bool AreEqual(TValue item, TValue other);
    TValue Read(BinaryReader fileStream);
    void WriteValue(TValue lastValue, BinaryWriter fs);
}
