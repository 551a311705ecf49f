/*
 * Turns a signed byte read from a callback into report bytes on every call.
 */
using System;

namespace LanleLio.Reports.Field
{
    public sealed class SByteField : IReportField
    {
        private readonly Func<sbyte> _valueProvider;
        public SByteField(Func<sbyte> provider) => _valueProvider = provider;

        /// <summary>
        /// Sign extension applies, so on little-endian machines -1 gives FF FF and 5 gives 05 00.
        /// </summary>
        public byte[] GetBytes() => BitConverter.GetBytes(_valueProvider()); // widen to short for HID
    }
}
