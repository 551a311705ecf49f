/*
 * Stores replay values as a single gzip-compressed stream of JSON objects written back to back.
 * The writer opens the file on its first Write, appends each value, and must be closed to flush
 * the compressed data. The reader opens the file in its constructor. Each Read deserializes the
 * next object into Data until input runs out or fails, and Reset rewinds to the start.
 */
using System;
using System.IO;
using System.IO.Compression;
using Newtonsoft.Json;

namespace GameReaderCommon.Replays
{
    public class JsonStreamerReader<T> : IReplayReader<T>
    {
        private FileStream fileStream;
        private JsonSerializer serializer;
        private JsonTextReader jsonReader;

        public ReplayStatus GetStatus()
        {
            return null;
        }

        public JsonStreamerReader(string fileName)
        {
            fileStream = new FileStream(fileName, FileMode.Open);
            StreamReader reader = new StreamReader(new GZipStream(fileStream, CompressionMode.Decompress));
            serializer = new JsonSerializer();
            jsonReader = new JsonTextReader(reader);
            // The objects sit one after another with no separator, so the reader must accept more
            // than one top-level value.
            jsonReader.SupportMultipleContent = true;
        }

        public T Data { get; private set; }

        public ReadResult Read()
        {
            try
            {
                // Read moves to the next object's first token, and Deserialize then consumes that
                // whole object.
                if (fileStream.CanRead && jsonReader.Read())
                {
                    Data = serializer.Deserialize<T>(jsonReader);

                    return ReadResult.Success;
                }
            }
            catch { }

            return ReadResult.Finished;
        }

        public void Close()
        {
            fileStream.Close();
        }

        public void Reset()
        {
            // Rewinding the raw file and wrapping a fresh GZipStream restarts decompression from
            // the gzip header. The old reader chain is dropped.
            fileStream.Position = 0;
            StreamReader reader = new StreamReader(new GZipStream(fileStream, CompressionMode.Decompress));
            serializer = new JsonSerializer();
            jsonReader = new JsonTextReader(reader);
            jsonReader.SupportMultipleContent = true;
        }
    }

    public class JsonStreamerWriter<T>
    {
        private FileStream fileStream;
        private JsonSerializer serializer;

        public string FileName { get; }
        public DateTime? WriteStart { get; private set; }
        public DateTime LastWrite { get; private set; }


        public JsonStreamerWriter(string fileName)
        {
            FileName = fileName;
        }

        public T Data;

        private StreamWriter writer;
        private GZipStream gZip;
        public void Write(T value)
        {
            // Locking on the instance keeps Write and Close from running over each other across
            // threads.
            lock (this)
            {
                // The first Write creates the file, or truncates an existing one, and stamps
                // WriteStart.
                if (fileStream == null)
                {

                    fileStream = new FileStream(FileName, FileMode.Create, FileAccess.ReadWrite);
                    gZip = new GZipStream(fileStream, CompressionMode.Compress);
                    writer = new StreamWriter(gZip);
                    serializer = new JsonSerializer();
                    WriteStart = DateTime.Now;
                }
                LastWrite = DateTime.Now;

                // Type names are embedded and null members are omitted. Each value becomes one
                // more top-level object in the stream.
                writer.Write(JsonConvert.SerializeObject(value,
                    new JsonSerializerSettings() { TypeNameHandling = TypeNameHandling.All, NullValueHandling = NullValueHandling.Ignore }));

            }
        }

        public void Close()
        {
            lock (this)
            {
                // If Write was never called, Close does nothing and no file exists. Closing the
                // writer also closes the gzip stream, which finishes the compressed data.
                if (fileStream != null)
                {
                    writer.Flush();
                    gZip.Flush();
                    fileStream.Flush();
                    gZip.Flush();
                    writer.Flush();
                    writer.Close();

                    fileStream.Close();
                    fileStream.Dispose();
                }
            }
        }
    }
}
