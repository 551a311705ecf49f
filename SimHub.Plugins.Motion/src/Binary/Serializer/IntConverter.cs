/*
 * Reads and writes int values as four little-endian bytes.
 */
using System;
using System.IO;

namespace SimHub.Plugins.Motion.Binary.Serializer
{
    public class IntConverter : ISerializationConverter<int>
    {
        public bool AreEqual(int item, int other)
        {
            return item == other;
        }

        public byte[] GetBytes(int value)
        {
            // BitConverter uses the machine's byte order, which matches WriteValue's bytes only on
            // little-endian machines.
            return BitConverter.GetBytes(value);
        }

        public void WriteValue(int lastValue, BinaryWriter fs)
        {
            fs.Write(lastValue);
        }

        public int Read(BinaryReader fileStream)
        {
            return fileStream.ReadInt32();
        }

   
    }
}
