/*
 * Records one motion session. A recorder built from the current game data fills a metadata record
 * with the game, car and track identifiers. It streams each MotionInputData sample into a compact
 * binary serializer that writes to a temporary file. Save attaches the metadata and disposes the
 * serializer. Sessions with more than 500 records are moved in the background into a folder per
 * game, track and car, with an optional .keep marker, while shorter ones have their temporary file
 * deleted.
 */
using GameReaderCommon;
using SimHub.Plugins.Motion;
using SimHub.Plugins.Motion.Binary;
using SimHub.Plugins.Motion.Binary.Serializer;
using SimHub.Plugins.Motion.Models;
using System;
using System.IO;
using System.Threading.Tasks;
using TaltaZa;

namespace SimHub.Plugins.Motion
{
    public class SessionRecord
    {
        public double StartTimeMs { get; set; }
        public double LastTimeMs { get; set; }
        public string GameCode { get; set; }
        public string CarId { get; set; }
        public string CarModel { get; set; }
        public string TrackId { get; set; }
        public string TrackCode { get; set; }        
        public DateTime CreatedAt { get; set; } = DateTime.Now;
    }

    class SessionRecorder
    {
        /// <summary>
        /// Set on the first AppendData call, so StartTimeMs and CreatedAt come from the first
        /// sample rather than from construction time.
        /// </summary>
        bool startInitialized = false;
        SessionRecord record;
        string tmpFileName;

        public SessionRecorder(GameData gameData)
        {
            record = new SessionRecord();
            record.GameCode = gameData.GameName;
            record.CarId = gameData.NewData.CarId;
            record.TrackId = gameData.NewData.TrackId;
            record.TrackCode = gameData.NewData.TrackCode;
            record.CarModel = gameData.NewData.CarModel;
            // This is a relative path, so it resolves against the process's current directory, and
            // Save turns it into a full path before moving the file.
            tmpFileName = "Temp\\" + Guid.NewGuid().ToString();
            Serializer = new SimHub.Plugins.Motion.Binary.Serializer.CompactBinarySerializer <MotionInputData, SessionRecord>(tmpFileName, 60, 10L, 1L);
            Factory.AddFields(Serializer, true);
        }


        public bool ToKeep { get; set; }

        public CompactBinarySerializer<MotionInputData, SessionRecord> Serializer { get; }

        public void AppendData(MotionInputData data)
        {
            if (!startInitialized)
            {
                startInitialized = true;
                record.StartTimeMs = data.TimeData.TimeMs;
                record.CreatedAt = DateTime.Now;
            }
            // Updated on every sample, so the metadata spans from the first time stamp to the
            // last.
            record.LastTimeMs = data.TimeData.TimeMs;
            Serializer.AddRecord(data);
        }

        public void Save()
        {
            Serializer.Metadata = record;
            Serializer?.Dispose();
            if (Serializer.Count > 500)
                Task.Run(() =>
                {
                    try
                    {
                        // Each name part passes through CleanFileName first; for example, a
                        // CreatedAt time of 14:05:03.250 gives a file name ending in
                        // __14_05_03_250.dat.
                        var fileName = Path.Combine("PluginsData\\MotionRecords\\", FileOP.CleanFileName(record.GameCode), FileOP.CleanFileName(record.TrackId), FileOP.CleanFileName(record.CarId), $"{record.CreatedAt.ToString("yyyy_MM_dd__HH_mm_ss_fff")}.dat");
                        Directory.CreateDirectory(Path.GetDirectoryName(fileName));
                        File.Move(new FileInfo(tmpFileName).FullName, fileName);
                        
                        // The empty file sits beside the recording as a marker and is written only
                        // when ToKeep is true at the moment Save runs.
                        if(ToKeep)
                            File.WriteAllText(fileName + ".keep", "");
                    }
                    catch(Exception e) { }
                });
            else
                try
                {
                    File.Delete(tmpFileName);
                }
                catch (Exception e) { }

        }
    }
}
