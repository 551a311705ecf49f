using Newtonsoft.Json;
using System;

namespace GameReaderCommon
{
    [Serializable]
    public class GameData<T> : GameData
    {
        [JsonIgnore]
        public StatusData<T> GameOldData { get { return OldData as StatusData<T>; } set { OldData = value; } }
        [JsonIgnore]
        public StatusData<T> GameNewData { get { return NewData as StatusData<T>; } set { NewData = value; } }

        /// <summary>
        /// this flags is used to tell the system that the game is live and that data is readily available
        /// </summary>
        public bool IsGameInRace { get; internal set; }

        public bool HasOldAndNewData()
        {
            // All three conditions must hold before old and new frames can be compared.
            return GameRunning && NewData != null && OldData != null;
        }

        public override object Clone()
        {
            // The copy is shallow, so OldData and NewData stay shared with the original.
            return this.MemberwiseClone();
        }
    }

    [Serializable]
    public class GameData
    {
        /// <summary>
        /// this is the data from the last refresh of the state
        /// </summary>
        [JsonIgnore]
        public StatusDataBase OldData;

        public StatusDataBase NewData;

        /// <summary>
        /// the time for the current frame
        /// </summary>
        public DateTime FrameTime { get; internal set; }

        /// <summary>
        /// the time for the current frame converted to UTC
        /// </summary>
        public DateTime FrameTimeUTC { get; internal set; }

        /// <summary>
        /// flags if the game is considered running based on it's process
        /// </summary>
        public bool RunningGameProcessDetected { get; set; }

        /// <summary>
        ///   used to figure out if our player is currently driving on track, but that could still be in the garage, so look at IsGameInRace to be sure
        /// </summary>
        public bool GameRunning { get; internal set; }

        public Guid SessionId { get; internal set; }

        /// <summary>
        /// Lap Id for current lap
        /// </summary>
        public Guid LapId { get; internal set; }

        public DateTime SessionStartDate { get; internal set; }

        /// <summary>
        /// Path to the game folder
        /// </summary>
        public string GamePath { get; set; }

        /// <summary>
        /// flags if the game is paused in its own menu, in gran turismo this means it's in the options
        /// in rFactor it means you are messing with the setup, in assetto corsa, it means the feeding API
        /// was not available, and this is a not driving event
        /// </summary>
        public bool GamePaused { get; internal set; }

        /// <summary>
        /// flags if the game is showing any menu
        /// </summary>
        public bool GameInMenu { get; internal set; }

        /// <summary>
        /// flags if the player is spectating
        /// </summary>
        [JsonIgnore]
        [Obsolete]
        public bool Spectating { get; internal set; }

        /// <summary>
        /// this is the mod name, usually this maps directly to the game reader class but this value can be overriden
        /// by the base reader, through the object metadata
        /// </summary>
        public string GameName { get; set; }

        /// <summary>
        /// The real reader name, used for debugging, if there is an issue include that
        /// </summary>
        public string GameReaderVariant { get; set; }

        /// <summary>
        /// detected the game as being in replay mode
        /// </summary>
        public bool GameReplay { get; set; }

        public virtual object Clone()
        {
            return this.MemberwiseClone();
        }
    }
}
