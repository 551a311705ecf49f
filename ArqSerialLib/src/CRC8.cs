namespace ArqSerialLib
{
    /// <summary>
    /// Class that computes a relatively limitated CRC8 but relatively fast
    /// </summary>
    public static class CRC8
    {
        private const byte poly = 0xD5;
        private static byte[] table;

        /// <summary>
        /// Builds a lookup table of every byte value shifted through the polynomial MSB first, so
        /// each input byte costs one lookup.
        /// </summary>
        static CRC8()
        {
            table = new byte[256];
            for (int i = 0; i < 256; ++i)
            {
                int temp = i;
                for (int j = 0; j < 8; ++j)
                {
                    if ((temp & 0x80) != 0)
                    {
                        // Bits above 8 are dropped when stored as byte.
                        temp = (temp << 1) ^ poly;
                    }
                    else
                    {
                        temp <<= 1;
                    }
                }
                table[i] = (byte)temp;
            }
        }

        /// <summary>
        /// Compute a CRC sum for byte array
        /// </summary>
        /// <param name="bytes"></param>
        /// <returns></returns>
        public static byte ComputeChecksum(params byte[] bytes)
        {
            byte crc = 0x00;
            // Null or empty input yields 0.
            if (bytes != null && bytes.Length > 0)
            {
                foreach (byte b in bytes)
                {
                    crc = table[crc ^ b];
                }
            }
            return crc;
        }

        /// <summary>
        /// Compute a CRC sum for an array of combined byte arrays
        /// </summary>
        /// <param name="bytes1"></param>
        /// <param name="bytes2"></param>
        /// <returns></returns>
        public static byte ComputeChecksum(byte[] bytes1, byte[] bytes2)
        {
            byte crc = 0x00;
            if (bytes1 != null && bytes1.Length > 0)
            {
                foreach (byte b in bytes1)
                {
                    crc = table[crc ^ b];
                }
            }
            if (bytes2 != null && bytes2.Length > 0)
            {
                foreach (byte b in bytes2)
                {
                    crc = table[crc ^ b];
                }
            }
            return crc;
        }

        /// <summary>
        /// Feeds one byte into a running checksum; start with 0 to match ComputeChecksum.
        /// </summary>
        public static byte UpdateCRC(byte crc, byte val)
        {
            return table[crc ^ val];
        }
    }
}
