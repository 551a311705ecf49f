/*
 * Keeps one reusable byte array per owner object in each of two weak tables. An owner can hold a
 * rotate buffer and a send buffer at the same time, and both go away with the owner. A cached
 * array is returned only while its length matches the request.
 */
using System.Runtime.CompilerServices;
using TaltaZa.Extensions.DictionnaryExtensions;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.BitmapDisplay
{
    class BufferHelpers
    {
        static ConditionalWeakTable<object, byte[]> RotateArrays = new ConditionalWeakTable<object, byte[]>();
        static ConditionalWeakTable<object, byte[]> SendBuffers = new ConditionalWeakTable<object, byte[]>();

        public static byte[] GetRotateBuffer(object requirer, int length)
        {
            return GetBuffer(requirer, RotateArrays, length);
        }

        public static byte[] GetSendBuffers(object requirer, int length)
        {
            return GetBuffer(requirer, SendBuffers, length);
        }

        public static byte[] GetBuffer(object requirer, ConditionalWeakTable<object, byte[]> source, int length)
        {
            var buffer = source.GetOrAdd(requirer, () => new byte[length]);

            // A size change replaces the array. For example, a cached 1,536,000-byte buffer asked
            // for 522,240 bytes is dropped and a new one made. Reused arrays keep their old
            // contents.
            if (buffer.Length != length)
            {
                source.Remove(requirer);
                buffer = source.GetOrAdd(requirer, () => new byte[length]);
            }

            return buffer;
        }
    }
}
