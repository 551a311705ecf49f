/*
 * A report field that always yields the same single byte.
 */
namespace LanleLio.Reports.Field
{
    public sealed class ConstByteField : IReportField
    {
        private readonly byte _value;
        public ConstByteField(byte value) => _value = value;

        public byte[] GetBytes() => new[] { _value };
    }
}
