/*
 * Serializes float arrays as a one-byte count followed by four bytes per element, so three values
 * take 1 + 12 = 13 bytes.
 */
using System.IO;
using System.Linq;

namespace SimHub.Plugins.Motion.Binary.Serializer
{

    public class ArrayFloatConverter : ISerializationConverter<float[]>
    {
        public bool AreEqual(float[] item, float[] other)
        {
            // Default float equality treats NaN as equal to NaN and 0.0f as equal to -0.0f, so
            // neither case counts as a change.
            return item.SequenceEqual(other);
        }

        public void WriteValue(float[] lastValue, BinaryWriter fs)
        {
            // sbyte (8 bit) supports [128, 127] with positions, count could be 254
            fs.Write((byte)lastValue.Length);
            for (int i = 0; i < lastValue.Length; i++)
            {
                fs.Write(lastValue[i]);
            }
        }

        public float [] Read(BinaryReader fileStream)
        {
           
            // sbyte (8 bit) supports [128, 127] with positions, count could be 254
            var count = fileStream.ReadByte();
            var result = new float[count];
            for (int i = 0; i < count; i++)
            {
                result[i] = fileStream.ReadSingle();
            }
            return result;
        }
    }
}
