using HidSharp;
using System;

namespace LanleLio.FakeHid
{
    /// <summary>
    /// Thin pass-through over a real HidStream so drivers depend on IHIDStreamWrapper instead;
    /// every call forwards unchanged.
    /// </summary>
    public class HIDStreamWrapper : IDisposable, IHIDStreamWrapper
    {
        private HidStream stream;

        public HIDStreamWrapper(HidStream stream)
        {
            this.stream = stream;
        }
        /// <summary>
        /// Disposing the wrapper disposes the underlying stream, so the wrapper owns it.
        /// </summary>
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
    }
}
