using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using SimHub.Plugins.ExternalSims.Fields;
using SimHub.Plugins.ExternalSims.Fields.CustomFields;
using SimHub.Plugins.ExternalSims.Fields.StandardFields;

namespace SimHub.Plugins.ExternalSims.Parser
{
    /// <summary>
    /// Reads the packets of one manifest: the packed header, then each field of the definition in
    /// order, back to back, little-endian.
    /// </summary>
    public class ExternalSimTelemetryParser
    {
        /// <summary>
        /// This is the unmanaged size of the packed header. Parse starts reading fields at this
        /// offset, and GetExpectedPacketLength adds it to the field lengths.
        /// </summary>
        public static readonly int HeaderSize = Marshal.SizeOf(typeof(TelemetryHeader));

        public ExternalSimTelemetryParser(ExternalSimManifest manifest)
        {
            Manifest = manifest;
        }

        public ExternalSimManifest Manifest { get; }

        /// <summary>
        /// Fixed size of a wire type; 0 for the types whose length is given by the field.
        /// </summary>
        public static int SizeOf(BinaryDataType type)
        {
            switch (type)
            {
                case BinaryDataType.Int8:
                case BinaryDataType.Byte: return 1;
                case BinaryDataType.Int16:
                case BinaryDataType.UInt16: return 2;
                case BinaryDataType.Int32:
                case BinaryDataType.UInt32:
                case BinaryDataType.Float32: return 4;
                case BinaryDataType.UInt64:
                case BinaryDataType.Double: return 8;
                default: return 0;
            }
        }

        public static int GetExpectedPacketLength(ExternalSimManifest manifest)
        {
            // Each field adds its description's Length. A Length that disagrees with SizeOf for a
            // fixed type shifts every later field. Example: header H plus a Float32 (4) and a
            // 16-byte string gives H + 20.
            return HeaderSize + manifest.TelemetryDefinition.Fields.Sum(f => f.ToFieldDescription().Length);
        }

        /// <summary>
        /// Checks a packet against the manifest: game, then length, then telemetry signature. The
        /// header is returned whenever the packet is long enough to hold one.
        /// </summary>
        public Tuple<ParseStatus, TelemetryHeader> GetStatus(byte[] data)
        {
            // A packet this short cannot hold a header, so none is read and the default header is
            // returned.
            if (data == null || data.Length < HeaderSize)
                return Tuple.Create(ParseStatus.WrongLenght, default(TelemetryHeader));

            var header = ReadHeader(data);
            if (header.GameSignature != Manifest.GameSignature)
                return Tuple.Create(ParseStatus.WrongGame, header);
            // The length is checked against Manifest.PacketLength exactly, not against
            // GetExpectedPacketLength, so the two must agree for packets to pass.
            if (data.Length != Manifest.PacketLength)
                return Tuple.Create(ParseStatus.WrongLenght, header);
            if (header.TelemetrySignature != Manifest.TelemetrySignature)
                return Tuple.Create(ParseStatus.WrongSignature, header);
            return Tuple.Create(ParseStatus.Valid, header);
        }

        /// <summary>
        /// Telemetry is null unless the status is Valid.
        /// </summary>
        public (ParseStatus Status, ExternalSimTelemetry Telemetry) Parse(byte[] data)
        {
            var status = GetStatus(data);
            if (status.Item1 != ParseStatus.Valid)
                return (status.Item1, null);

            var result = new ExternalSimTelemetry { Header = status.Item2 };
            int offset = HeaderSize;
            // The field list is copied before the loop, so the loop reads from that copy.
            foreach (var field in Manifest.TelemetryDefinition.Fields.ToList())
            {
                var description = field.ToFieldDescription();
                var value = ReadField(data, offset, description);
                // The offset advances before the null check, so a field of an unread type still
                // keeps later fields aligned.
                offset += description.Length;
                if (value == null) continue;

                // If two fields share a field type or a custom name, the later one overwrites the
                // earlier.
                if (field is StandardField sf)
                    result.Telemetry[sf.FieldType] = value;
                else if (field is CustomTelemetryField cf && cf.Name != null)
                    result.CustomFields[cf.Name] = value;
            }
            return (ParseStatus.Valid, result);
        }

        /// <summary>
        /// A zeroed packet of the manifest's layout, carrying its signatures, read back.
        /// </summary>
        public ExternalSimTelemetry GetSampleTelemetry()
        {
            // Any other bytes stay zero, so numbers read as 0 and strings as empty.
            var data = new byte[Manifest.PacketLength];
            // The sample passes GetStatus only if ReadHeader finds the game signature at offset 0
            // and the telemetry signature at offset 4.
            BitConverter.GetBytes(Manifest.GameSignature).CopyTo(data, 0);
            BitConverter.GetBytes(Manifest.TelemetrySignature).CopyTo(data, 4);
            // If PacketLength disagrees with what GetStatus accepts, Parse reports a non-Valid
            // status and the sample is null.
            return Parse(data).Telemetry;
        }

        private static TelemetryHeader ReadHeader(byte[] data)
        {
            // The array is pinned so the GC cannot move it while PtrToStructure reads from its
            // address.
            var handle = GCHandle.Alloc(data, GCHandleType.Pinned);
            try
            {
                return (TelemetryHeader)Marshal.PtrToStructure(handle.AddrOfPinnedObject(), typeof(TelemetryHeader));
            }
            finally
            {
                // The pin is freed in finally, so a failed read does not leave the array pinned.
                handle.Free();
            }
        }

        private static IField ReadField(byte[] data, int offset, FieldDescription f)
        {
            switch (f.BinaryDataType)
            {
                // BitConverter reads in the host's byte order, so the little-endian wire format
                // reads correctly only on little-endian hosts.
                case BinaryDataType.Int8: return new Int8Field { TypedValue = (sbyte)data[offset] };
                case BinaryDataType.Byte: return new ByteField { TypedValue = data[offset] };
                case BinaryDataType.Int16: return new Int16Field { TypedValue = BitConverter.ToInt16(data, offset) };
                case BinaryDataType.UInt16: return new UInt16Field { TypedValue = BitConverter.ToUInt16(data, offset) };
                case BinaryDataType.Int32: return new Int32Field { TypedValue = BitConverter.ToInt32(data, offset) };
                case BinaryDataType.UInt32: return new UInt32Field { TypedValue = BitConverter.ToUInt32(data, offset) };
                case BinaryDataType.UInt64: return new UInt64Field { TypedValue = BitConverter.ToUInt64(data, offset) };
                case BinaryDataType.Float32: return new Float32Field { TypedValue = BitConverter.ToSingle(data, offset) };
                case BinaryDataType.Double: return new DoubleField { TypedValue = BitConverter.ToDouble(data, offset) };
                case BinaryDataType.UTF8String:
                    // Zero-terminated; a string filling its whole slot has no terminator.
                    int end = Array.IndexOf(data, (byte)0, offset, f.Length);
                    // The count is bounded by the slot. Example: an 8-byte slot at offset 20 with
                    // its first zero at 23 gives a count of 3. With no zero, the count is the full
                    // 8.
                    int count = (end < 0 ? offset + f.Length : end) - offset;
                    return new StringField { TypedValue = Encoding.UTF8.GetString(data, offset, count) };
                default:
                    // Unknown types give null. Parse skips them but still advances by their
                    // Length.
                    return null;
            }
        }
    }
}
