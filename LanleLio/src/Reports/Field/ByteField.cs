/*
 * Turns a byte read from a callback into report bytes on every call.
 */
using System;
using System.Text;

namespace LanleLio.Reports.Field
{
    public sealed class ByteField : IReportField
    {
        private readonly Func<byte> _valueProvider;
        public ByteField(Func<byte> provider) => _valueProvider = provider;

        /// <summary>
        /// The byte goes through BitConverter's short overload, so it takes two bytes, the value
        /// then 00 on little-endian machines.
        /// </summary>
        public byte[] GetBytes() => BitConverter.GetBytes(_valueProvider()); // widen to short for HID
    }
}
