/*
 * Writes a 16-bit integer from a callback as two bytes in the machine's byte order, reading it on
 * every call.
 */
using System;

namespace LanleLio.Reports.Field
{
    public sealed class Int16Field : IReportField
    {
        private readonly Func<short> _valueProvider;
        public Int16Field(Func<short> provider) => _valueProvider = provider;

        public byte[] GetBytes() => BitConverter.GetBytes(_valueProvider());
    }
}
