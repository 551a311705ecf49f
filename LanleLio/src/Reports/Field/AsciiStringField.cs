/*
 * Encodes a string from a callback as ASCII into a fixed-size field, reading the value on every
 * call.
 */
using System;
using System.Text;

namespace LanleLio.Reports.Field
{
    public sealed class AsciiStringField : IReportField
    {
        private readonly Func<string> _valueProvider;
        private readonly int _length;

        public AsciiStringField(Func<string> provider, int length)
        {
            _valueProvider = provider;
            _length = length;
        }

        /// <summary>
        /// Null counts as empty, and characters outside ASCII become question marks. Longer text is
        /// cut and shorter text is zero-padded: ABC with length 5 gives 41 42 43 00 00.
        /// </summary>
        public byte[] GetBytes()
        {
            var s = _valueProvider() ?? string.Empty;
            var raw = Encoding.ASCII.GetBytes(s);
            var buf = new byte[_length];
            Array.Copy(raw, buf, Math.Min(raw.Length, _length));
            return buf;
        }
    }

}
