/*
 * Serializes bool arrays as a one-byte count followed by one byte per element, and compares them
 * element by element, so [true, false, true] is written as 03 01 00 01.
 */
using System;
using System.IO;
using System.Linq;

namespace SimHub.Plugins.Motion.Binary.Serializer
{
    public class ArrayBoolConverter : ISerializationConverter<bool[]>
    {
        public bool AreEqual(bool[] item, bool[] other)
        {
            // Both arrays must be non-null, because SequenceEqual throws on null; arrays of
            // different length are unequal.
            return item.SequenceEqual(other);
        }

        public void WriteValue(bool[] lastValue, BinaryWriter fs)
        {
            // sbyte (8 bit) supports [128, 127] with positions, count could be 254
            fs.Write((byte)lastValue.Length);
            for (int i = 0; i < lastValue.Length; i++)
            {
                fs.Write((byte)(lastValue[i] ? 1 : 0));
            }
        }

        public bool[] Read(BinaryReader fileStream)
        {
            // sbyte (8 bit) supports [128, 127] with positions, count could be 254
            var count = fileStream.ReadByte();
            var result = new bool[count];
            for (int i = 0; i < count; i++)
            {
                // Any nonzero byte reads as true, not only 1.
                result[i] = fileStream.ReadByte() != 0;
            }
            return result;
        }
    }
}
