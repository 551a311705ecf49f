/*
 * Serializes lists of doubles as a one-byte count then eight bytes per value and rebuilds them by
 * appending in stream order; two values take 1 + 16 = 17 bytes.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace SimHub.Plugins.Motion.Binary.Serializer
{

    public class ListDoubleConverter : ISerializationConverter<List<double>>
    {
        public bool AreEqual(List<double> item, List<double> other)
        {
            // Element-wise with default double equality: NaN matches NaN and 0.0 matches -0.0, so
            // neither counts as a change.
            return item.SequenceEqual(other);
        }

        public void WriteValue(List<double> lastValue, BinaryWriter fs)
        {
            // sbyte (8 bit) supports [128, 127] with positions, count could be 254
            fs.Write((byte)lastValue.Count);
            for (int i = 0; i < lastValue.Count; i++)
            {
                fs.Write(lastValue[i]);
            }
        }

        public List<double>  Read(BinaryReader fileStream)
        {
            // sbyte (8 bit) supports [128, 127] with positions, count could be 254
            var count = fileStream.ReadByte();
            var result = new List<double>();
            for (int i = 0; i < count; i++)
            {
                result.Add(fileStream.ReadDouble());
            }
            return result;
        }
    }
}
