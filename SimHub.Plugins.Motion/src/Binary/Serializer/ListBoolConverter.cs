/*
 * Serializes lists of bools as a one-byte count then one byte per element, 1 for true and 0 for
 * false; Read rebuilds the list by appending in stream order, so counts of 0 to 255 come back.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace SimHub.Plugins.Motion.Binary.Serializer
{

    public class ListBoolConverter : ISerializationConverter<List<bool>>
    {
        public bool AreEqual(List<bool> item, List<bool> other)
        {
           // Both lists must be non-null, because SequenceEqual throws on null.
           return item.SequenceEqual(other);
        }

        public void WriteValue(List<bool> lastValue, BinaryWriter fs)
        {
            // sbyte (8 bit) supports [128, 127] with positions, count could be 254
            fs.Write((byte)lastValue.Count);
            for (int i = 0; i < lastValue.Count; i++)
            {
                fs.Write((byte)(lastValue[i] ? 1 : 0));
            }
        }

        public List<bool> Read(BinaryReader fileStream)
        {
            var result = new List<bool>();
            // sbyte (8 bit) supports [128, 127] with positions, count could be 254
            var count = fileStream.ReadByte();
            for (int i = 0; i < count; i++)
            {
                // Any nonzero byte reads as true.
                result.Add(fileStream.ReadByte() != 0);
            }
            return result;
        }
    }
}
