/*
 * Writes a float from a callback as its four IEEE 754 bytes in the machine's byte order.
 */
using System;

namespace LanleLio.Reports.Field
{
    public sealed class FloatField : IReportField
    {
        private readonly Func<float> _valueProvider;
        public FloatField(Func<float> provider) => _valueProvider = provider;

        public byte[] GetBytes() => BitConverter.GetBytes(_valueProvider());
    }
}
