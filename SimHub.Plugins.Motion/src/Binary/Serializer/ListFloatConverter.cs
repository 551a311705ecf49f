/*
 * Serializes lists of floats as a one-byte count then four bytes per value; an empty list is
 * written as a single zero byte and read back as an empty list.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace SimHub.Plugins.Motion.Binary.Serializer
{

    public class ListFloatConverter : ISerializationConverter<List<float>>
    {
        public bool AreEqual(List<float> item, List<float> other)
        {
            // Both lists must be non-null; elements compare with float equality, where NaN equals
            // NaN.
            return item.SequenceEqual(other);
        }

        public void WriteValue(List<float> lastValue, BinaryWriter fs)
        {
            // sbyte (8 bit) supports [128, 127] with positions, count could be 254
            fs.Write((byte)lastValue.Count);
            for (int i = 0; i < lastValue.Count; i++)
            {
                fs.Write(lastValue[i]);
            }
        }

        public List<float>  Read(BinaryReader fileStream)
        {
            var result = new List<float>();
            // sbyte (8 bit) supports [128, 127] with positions, count could be 254
            var count = fileStream.ReadByte();
            for (int i = 0; i < count; i++)
            {
                result.Add(fileStream.ReadSingle());
            }
            return result;
        }
    }
}
