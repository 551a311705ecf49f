/*
 * Plays back a replay file one record at a time, deserializing each record into T and keeping a
 * shared ReplayStatus current. The constructor loads or builds the metadata and hands the file
 * name to the status, which loads bookmarks. It then opens a ReplayIndexReader and upgrades files
 * that lack a companion index. Each Read call moves the position by the speed multiplier within
 * RangeMin to RangeMax, reads the record through the index reader, inflates and deserializes it,
 * and queues any changed screenshot for decoding on the WPF dispatcher. Close releases the index
 * reader's streams.
 */
using GameReaderCommon.Replays;
using Newtonsoft.Json;
using SimHub;
using System;
using System.IO;
using System.IO.Compression;
using System.Windows;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using TaltaZa;

namespace GameReaderCommon.Replays
{
    public class ReplayReader<T> : IReplayReader<T>
    {
        JsonSerializer serializer;

        long currentImagePosition = 0;

        DispatcherOperation loadPictureTask;

        public ReplayStatus GetStatus() => status;

        public ReplayIndexReader ReplayIndexReader { get; }

        readonly ReplayStatus status = new ReplayStatus();

        public ReplayReader(string fileName)
        {
            var status = this.status;

            // When FromJsonFile gives null, the replay file's creation and last-write times
            // provide the start and end dates.
            var metadata = (fileName + ".metadata").FromJsonFile<ReplayMetadata>();

            if (metadata == null)
            {
                metadata = new ReplayMetadata();
                metadata.StartDate = File.GetCreationTime(fileName);
                metadata.EndDate = File.GetLastWriteTime(fileName);
            }
            status.Metadata = metadata;
            // Setting FileName makes the status load bookmarks from the file name plus ".bm".
            status.FileName = fileName;

            //Make sure all Version 1 files are updated
            serializer = JsonSerializer.Create(new JsonSerializerSettings() { Error = (se, ev) => { ev.ErrorContext.Handled = true; } });

            // Opens the data file and, if it exists, its companion index.
            ReplayIndexReader = new ReplayIndexReader(fileName);

            // Without a companion the record count is 0, so the file is indexed here, before the
            // count is read below.
            if (!ReplayIndexReader.HasIndex)
            {
                Logging.Current.Info("Upgrading replay file : " + fileName + "(Adding index)");
                ReplayIndexReader.Upgrade();
            }


            // The range starts as the whole file; Read treats RangeMax as exclusive.
            status.TotalRecords = ReplayIndexReader.RecordCount;
            status.RangeMax = status.TotalRecords;
            status.RangeMin = 0;
        }

        public T Data { get; private set; }

        /// <summary>
        /// Every false from Read is reported as Finished, including a swallowed exception and a
        /// record that deserializes to null.
        /// </summary>
        ReadResult IReplayReader<T>.Read() => Read() ? ReadResult.Success : ReadResult.Finished;

        /// <summary>
        /// Steps first and reads afterwards, so when not paused, the first record read after a
        /// reset with speed 1 is index 1. Returns false at the end of the file (rewinding to 0),
        /// when deserialize is false, when the data is null and on any exception.
        /// </summary>
        public bool Read(bool deserialize = true)
        {
            byte[] picturedata;
            try
            {
                if (status.Position < status.TotalRecords)
                {
                    // A position left outside the range by a slider or range change snaps back to
                    // RangeMin before stepping.
                    if (status.Position < status.RangeMin || status.Position >= status.RangeMax)
                        status.Position = status.RangeMin;

                    // While paused, each call decodes the same record again.
                    if (!status.IsPaused)
                        status.Position += status.ReplaySpeedMultiplier;

                    // Example: with 100 records, position 98 and multiplier 2, the position
                    // becomes 100, which rewinds to 0 and reports the end.
                    if (status.Position >= status.TotalRecords)
                    {
                        status.Position = 0;
                        return false;
                    }

                    // Reaching RangeMax loops playback within the range instead of ending it,
                    // unlike reaching TotalRecords above.
                    if (status.Position >= status.RangeMax)
                        status.Position = status.RangeMin;

                    if (deserialize)
                    {
                        //Find the record type
                        var entry = ReplayIndexReader.ReadEntry(status.Position);

                        var data = ReplayIndexReader.ReadData(entry);


                        // Work starts only when the screenshot offset changes, so data records
                        // that share one screenshot decode it once.
                        if (currentImagePosition != entry.PicturePosition)
                        {
                            if (entry.PicturePosition != 0 && status.ShowScreenShots)
                            {
                                // While an earlier decode is still pending, the new picture is
                                // skipped, yet currentImagePosition is still updated below, so
                                // that picture is not tried again until the offset changes.
                                if (loadPictureTask == null || loadPictureTask.Status == DispatcherOperationStatus.Completed)
                                {

                                    // The bytes are read on the calling thread; only decoding and
                                    // the PreviewImage assignment run on the application's
                                    // dispatcher.
                                    picturedata = ReplayIndexReader.ReadPicture(entry.PicturePosition);
                                    loadPictureTask = Application.Current.Dispatcher.InvokeAsync(() =>
                                    {
                                        status.PreviewImage = LoadImage(picturedata);
                                    });
                                }
                            }
                            else
                            {
                                status.PreviewImage = null;
                            }

                            currentImagePosition = entry.PicturePosition;
                        }

                        return DecodeData(data);
                    }
                }
                else
                {
                    status.Position = 0;
                    return false;
                }
            }
            catch
            {
            }

            return false;
        }

        /// <summary>
        /// Null or empty data gives no image. OnLoad caching decodes the whole image during
        /// EndInit, so the memory stream can be disposed right after, and Freeze lets other threads
        /// use the image.
        /// </summary>
        private static BitmapImage LoadImage(byte[] imageData)
        {
            if (imageData == null || imageData.Length == 0) return null;
            var image = new BitmapImage();
            using (var mem = new MemoryStream(imageData))
            {
                mem.Position = 0;
                image.BeginInit();
                image.CreateOptions = BitmapCreateOptions.PreservePixelFormat;
                image.CacheOption = BitmapCacheOption.OnLoad;
                image.UriSource = null;
                image.StreamSource = mem;
                image.EndInit();
            }
            image.Freeze();
            return image;
        }

        /// <summary>
        /// Each record is raw deflate data holding JSON text, as ReplayWriter.Zip produces it. The
        /// serializer marks every error as handled, so a bad record gives whatever was
        /// deserialized, possibly null, and a null result makes Read return false.
        /// </summary>
        private bool DecodeData(byte[] data)
        {
            using (var input = new MemoryStream(data))
            {
                using (var stream = new DeflateStream(input, CompressionMode.Decompress))
                {
                    using (var sr = new StreamReader(stream))
                    {
                        using (JsonTextReader reader = new JsonTextReader(sr))
                        {
                            Data = serializer.Deserialize<T>(reader);
                            return Data != null;
                        }
                    }
                }
            }
        }

        public void Close()
        {
            ReplayIndexReader?.Close();
        }

        /// <summary>
        /// Only the position goes back; range, pause and speed stay as they are.
        /// </summary>
        public void Reset()
        {
            status.Position = 0;
        }
    }
}
