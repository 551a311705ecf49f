/*
 * Holds one outgoing datagram and turns it into the bytes written to the port: the header twice,
 * then packet id, length, payload and CRC. ArqSerial fills the fields, computes the CRC over id,
 * length and payload, and keeps the object queued for resending.
 */
using System.Collections.Generic;

namespace ArqSerialLib
{
    /// <summary>
    /// Private class used for any type of transport
    /// </summary>
    internal class DataGram
    {
        public byte Header = 1;
        /// <summary>
        /// The first datagram of a stream gets 255, and later ones cycle through 0 to 128.
        /// </summary>
        public byte PacketId;
        public byte Length;
        public byte[] Data;
        public byte CRC;
        public byte Terminator = 1;
        
        private bool escape;

        public IEnumerable<byte> GetData()
        {
            // With escaping off, a frame is five bytes plus the payload, so a 10-byte payload
            // gives 15 bytes.
            yield return this.Header;
            yield return this.Header;


            // With escaping on, a 1 or 2 here is sent twice.
            if (this.escape)
                if (this.PacketId == 1 || this.PacketId == 2)
                    yield return this.PacketId;

            yield return this.PacketId;

            if (this.escape)
                if (this.Length == 1 || this.Length == 2)
                    yield return this.Length;

            yield return this.Length;

            foreach (byte t in this.Data)
            {
                if (this.escape)
                {
                    // escape 1 and 2 within the data with a leading 2
                    if (t == 1 || t == 2)
                        yield return 2;
                }

                yield return t;
            }

            if (this.escape)
                // escape 1 and 2 in the checksum with a leading 2
                if (this.CRC == 1 || this.CRC == 2)
                    yield return 2;

            yield return this.CRC;
        }
    }
}
