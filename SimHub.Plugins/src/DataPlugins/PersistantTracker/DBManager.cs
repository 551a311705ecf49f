/*
 * Stores laps and the sessions they belong to in two LiteDB collections of the game database, and
 * reads them back for history views. Every operation runs inside PluginManager.WithGameDatabase
 * and reaches its collection through GetCol_DataRecords or GetCol_SessionRecords, which ensure the
 * indexes first. SaveDataRecord is the write path: it inserts the lap, creates the session on its
 * first lap, raises the session's lap count, and then raises NewSessionRecorded and
 * NewLapRecorded. DiscardLapHistory only flags laps and raises DataDeleted, while DeleteSession
 * removes a session's laps and record without raising any event.
 */
using GameReaderCommon;
using LiteDB;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SimHub.Plugins.DataPlugins.PersistantTracker
{
    public class DBManager
    {
        private PluginManager manager;

        /// <summary>
        /// Raised from inside SaveDataRecord, before NewLapRecorded, only when the lap is the first
        /// one stored for its SessionId.
        /// </summary>
        public event EventHandler<SessionRecord> NewSessionRecorded;
        /// <summary>
        /// Raised for every saved lap and carries the stored DataRecordBase copy, not the
        /// DataRecord passed in.
        /// </summary>
        public event EventHandler<DataRecordBase> NewLapRecorded;

        /// <summary>
        /// Raised by DiscardLapHistory after its database work ends; DeleteSession does not raise
        /// it.
        /// </summary>
        public event EventHandler DataDeleted;

        public DBManager(PluginManager manager)
        {
            this.manager = manager;
        }

        /// <summary>
        /// Returns up to limit non-discarded laps for a track, newest first. The carId argument is
        /// matched against both CarId and CarModel, so either identifier finds the laps.
        /// </summary>
        public IEnumerable<DataRecordBase> GetLastLaps(string trackName, string carId, int limit)
        {
            return manager.WithGameDatabase((GameStore) =>
            {

                // Sorted attaches the filter to the descending RecordDate query, so ordering and
                // the limit are applied by the database, with a skip of 0.
                var laps = GetCol_DataRecords(GameStore).Find(Sorted(Query.All("RecordDate", Query.Descending),
                    Query.And(Query.Or(Query.EQ("CarId", new BsonValue(carId)), Query.EQ("CarModel", new BsonValue(carId))),
                        Query.EQ("TrackName", new BsonValue(trackName)), Query.Not("IsDiscarded", true))),0, limit).ToList();

                return laps;
            });
        }

        /// <summary>
        /// Deletes the laps first and then the session record, both by SessionId; a Guid with no
        /// matches deletes nothing.
        /// </summary>
        internal void DeleteSession(Guid sessionId)
        {
            manager.WithGameDatabase((GameStore) =>
            {
                var Records = GetCol_DataRecords(GameStore);

                Records.DeleteMany(Query.EQ("SessionId", sessionId));

                var Sessions = GetCol_SessionRecords(GameStore);

                Sessions.DeleteMany(Query.EQ("SessionId", sessionId));
            });
        }

        /// <summary>
        /// Hides a car's laps on a track by setting IsDiscarded, so GetLastLaps stops returning
        /// them while GetLaps, which loads by SessionId without that filter, still does. Only CarId
        /// is matched here, not CarModel.
        /// </summary>
        internal void DiscardLapHistory(string trackName, string carid)
        {
            manager.WithGameDatabase((GameStore) =>
            {
                var Records = GetCol_DataRecords(GameStore);
                foreach (var item in Records.Find(Query.And(Query.EQ("CarId", carid), Query.EQ("TrackName", trackName), Query.Not("IsDiscarded", true))))
                {
                    item.IsDiscarded = true;
                    Records.Update(item);
                }
            });
            // Raised once per call after the database work, even when no lap matched.
            DataDeleted?.Invoke(this, new EventArgs() );
        }

        /// <summary>
        /// Returns every lap of a session, oldest first; the sort runs in memory after the query.
        /// The container is handed on to WithGameDatabase, which HistoryModel uses to run several
        /// reads in one database scope.
        /// </summary>
        public IEnumerable<DataRecordBase> GetLaps(Guid sessionId, LiteDatabase container = null)
        {
            return manager.WithGameDatabase((GameStore) =>
            {

                var laps = GetCol_DataRecords(GameStore).Find(Query.EQ("SessionId", sessionId),0, int.MaxValue).OrderBy(i => i.RecordDate).ToList();

                return laps;
            }, container);
        }

        /// <summary>
        /// Returns the session record with this SessionId, or null from FindOne when none exists.
        /// </summary>
        internal SessionRecord GetSession(Guid sessionId, LiteDatabase container = null)
        {
            return manager.WithGameDatabase((GameStore) =>
            {
                var session = GetCol_SessionRecords(GameStore).FindOne(Query.EQ("SessionId", sessionId));

                return session;
            }, container);
        }

        /// <summary>
        /// Latest sessions for a car on a track, newest first; unlike GetLastLaps this matches
        /// CarModel only.
        /// </summary>
        public IEnumerable<SessionRecord> GetLastSessions(string TrackName, string carModel, int limit)
        {
            return manager.WithGameDatabase((GameStore) =>
            {

                var laps = GetCol_SessionRecords(GameStore).Find(Sorted( Query.All("SessionDate", Query.Descending),
                    Query.And(Query.EQ("CarModel", carModel), Query.EQ("TrackName", TrackName))),0, limit).ToList();

                return laps;
            });
        }

        /// <summary>
        /// Loads every session record, then sorts by SessionDate and takes limit in memory, so the
        /// whole collection is read on each call.
        /// </summary>
        public IEnumerable<SessionRecord> GetLastSessions( int limit, LiteDatabase container = null)
        {
            return manager.WithGameDatabase((GameStore) =>
            {

                var laps = GetCol_SessionRecords(GameStore).FindAll().OrderByDescending(i => i.SessionDate).Take(limit).ToList();

                return laps;
            }, container);
        }

        /// <summary>
        /// Static, so saves from all DBManager instances are serialised on the same lock.
        /// </summary>
        static object SaveDataRecordLock = new object();
        /// <summary>
        /// Without braces the lock covers just the following WithGameDatabase call, including the
        /// event handlers it raises.
        /// </summary>
        public void SaveDataRecord(DataRecord record )
        {
            lock(SaveDataRecordLock)
            manager.WithGameDatabase((GameStore) =>
            {                
                var col = GetCol_DataRecords(GameStore);
                var dbrecord = ToDBRecord(record);

                col.Insert(dbrecord);

                bool isNewSession_ = false;

                var col_session = GetCol_SessionRecords(GameStore);

                // A session record exists once any lap with its SessionId has been saved; the
                // first lap creates it from that lap's fields.
                var dbSession = col_session.FindOne(Query.EQ("SessionId", record.SessionId));

                if (dbSession == null)
                {
                    isNewSession_ = true;
                    dbSession = ToDBSessionRecord(record);
                    col_session.Insert(dbSession);
                }

                // IsReplay only accumulates: once any lap of the session is a replay, the session
                // stays marked.
                dbSession.IsReplay |= record.IsReplay;
                // Counts this lap; the update below stores it even for a session inserted just
                // above.
                dbSession.TotalLaps++;

                col_session.Update(dbSession);

                // Both events fire after the update, so a listener that re-reads the session sees
                // TotalLaps including this lap.
                if (isNewSession_) NewSessionRecorded?.Invoke(this, dbSession);

                NewLapRecorded?.Invoke(this, dbrecord);
                
           } );
        }

        /// <summary>
        /// Copies the lap fields one by one into the stored type; IsDiscarded is not set here, so
        /// new laps keep that property's default.
        /// </summary>
        public DataRecordBase ToDBRecord(DataRecord record)
        {
            return new DataRecordBase()
            {
                CarModel = record.CarModel,
                LapId = record.LapId,
                LapNumber = record.LapNumber,
                RecordDate = record.RecordDate,
                SessionId = record.SessionId,
                LapTime = record.LapTime,
                S1Time = record.S1Time,
                S2Time = record.S2Time,
                S3Time = record.S3Time,
                SectorDetails = record.SectorDetails,
                MaxSpeed = record.MaxSpeed,
                AvgSpeed = record.AvgSpeed,
                MinSpeed = record.MinSpeed,
                HasPitStop = record.HasPitStop,
                StartPosition = record.StartPosition,
                EndPosition = record.EndPosition,
                StartFuel = record.StartFuel,
                EndFuel = record.EndFuel,
                SessionStartDate = record.SessionStartDate,
                TrackName = record.TrackName,
                Overtaken = record.Overtaken,
                Overtakes = record.Overtakes,
                CarId = record.CarId,
            };
        }

        /// <summary>
        /// The sorted query with its filter (LiteDB 5 keeps the order and the filter in one Query).
        /// </summary>
        static Query Sorted(Query order, BsonExpression filter)
        {
            // Mutates and returns the Query passed in; each caller builds a fresh Query.All, so no
            // query object is shared between calls.
            order.Where.Add(filter);
            return order;
        }

        /// <summary>
        /// The session date comes from the lap's SessionStartDate; TotalLaps and IsReplay are then
        /// filled in by SaveDataRecord.
        /// </summary>
        static SessionRecord ToDBSessionRecord(DataRecord record)
        {
            return new SessionRecord()
            {
                CarModel = record.CarModel,
                CarId = record.CarId,
                TrackName = record.TrackName,
                SessionId = record.SessionId,
                SessionDate = record.SessionStartDate,
            };
        }

        /// <summary>
        /// Indexes are ensured on every access, so they exist before any query that filters or
        /// sorts on these fields, such as RecordDate in GetLastLaps.
        /// </summary>
        ILiteCollection<DataRecordBase> GetCol_DataRecords(LiteDatabase GameStore)
        {
            var laps_col = GameStore.GetCollection<DataRecordBase>("ptp_datarecords");
            laps_col.EnsureIndex(x => x.CarModel);
            laps_col.EnsureIndex(x => x.CarId);
            laps_col.EnsureIndex(x => x.TrackName);
            laps_col.EnsureIndex(x => x.SessionId);
            laps_col.EnsureIndex(x => x.RecordDate);
            laps_col.EnsureIndex(x => x.IsDiscarded);

            return laps_col;
        }

        /// <summary>
        /// Same pattern for sessions, with indexes covering the SessionId lookups in SaveDataRecord
        /// and the SessionDate ordering.
        /// </summary>
        ILiteCollection<SessionRecord> GetCol_SessionRecords(LiteDatabase GameStore)
        {
            var col_Sessions = GameStore.GetCollection<SessionRecord>("ptp_sessionrecords");
            col_Sessions.EnsureIndex(x => x.CarModel);
            col_Sessions.EnsureIndex(x => x.CarId);
            col_Sessions.EnsureIndex(x => x.TrackName);
            col_Sessions.EnsureIndex(x => x.SessionId);
            col_Sessions.EnsureIndex(x => x.SessionDate);
            col_Sessions.EnsureIndex(x => x.IsReplay);

            return col_Sessions;
        }
    }
}
