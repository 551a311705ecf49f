/*
 * Writes records to a file as deltas: the constructor reserves a header, each AddRecord appends a
 * record holding only the fields whose value changed (every KeyFrames-th record holds all fields),
 * and Dispose ends the record area, appends optional JSON metadata and rewrites the header in
 * place. Calls go constructor, AddRecord any number of times, then Dispose once, since only
 * Dispose writes the real header.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;

namespace SimHub.Plugins.Motion.Binary.Serializer
{
    public class CompactBinarySerializer<ContainerType, TMetaData> : CompactBinary<ContainerType>, IDisposable
    {
        /// <summary>
        /// File offset of each record's start marker, one per AddRecord call; its count picks key
        /// frames and becomes the header's RecordCount.
        /// </summary>
        List<long> recordsIndex { get; } = new List<long>();

        List<long> keyrecordsIndex { get; } = new List<long>();

        FileStream fileStream;
        BinaryWriter binaryWriter;
        private readonly long dataTypeId;
        private readonly long dataVersion;

        public CompactBinarySerializer(string fileName, int keyFrames, long dataTypeId, long dataVersion  )
        {
            fileStream = File.Create(fileName);
            binaryWriter = new BinaryWriter(fileStream);
            // A default header reserves space so records start after it; Dispose seeks to 0 and
            // overwrites this region once the count and metadata position are known.
            var headerBytes = ConvertPacketToByteArray(default(CompactBinaryHeader));
            fileStream.Write(headerBytes, 0, headerBytes.Length);
            KeyFrames = keyFrames;
            this.dataTypeId = dataTypeId;
            this.dataVersion = dataVersion;
        }

        public int KeyFrames { get; }

        public TMetaData Metadata { get; set; }


        public int Count => recordsIndex.Count;

        public void AddRecord(ContainerType item)
        {
            // KeyFrames must be nonzero or the modulo throws; with KeyFrames = 10, records 0, 10,
            // 20 and so on are key frames.
            var isKeyFrame = recordsIndex.Count % KeyFrames == 0;

            recordsIndex.Add(fileStream.Position);
            if (isKeyFrame)
                keyrecordsIndex.Add(fileStream.Position);
            fileStream.Write(isKeyFrame ? CompactBinary<ContainerType>.NewKeyRecord : CompactBinary<ContainerType>.NewRecord, 0, 2);

            foreach (var field in fields)
            {
                // SetCurrentValue sits left of || so it runs for every record; with isKeyFrame
                // first, short-circuiting would skip it on key frames.
                if (field.SetCurrentValue(item) == EqualityResult.Changed || isKeyFrame)
                {
                    fileStream.Write(field.FieldIndexBytes, 0, field.FieldIndexBytes.Length);
                    field.WriteCurrentValue(binaryWriter);
                }
            }
        }

        public void Dispose()
        {
            fileStream.Write(EndOfRecord, 0, 2);


            var header = new CompactBinaryHeader
            {
                DataTypeId = dataTypeId,
                RecordCount = recordsIndex.Count,
                Version = dataVersion
            };

            if (Metadata != null)
            {
                // MetadataPosition points at the metadata marker; without Metadata it keeps its
                // default value.
                header.MetadataPosition = fileStream.Position;
                fileStream.Write(MetadataRecord, 0, 2);
                // BinaryWriter writes the JSON text with a length prefix, so a reader can take
                // exactly that many bytes.
                binaryWriter.Write(JsonConvert.SerializeObject(Metadata));
                fileStream.Write(EndOfRecord, 0, 2);
      
                fileStream.Flush();
            }
            fileStream.Position = 0;

            // update header index information
            var headerBytes = ConvertPacketToByteArray(header);
            fileStream.Write(headerBytes, 0, headerBytes.Length);
            fileStream.Flush();

            fileStream?.Dispose();
            binaryWriter?.Dispose();
            fileStream = null;
          
        }
    }
}
