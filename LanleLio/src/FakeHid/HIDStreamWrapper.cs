/*
 * Forwards each stream operation to a wrapped HidSharp HidStream, so callers working through
 * IHIDStreamWrapper talk to a real device. Read and GetFeature accept mock arguments but ignore
 * them here, so the device always supplies the data. Dispose and Close both act on the same
 * wrapped stream.
 */
using HidSharp;
using System;

namespace LanleLio.HIDWrapper
{
    public class HIDStreamWrapper : IDisposable, IHIDStreamWrapper
    {
        private HidStream stream;

        public HIDStreamWrapper(HidStream stream)
        {
            // The stream is held, not opened here; disposing this wrapper disposes it for any
            // other holder too.
            this.stream = stream;
        }
        public void Dispose()
        {
            stream.Dispose();
        }

        public void Write(byte[] buffer, int offset, int count)
        {
            stream.Write(buffer, offset, count);
        }

        public void Write(byte[] buffer)
        {
            stream.Write(buffer);
        }
        public void Close()
        {
            stream.Close();
        }

        public int ReadTimeout
        {
            get => stream.ReadTimeout;
            set => stream.ReadTimeout = value;
        }

        public int WriteTimeout
        {
            get => stream.WriteTimeout;
            set => stream.WriteTimeout = value;
        }

        /// <summary>
        /// Reads the next input report from the device; the mock bytes are for mock streams only.
        /// </summary>
        public byte[] Read(byte[] mockBytes = null)
        {
            return stream.Read();
        }

        public void GetFeature(byte[] buffer, byte[] mockReply = null)
        {
            // mockReply is ignored; the device fills buffer with its feature report.
            stream.GetFeature(buffer);
        }

        public void SetFeature(byte[] buffer)
        {
            stream.SetFeature(buffer);
        }

        public void SetFeature(byte[] buffer, int offset, int count)
        {
            stream.SetFeature(buffer, offset, count);
        }
    }
}
