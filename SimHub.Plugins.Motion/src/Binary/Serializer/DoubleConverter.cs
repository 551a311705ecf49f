/*
 * Converts doubles for the binary serializer: GetBytes and WriteValue each produce eight bytes,
 * and Read consumes exactly the eight that WriteValue wrote, so later reads stay aligned.
 */
using System;
using System.IO;

namespace SimHub.Plugins.Motion.Binary.Serializer
{
    /// <summary>
    /// Writes an 8-byte little-endian double with no length prefix.
    /// </summary>
    public class DoubleConverter : ISerializationConverter<double>
    {
        public bool AreEqual(double item, double other)
        {
            // Plain == comparison, so a NaN never equals itself while 0.0 and -0.0 count as equal.
            return item == other;
        }
  
        public byte[] GetBytes(double  value)
        {
            return BitConverter.GetBytes(value);
        }

        public void WriteValue(double  lastValue, BinaryWriter fs)
        {
            fs.Write(lastValue);
        }

        public double  Read(BinaryReader fileStream)
        {
            return fileStream.ReadDouble();
        }

   
    }
}
