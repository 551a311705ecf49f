/*
 * Records a replay. Each Write call appends a compressed JSON record of a value, and when a
 * capture rate is set, screenshots arrive through CaptureReady and are appended as picture
 * records. The first Write creates the file with a header and starts capture. Each record's offset
 * is kept in memory, and Close writes the offsets to the companion index file, whose name has
 * "idx" appended, linking each data record to the latest screenshot before it. Write, CaptureReady
 * and Close all lock the instance, so records from the two sources never interleave mid-write.
 * ReplayIndexReader reads the result and also calls WriteEntries to rebuild a missing index.
 */
using GameReaderCommon.Replays;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;

namespace GameReaderCommon.Replays
{
    public class ReplayWriter<T>
    {
        /// <summary>
        /// Null until the first Write and again after Close.
        /// </summary>
        FileStream fileStream;
        JsonSerializer serializer;
        /// <summary>
        /// Offsets of every record written so far, in file order; Close needs them to build the
        /// index.
        /// </summary>
        List<ReplayFileEntry> entries = new List<ReplayFileEntry>();
        public T Data;
        ScreenCapture ScreenCapture;
        /// <summary>
        /// Set by each Write and cleared by each stored screenshot, so at most one screenshot is
        /// kept between two data records.
        /// </summary>
        public bool DataAppendSinceLastCapture;

        public ReplayWriter(string fileName, string[] processNames, int CaptureFPS, string captureDeviceName = null, ReplayMetadata metadata = null)
        {
            FileName = fileName;
            ProcessNames = processNames;
            this.CaptureFPS = CaptureFPS;
            // The metadata is written beside the file by the game manager when recording ends.
            CaptureDeviceName = captureDeviceName;

            serializer = new JsonSerializer();
        }

        public string FileName { get; }
        public string[] ProcessNames { get; }
        public int CaptureFPS { get; }
        public string CaptureDeviceName { get; }
        public DateTime? WriteStart { get; private set; }
        public DateTime LastWrite { get; private set; }

        public void Write(T value)
        {
            lock (this)
            {
                // The header is 4 version bytes, a type byte 0, and an Int32 length of 10000
                // followed by 10000 zero bytes. Readers skip it as one record of type 0, so data
                // records start at offset 10009.
                if (fileStream == null)
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(FileName));

                    fileStream = new FileStream(FileName, FileMode.Create, FileAccess.ReadWrite);
                    WriteStart = DateTime.Now;

                    //Version Number
                    fileStream.WriteByte(70);
                    fileStream.WriteByte(70);
                    fileStream.WriteByte(48);
                    fileStream.WriteByte(49);

                    //Type
                    fileStream.WriteByte(0);

                    //Index position
                    fileStream.Write(BitConverter.GetBytes(10000), 0, 4);

                    //We initialize fileStream with 10000 null bytes for future uses
                    fileStream.Write(new byte[10000], 0, 10000);

                    //Start Screen Capture if desired
                    if (CaptureFPS > 0)
                    {
                        // Capture starts with the first record, so no screenshot is taken before
                        // any data exists.
                        ScreenCapture = new ScreenCapture(CaptureFPS, 2, CaptureDeviceName);
                        ScreenCapture.CaptureReady = CaptureReady;
                    }
                }

                LastWrite = DateTime.Now;

                // Type names are embedded so that deserialization can recreate derived types, and
                // null members are left out; Zip then deflates the JSON.
                var data = Zip(Newtonsoft.Json.JsonConvert.SerializeObject(value, new JsonSerializerSettings() { TypeNameHandling = TypeNameHandling.Objects, NullValueHandling = NullValueHandling.Ignore }));
                // The offset is taken before writing, so it points at the type byte, as
                // ReplayIndexReader expects.
                entries.Add(new ReplayFileEntry()
                {
                    EntryType = 1,
                    EntryPosition = fileStream.Position,
                });

                // Record layout: type byte 1, the Int32 length of the compressed data, then the
                // data.
                fileStream.WriteByte(1);

                fileStream.Write(BitConverter.GetBytes(data.Length), 0, 4);
                fileStream.Write(data, 0, data.Length);

                DataAppendSinceLastCapture = true;
            }
        }

        public void CaptureReady(byte[] data)
        {
            lock (this)
            {
                // A screenshot is dropped if it arrives before any data, after Close, or with no
                // new data since the previous screenshot.
                if (DataAppendSinceLastCapture && fileStream != null)
                {
                    entries.Add(new ReplayFileEntry()
                    {
                        EntryType = 2,
                        EntryPosition = fileStream.Position,
                    });
                    fileStream.WriteByte(2);
                    fileStream.Write(BitConverter.GetBytes(data.Length), 0, 4);
                    fileStream.Write(data, 0, data.Length);

                    DataAppendSinceLastCapture = false;
                }
            }
        }

        /// <summary>
        /// Produces raw deflate without a header, which ReplayReader.DecodeData inflates. The
        /// DeflateStream must be disposed before ToArray so that its last block is flushed into
        /// output.
        /// </summary>
        public static byte[] Zip(string str)
        {
            using (var input = new MemoryStream(Encoding.UTF8.GetBytes(str)))
            {
                using (var output = new MemoryStream())
                {
                    using (var stream = new DeflateStream(output, CompressionMode.Compress))
                    {
                        input.CopyTo(stream);
                    }
                    return output.ToArray();
                }
            }
        }
        public void Close()
        {
            lock (this)
            {
                if (fileStream != null)
                {
                    // Capture stops before the index is written.
                    ScreenCapture?.Dispose();

                    fileStream.Flush();
                    // The index goes to a separate file; the data file gets nothing appended.
                    WriteEntries(entries, FileName);
                    fileStream.Flush();

                    fileStream.Close();
                    fileStream.Dispose();
                    fileStream = null;
                }
            }
        }

        /// <summary>
        /// Sets PicturePosition on the passed entries in place. Example: entries data@10009,
        /// picture@12000, data@15000 give the first data record picture offset 0 and the second
        /// 12000. Only type-1 records go to the index, each 17 bytes long, after a 5-byte header
        /// made of version byte 1 and an Int32.
        /// </summary>
        internal static void WriteEntries(List<ReplayFileEntry> entries, String replayfilename)
        {
            ReplayFileEntry lastScreenCaptureEntry = null;

            foreach (var entry in entries)
            {
                if (entry.EntryType == 2)
                {
                    lastScreenCaptureEntry = entry;
                }

                if (entry.EntryType == 1)
                {
                    // 0 means no screenshot yet, and ReplayReader then clears the preview.
                    entry.PicturePosition = lastScreenCaptureEntry?.EntryPosition ?? 0;
                }
            }

            var recordsLines = entries.Where(i => i.EntryType == 1).ToList();

            using (FileStream fileStreamIdx = new FileStream(replayfilename + "idx", FileMode.Create))
            {
                fileStreamIdx.WriteByte(1);
                // Stores the byte length of the entries (count × 17), not the count;
                // ReplayIndexReader derives the count from the file length instead.
                fileStreamIdx.Write(BitConverter.GetBytes(recordsLines.Count * 17), 0, 4);

                foreach (var recordLine in recordsLines)
                {
                    fileStreamIdx.WriteByte((byte)recordLine.EntryType);

                    fileStreamIdx.Write(BitConverter.GetBytes(recordLine.EntryPosition), 0, 8);
                    fileStreamIdx.Write(BitConverter.GetBytes(recordLine.PicturePosition), 0, 8);
                }
            }
        }
    }
}
