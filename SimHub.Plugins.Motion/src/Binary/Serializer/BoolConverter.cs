/*
 * Stores a bool as one byte, writing 1 for true and 0 for false. Any nonzero byte reads back as
 * true, and equality is a plain comparison used for change detection.
 */
using System.IO;

namespace SimHub.Plugins.Motion.Binary.Serializer
{
    public class BoolConverter : ISerializationConverter<bool>
    {
        public bool AreEqual(bool item, bool other) => item == other;
        public bool Read(BinaryReader fileStream)
        {
            return fileStream.ReadByte() != 0;
        }

        public void WriteValue(bool lastValue, BinaryWriter fs)
        {
            fs.Write((byte)(lastValue ? 1 : 0));
        }
    }
}
