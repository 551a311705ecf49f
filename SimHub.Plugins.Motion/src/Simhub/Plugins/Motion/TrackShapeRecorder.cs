/*
 * Collects track-shape samples from incoming motion data into a TrackShapeRecord tagged with the
 * game, car and track read at construction. Both public methods are synchronized on the instance,
 * so they can be called from different threads.
 */
using GameReaderCommon;
using SimHub.Plugins.Motion.Core;
using SimHub.Plugins.Motion.Models;
using Simhub.Plugins.Motion.Settings;
using System;
using System.Collections.Concurrent;
using System.Runtime.CompilerServices;
using static SimHub.Plugins.Motion.TrackShapeRecord;

namespace SimHub.Plugins.Motion
{
    class TrackShapeRecorder
    {
        public bool ToKeep {get;set;}

        private bool startInitialized = false;

        TrackShapeRecord record;



        [MethodImpl(MethodImplOptions.Synchronized)]
        public void AppendData(MotionInputData data)
        {
            // The first call only fixes StartTimeMs and CreatedAt; later calls leave them alone.
            if (this.startInitialized == false)
            {
                this.startInitialized = true;
                record.StartTimeMs = (float)data.TimeData.TimeMs;
                record.CreatedAt = DateTime.Now;
            }

            // LastTimeMs moves forward on every call, including the ones that are filtered out
            // below.
            record.LastTimeMs = (float)data.TimeData.TimeMs;


            // Samples at a ground speed of 20 or less are dropped; at 20 nothing is added, and at
            // 21 the sample goes on to the next checks.
            if (data.GroundSpeed <= 20)
            {
                return;
            }

            // A zero track position or a track length of 100 or less also discards the sample. For
            // example, a length of 4000 with position 0.5 passes and is recorded.
            if (data.TrackPositionPercent == 0 ||
                data.TrackLength <= 100)
            {
                return;
            }
             
            record.TrackLength = data.TrackLength;

            record.AddPoint( data.TrackPositionPercent, data.OrientationPitchDegrees, data.OrientationRollDegrees);
        }

        string tmpFileName = "";

        [MethodImpl(MethodImplOptions.Synchronized)]
        public void Save()
        {  
        }

        public TrackShapeRecorder(GameReaderCommon.GameData gameData)
        { 
            record = new TrackShapeRecord();
            record.GameCode = gameData.GameName;
            record.CarId = gameData.NewData.CarId;
            record.TrackId = gameData.NewData.TrackId;
            record.TrackCode = gameData.NewData.TrackCode;
            record.CarModel = gameData.NewData.CarModel;

            // The name has the form Temp\ followed by a new GUID, so each recorder gets its own
            // name.
            tmpFileName = "Temp\\"+Guid.NewGuid().ToString();
        }
    }
}
