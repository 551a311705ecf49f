using System;
using LiteDB;

namespace GameReaderCommon {
    /// <summary>
    /// One row for each session, matched to laps by SessionId.
    /// </summary>
    public class SessionRecord {
        public int Id {
            get;
            set;
        }
        public DateTime SessionDate {
            get;
            set;
        }

        /// <summary>
        ///   the number of laps done in this session, could be different for rallies or enduros
        /// </summary>
        public int TotalLaps {
            get;
            set;
        }
        public Guid SessionId {
            get;
            set;
        }

        /// <summary>
        ///   the car models that were raced in the session, could be different due to AI changing or player changing between races mid session
        /// </summary>
        public string CarModel {
            get;
            set;
        }

        public string CarId {
            get;
            set;
        }

        /// <summary>
        ///   all tracks that were raced in the session, could be different due to AI changing or player changing between races mid session
        /// </summary>
        public string TrackName {
            get;
            set;
        }

        /// <summary>
        ///   if we got this session from a replay or not
        /// </summary>
        public bool IsReplay {
            get;
            set;
        }
    }
}
