/*
 * Serializes double arrays as a one-byte count followed by eight little-endian bytes per element,
 * so three values take 1 + 24 = 25 bytes, and Read returns them in the same order.
 */
using System;
using System.IO;
using System.Linq;

namespace SimHub.Plugins.Motion.Binary.Serializer
{
    public class ArrayDoubleConverter : ISerializationConverter<double[]>
    {
        public bool AreEqual(double[] item, double[] other)
        {
            // Default double equality treats NaN as equal to NaN, so an element that stays NaN is
            // not seen as a change; 0.0 and -0.0 also compare equal.
            return item.SequenceEqual(other);
        }

        public void WriteValue(double[] lastValue, BinaryWriter fs)
        {
            // sbyte (8 bit) supports [128, 127] with positions, count could be 254
            fs.Write((byte)lastValue.Length);
            for (int i = 0; i < lastValue.Length; i++)
            {
                fs.Write(lastValue[i]);
            }
        }

        public double[] Read(BinaryReader fileStream)
        {
            // sbyte (8 bit) supports [128, 127] with positions, count could be 254
            var count = fileStream.ReadByte();
            var result = new double [count];
            for (int i = 0; i < count; i++)
            {
                result[i] = fileStream.ReadDouble();
            }
            return result;
        }
    }
}
