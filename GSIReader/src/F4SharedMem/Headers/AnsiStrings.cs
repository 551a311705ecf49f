/*
 * Provides two ways to turn raw bytes into text: a serializable struct decodes its first strLength
 * bytes with the system default encoding and labels them with a StringIdentifier name, and a
 * static helper decodes ASCII up to a zero terminator.
 */
using System;
using System.Text;

namespace F4SharedMem.Headers
{
    [Serializable]
    public struct StringStruct
    {
        public uint strId;
        public uint strLength;
        public byte[] strData;

        public string value
        {
            get
            {
                if (strData == null || strData.Length == 0)
                {
                    return string.Empty;
                }

                // Only the first strLength bytes are decoded, so strData may carry trailing bytes
                // beyond the text.
                return Encoding.Default.GetString(strData, 0, (int)strLength);
            }
        }

        public override string ToString()
        {
            var name = Enum.GetName(typeof(StringIdentifier), strId);
            // Falls back to the numeric id when strId has no named StringIdentifier, giving text
            // like "42=abc".
            if (string.IsNullOrWhiteSpace(name))
            {
                name = strId.ToString();
            }

            return name + "=" + value;
        }
    }
}

namespace GSIReader.Wreckfest2
{
    public static class AnsiFixed
    {
        public static string GetString(byte[] buffer)
        {
            if (buffer == null)
            {
                return string.Empty;
            }

            // The first zero byte ends the text; with none, the whole buffer is decoded, e.g.
            // {0x41, 0x42, 0, 0x43} yields "AB".
            int length = Array.IndexOf(buffer, (byte)0);
            if (length < 0)
            {
                length = buffer.Length;
            }

            return Encoding.ASCII.GetString(buffer, 0, length);
        }
    }
}
