/*
 * Writes strings as BinaryWriter's length prefix followed by UTF-8 bytes and reads them back the
 * same way; equality is ordinal and null-safe.
 */
using System.IO;

namespace SimHub.Plugins.Motion.Binary.Serializer
{
    public class StringConverter : ISerializationConverter<string>
    {
        public bool AreEqual(string item, string other)
        {
            return item == other;
        }

        public void WriteValue(string lastValue, BinaryWriter fs)
        {
            fs.Write(lastValue);
        }

        public string Read(BinaryReader fileStream)
        {
            return fileStream.ReadString();
        }

   
    }
}
