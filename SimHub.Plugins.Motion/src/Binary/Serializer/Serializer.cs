/*
 * Reads a compact binary stream of records in which each field is tagged with a two-byte index.
 * CompactBinary keeps the registered field descriptors both as a list and as a dictionary keyed by
 * tag. It also holds two-byte marker values below 1000 and helpers that copy structs to and from
 * raw bytes. The deserializer reads a CompactBinaryHeader struct and optionally loads JSON
 * metadata from the position it names. It then rewinds to just after the header so that
 * ReadRecords can stream records.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using Newtonsoft.Json;

namespace SimHub.Plugins.Motion.Binary.Serializer
{
    public abstract class CompactBinary<ContainerType>
    {
        /// <summary>
        /// Field tags are the registered index plus 1000, so any value below 1000 is a marker and
        /// any value at or above it is a field tag. Registered indexes must stay below 64536, or
        /// the ushort cast wraps.
        /// </summary>
        protected const ushort offset = 1000;

        // special indexes for markers

        protected static readonly byte[] EndOfRecord = BitConverter.GetBytes((ushort)(1 + 2));
        protected static readonly byte[] MetadataRecord = BitConverter.GetBytes((ushort)(2 + 2));
        protected static readonly byte[] NewKeyRecord = BitConverter.GetBytes((ushort)2);
        protected static readonly byte[] NewRecord = BitConverter.GetBytes((ushort)1);

        public static T ReadStruct<T>(BinaryReader br)
        {
            var bytes = br.ReadBytes(Marshal.SizeOf(typeof(T)));
            // Pinning keeps the array at a fixed address while PtrToStructure copies its bytes
            // into a new T.
            var ptr = GCHandle.Alloc(bytes, GCHandleType.Pinned);
            T obj = (T)Marshal.PtrToStructure(
                ptr.AddrOfPinnedObject(),
                typeof(T));
            ptr.Free();
            return obj;

        }
        public void AddField<FieldType>(ushort fieldIndex, Func<ContainerType, FieldType> valueReader, Action<ContainerType, FieldType> valueSetter)
        {
            fields.Add(new FieldDescriptor<ContainerType, FieldType>((ushort)(fieldIndex + offset), valueReader, valueSetter));
            // The dictionary is rebuilt on every call, and ToDictionary throws ArgumentException
            // on a repeated tag.
            fieldsIndex = fields.ToDictionary(i => i.FieldIndex, i => i);
        }

        protected static T ByteToType<T>(BinaryReader reader)
        {
            var dataArray = reader.ReadBytes(Marshal.SizeOf(typeof(T)));
            var dataPointer = GCHandle.Alloc(dataArray, GCHandleType.Pinned);
            var returnData = (T)Marshal.PtrToStructure(
              dataPointer.AddrOfPinnedObject(),
              typeof(T));
            dataPointer.Free();
            return returnData;
        }

        protected byte[] ConvertPacketToByteArray<T>(T packet)
        {
            var objSize = Marshal.SizeOf<T>(packet);
            var objBytes = new byte[objSize];
            var ptr = Marshal.AllocHGlobal(objSize);
            Marshal.StructureToPtr(packet, ptr, false);
            Marshal.Copy(ptr, objBytes, 0, objSize);
            Marshal.FreeHGlobal(ptr);
            return objBytes;
        }

        protected List<FieldDescriptor<ContainerType>> fields = new List<FieldDescriptor<ContainerType>>();
        protected Dictionary<ushort, FieldDescriptor<ContainerType>> fieldsIndex;
    }

    public class CompactBinaryDeserializer<ContainerType, MetadataType> : CompactBinary<ContainerType>, IDisposable
    {
        FileStream fileStream;
        BinaryReader binaryReader;
        internal CompactBinaryHeader Header { get; }
        public int KeyFrames { get; }
        public long Count => Header.RecordCount;
        public MetadataType MetaData { get; private set; }

        public CompactBinaryDeserializer(string fileName)
        {
            fileStream = File.OpenRead(fileName);
            binaryReader = new BinaryReader(fileStream);
            Header = ReadStruct<CompactBinaryHeader>(binaryReader);
            if (Header.MetadataPosition > 0)
            {
                // The +2 skips the two-byte marker stored before the metadata. ReadString then
                // reads a length-prefixed string holding the JSON.
                fileStream.Seek(Header.MetadataPosition +2, SeekOrigin.Begin); // skip the delimiter
                var str =binaryReader.ReadString();
                MetaData = JsonConvert.DeserializeObject<MetadataType>(str);
            }
            // Reposition to the first record, right after the fixed-size header, because reading
            // the metadata moved the stream.
            fileStream.Seek(Marshal.SizeOf(typeof(CompactBinaryHeader)), SeekOrigin.Begin);

        }

        public IEnumerable<ContainerType> ReadRecords()
        {
            var headerBytes = new byte[2];

            // The first marker is read before the loop. Each pass then consumes one record and
            // leaves the next marker in header. A marker of 3 (EndOfRecord) or the end of the
            // stream ends the sequence.
            var header = ReadUint16(headerBytes);
            while (fileStream.Position < fileStream.Length)
            {
                if (header == 3)
                    break;

                if (header < offset)
                {
                    // The container type needs a public parameterless constructor. Any marker
                    // below 1000 other than 3 starts a record, so 1, 2 and 4 are all handled the
                    // same way here.
                    var model = (ContainerType)Activator.CreateInstance(typeof(ContainerType));
                    
                    header = ReadUint16(headerBytes);
                    
                    while (header >= offset)
                    {
                        // A tag with no registered field throws KeyNotFoundException, so AddFields
                        // must run before reading. The loop stops at the first value below 1000,
                        // which becomes the next marker.
                        fieldsIndex[header].Read(binaryReader);
                        header = ReadUint16(headerBytes);
                    }
                    foreach (var fieldDescriptor in fields)
                    {
                        fieldDescriptor.AssignCurrentValue(model);
                    }
                    yield return model;
                }
                else
                {
                    // A field tag found where a marker is expected cannot be parsed.
                    throw new Exception();
                }
            }
        }

        private ushort ReadUint16(byte[] headerBytes)
        {
            fileStream.Read(headerBytes, 0, 2);
            var header = BitConverter.ToUInt16(headerBytes, 0);
            return header;
        }

        public void Dispose()
        {
            fileStream?.Dispose();
            fileStream = null;
        }


    }
}
