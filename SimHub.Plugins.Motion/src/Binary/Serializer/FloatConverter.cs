/*
 * Converts floats for the binary serializer: GetBytes and WriteValue each produce four bytes, and
 * Read consumes exactly the four that WriteValue wrote, so later reads stay aligned.
 */
using System;
using System.IO;

namespace SimHub.Plugins.Motion.Binary.Serializer
{
    /// <summary>
    /// Writes a 4-byte single-precision value with no length prefix.
    /// </summary>
    public class FloatConverter : ISerializationConverter<float>
    {
        public bool AreEqual(float item, float other)
        {
            // Plain == comparison, so a NaN never equals itself while 0f and -0f count as equal.
            return item == other;
        }

    
        public byte[] GetBytes(float value)
        {
            return BitConverter.GetBytes(value);
        }

        public void WriteValue(float lastValue, BinaryWriter fs)
        {
            fs.Write(lastValue);
        }

        public float  Read(BinaryReader fileStream)
        {
            return fileStream.ReadSingle();
        }

   
    }
}
