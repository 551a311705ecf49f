/*
 * Turns a HidDevice into an IHIDStreamWrapper: fake devices get the logging mock, real ones get
 * their opened stream wrapped. A params Write shortcut is also provided.
 */
using HidSharp;
using LanleLio.FakeHid;

namespace LanleLio.HIDWrapper
{
    public static class HidDeviceExtensions
    {
        /// <summary>
        /// params lets callers pass report bytes inline, so Write(0x01, 0x02) sends a two-byte
        /// array through Write(byte[]).
        /// </summary>
        public static void Write(this IHIDStreamWrapper wrapper, params byte[] data)
        {
            wrapper.Write(data);
        }

        public static bool TryOpenWrapper(this HidDevice device, out IHIDStreamWrapper stream)
        {
            // A fake device has no stream to open; it gets the logging mock instead.
            if (device is FakeHidDevice fake)
            {
                stream = new MockLoggingHIDStreamWrapper(fake);
                return true;
            }
            var result = device.TryOpen(out var s);
            if (result)
            {
                stream = new HIDStreamWrapper(s);
                return result;
            }
            else
            {
                // On failure the out value is null, so callers must check the result before using
                // it.
                stream = null;
                return result;
            }
        }
    }
}
