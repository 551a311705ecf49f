/*
 * Computes 32-bit CRC checksums of byte arrays, or of strings encoded as UTF-8, using a 256-entry
 * lookup table built once when the type initializes.
 */
using System.Security.Cryptography;
using System.Text;

namespace SimHub.Plugins.ExternalSims
{
    public static class Crc32
    {
        private static uint[] CreateTable()
        {
            var table = new uint[256];
            for (uint i = 0; i < table.Length; i++)
            {
                uint c = i;
                for (int k = 0; k < 8; k++)
                    c = (c & 1) != 0 ? (0xEDB88320u ^ (c >> 1)) : (c >> 1);
                table[i] = c;
            }
            return table;
        }

        private static readonly uint[] Table = CreateTable();

        public static uint Compute(byte[] bytes)
        {
            // The register starts at all ones and is inverted at the end, so an empty input gives
            // 0xFFFFFFFF ^ 0xFFFFFFFF = 0.
            uint crc = 0xFFFFFFFFu;
            foreach (byte b in bytes)
            {
                uint idx = (crc ^ b) & 0xFF;
                crc = (crc >> 8) ^ Table[idx];
            }
            return crc ^ 0xFFFFFFFFu;
        }

        public static uint Compute(string text)
            => Compute(System.Text.Encoding.UTF8.GetBytes(text));
    }
}
