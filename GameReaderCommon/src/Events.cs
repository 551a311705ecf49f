namespace GameReaderCommon {
    /// <summary>
    /// process events that have occured in the last reading
    /// </summary>
    public class Events {
        /// <summary>
        /// when the player crosses the finish line, most times, but not always marks a new lap
        /// </summary>
        public bool IsNewLap {
            get;
            set;
        }

        public bool IsPreviousLapTest {
            get;
            set;
        }

        /// <summary>
        /// when the user restarts the session, this is also happens if the user skips the end of the session, asking for the race to be restarted at someplace
        /// like monza (dt2012)
        /// </summary>
        public bool SessionRestarted {
            get;
            set;
        }

        /// <summary>
        /// is the game  is stopped this is set to true.
        /// </summary>
        public bool GameStopped {
            get;
            set;
        }

        /// <summary>
        /// when the player restarts the game this is set to true.
        /// </summary>
        public bool GameStarted {
            get;
            set;
        }

        public bool PitChanged {
            get;
            set;
        }
    }
}
