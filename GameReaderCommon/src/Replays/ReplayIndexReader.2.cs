/*
 * Reads a replay made of two files: a data file and a companion file whose name is the data file's
 * name with "idx" appended. The data file is a run of records, each a one-byte type, an Int32
 * length and that many bytes. The companion holds a 5-byte header and then one 17-byte entry per
 * data record, giving the record's type, its offset in the data file and the offset of the picture
 * record in force. Opening reads the data file header and, if the companion exists, counts its
 * entries. ReadEntry looks up an entry and reads the record length from the data file, and then
 * ReadData or ReadPicture fetch the bytes. Without a companion, Upgrade rebuilds it by walking the
 * data file and then reopens both streams.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace GameReaderCommon.Replays
{
    public class ReplayIndexReader
    {
        /// <summary>
        /// Size of one companion entry: 1 type byte, 8 bytes of record offset and 8 bytes of
        /// picture offset.
        /// </summary>
        const int FileEntryLength = 17;

        /// <summary>
        /// Leaves both fields null, so a repeated call finds nothing to close.
        /// </summary>
        public void Close()
        {
            fileStream?.Close();
            fileStream?.Dispose();
            fileStream = null;

            indexfileStream?.Close();
            indexfileStream?.Dispose();
            indexfileStream = null;
        }

        FileStream fileStream;

        FileStream indexfileStream;

        /// <summary>
        /// The offset points at the picture record's type byte, so adding 1 lands on its Int32
        /// length, and the image bytes follow it.
        /// </summary>
        public byte[] ReadPicture(long picturePosition)
        {
            fileStream.Seek(picturePosition + 1, SeekOrigin.Begin);

            byte[] sizeData = new byte[4];
            fileStream.Read(sizeData, 0, 4);
            var entryLength = BitConverter.ToInt32(sizeData, 0);

            byte[] imageData = new byte[entryLength];
            fileStream.Read(imageData, 0, entryLength);

            return imageData;
        }

        /// <summary>
        /// Walks the data file to collect every record offset and closes both streams, because
        /// WriteEntries creates the companion anew. It then reopens the file so that HasIndex and
        /// RecordCount reflect the new companion.
        /// </summary>
        public void Upgrade()
        {
            var entries = ExtractPositionsFromFile();

            fileStream.Close();
            fileStream.Dispose();

            indexfileStream?.Close();
            indexfileStream?.Dispose();

            ReplayWriter<object>.WriteEntries(entries, Filename);

            OpenFile(Filename);
        }

        /// <summary>
        /// Int64 read at byte offset 50 of the data file when it is opened; a positive value ends
        /// the scan in ExtractPositionsFromFile there instead of at the stream's end.
        /// </summary>
        long IndexPosition { get; set; }

        public ReplayIndexReader(string fileName)
        {
            this.Filename = fileName;
            OpenFile(fileName);
        }

        private long GetIndexPosition()
        {
            fileStream.Seek(50, SeekOrigin.Begin);

            byte[] sizeData = new byte[8];
            fileStream.Read(sizeData, 0, 8);

            return BitConverter.ToInt64(sizeData, 0);
        }

        private void OpenFile(string fileName)
        {
            fileStream = new FileStream(fileName, FileMode.Open);

            IndexPosition = GetIndexPosition();

            // Without the companion, RecordCount stays 0 and HasIndex stays false; ReplayReader
            // then calls Upgrade.
            if (File.Exists(fileName + "idx"))
            {
                //This is a version 2 file
                indexfileStream = new FileStream(fileName + "idx", FileMode.Open);

                // Drops the 5-byte header and divides by the entry size, e.g. a 175-byte companion
                // gives (175 - 5) / 17 = 10 records.
                RecordCount = ((int)indexfileStream.Length - 5) / FileEntryLength;
            }
        }

        public bool HasIndex => indexfileStream != null;

        public int RecordCount { get; private set; }
        public string Version { get; private set; }

        public string Filename { get; }

        /// <summary>
        /// Starts after the 4 leading version bytes and hops from record to record using each
        /// length prefix, storing the offset 5 bytes back, on the type byte. For a file made by
        /// ReplayWriter, the first hit is the header record at offset 4 with type 0 and length
        /// 10000, and the next hop lands at 4 + 5 + 10000 = 10009, where the first data record
        /// begins.
        /// </summary>
        public List<ReplayFileEntry> ExtractPositionsFromFile()
        {
            var fileLength = fileStream.Length;

            if (IndexPosition > 0)
                fileLength = IndexPosition;

            List<ReplayFileEntry> entries = new List<ReplayFileEntry>();

            fileStream.Seek(4, SeekOrigin.Begin);

            byte[] sizeData = new byte[4];

            while (fileStream.Position < fileLength)
            {
                int type = fileStream.ReadByte();
                fileStream.Read(sizeData, 0, 4);

                int recordSize = BitConverter.ToInt32(sizeData, 0);

                entries.Add(new ReplayFileEntry()
                {
                    EntryType = type,
                    EntryPosition = fileStream.Position - 5
                });

                fileStream.Seek(recordSize, SeekOrigin.Current);
            }

            return entries;
        }

        /// <summary>
        /// Entry idx starts at 5 + 17 * idx, so idx 2 starts at byte 39. Byte 0 is the type, bytes
        /// 1 to 8 the record offset and bytes 9 to 16 the picture offset, where 0 means no picture.
        /// </summary>
        public ReplayFileEntry ReadEntryFromfile(int idx)
        {
            // First is Version code = 1
            // then 4 bytes of length
            indexfileStream.Seek(5 + FileEntryLength * idx, SeekOrigin.Begin);

            byte[] entryType = new byte[FileEntryLength];
            indexfileStream.Read(entryType, 0, FileEntryLength);

            var type = entryType[0];
            var entryPosition = BitConverter.ToInt64(entryType, 1);
            var entryPicturePosition = BitConverter.ToInt64(entryType, 1 + 8);

            return new ReplayFileEntry()
            {
                EntryType = type,
                EntryPosition = entryPosition,
                PicturePosition = entryPicturePosition,
            };
        }

        /// <summary>
        /// Adds to the companion entry the Int32 length stored after the type byte in the data
        /// file, which ReadData needs to size its buffer.
        /// </summary>
        public ReplayFileEntry ReadEntry(int idx)
        {
            var details = ReadEntryFromfile(idx);

            byte[] sizeData = new byte[4];
            // First is type, then 4 bytes of size
            fileStream.Seek(details.EntryPosition + 1, SeekOrigin.Begin);
            fileStream.Read(sizeData, 0, 4);


            //First is Type, then size
            var entryLength = BitConverter.ToInt32(sizeData, 0);
            details.RecordLength = entryLength;
            return details;
        }

        /// <summary>
        /// Relies on RecordLength having been set by ReadEntry, and skips the 5-byte type and
        /// length prefix to reach the payload.
        /// </summary>
        public byte[] ReadData(ReplayFileEntry details)
        {
            fileStream.Seek(details.EntryPosition + 5, SeekOrigin.Begin);


            byte[] data = new byte[details.RecordLength];
            fileStream.Read(data, 0, data.Length);

            return data;
        }
    }
}
