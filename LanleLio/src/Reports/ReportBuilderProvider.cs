/*
 * Defines a report as a chain of typed fields and builds its bytes through ReportBuilder each time
 * GetReport is called. Because of this, the value functions are read when the report is built, not
 * when they are added. Each Add method appends one field after the ones before it and returns this
 * instance so calls can be chained. ClearFields empties the list so the layout can be built again.
 */
using System;
using LanleLio.Reports.Field;

namespace LanleLio.Reports
{
    public sealed class ReportBuilderProvider : ReportProviderBase
    {
        private readonly ReportBuilder _builder = new ReportBuilder();

        public ReportBuilderProvider(Guid? providerId = null)
        {
            // Without an id, the random Guid from the base class stays. A fixed id gives the
            // provider a stable identity, which ReportManager uses as the key for its send times
            // and last bytes.
            if (providerId.HasValue) ProviderId = providerId.Value;
        }

        public override byte[] GetReport() => _builder.Build();

        public ReportBuilderProvider AddConst(byte value)
        {
            _builder.AddField(new ConstByteField(value));
            return this;
        }

        public ReportBuilderProvider AddInt16(Func<short> valueProvider)
        {
            _builder.AddField(new Int16Field(valueProvider));
            return this;
        }
        public ReportBuilderProvider AddSByte(Func<sbyte> valueProvider)
        {
            _builder.AddField(new SByteField(valueProvider));
            return this;
        }

        public ReportBuilderProvider AddFloat(Func<float> valueProvider)
        {
            _builder.AddField(new FloatField(valueProvider));
            return this;
        }

        public ReportBuilderProvider AddByte(Func<byte> valueProvider)
        {
            _builder.AddField(new ByteField(valueProvider));
            return this;
        }

        public ReportBuilderProvider AddAsciiString(Func<string> valueProvider, int length)
        {
            _builder.AddField(new AsciiStringField(valueProvider, length));
            return this;
        }

        public ReportBuilderProvider ClearFields()
        {
            _builder.Clear();
            return this;
        }
    }
}
