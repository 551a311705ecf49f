/*
 * GameData holds the previous and current status snapshots plus frame, session and game state,
 * most of it settable only inside this assembly; GameData<T> adds typed views over the same two
 * fields. Of the snapshots only NewData reaches JSON, and the typed views are ignored because they
 * alias the base fields.
 */
using ACSharedMemory;
using ACSharedMemory.Models.Track;
using Newtonsoft.Json;
using System;

namespace GameReaderCommon
{
    [Serializable]
    public class GameData<T> : GameData
    {

        public GameData() : base()
        {
        }

        /// <summary>
        /// The as cast yields null when the stored snapshot is not a StatusData&lt;T&gt;, rather
        /// than throwing.
        /// </summary>
        [JsonIgnore]
        public StatusData<T> GameOldData { get => OldData as StatusData<T>; set => OldData = value; }
        [JsonIgnore]
        public StatusData<T> GameNewData { get => NewData as StatusData<T>; set => NewData = value; }

        public bool IsGameInRace { get; internal set; }


        /// <summary>
        /// True only while the game is running and both snapshots are present.
        /// </summary>
        public bool HasOldAndNewData()
        {
            return GameRunning && NewData != null && OldData != null;
        }

    }

    [Serializable]
    public class GameData
    {
        [JsonIgnore]
        public StatusDataBase OldData;
        public StatusDataBase NewData;

        public GameData()
        {
        }

        public DateTime FrameTime { get; internal set; }
        public bool GameRunning { get; internal set; }
        public Guid SessionId { get; internal set; }
        public Guid LapId { get; internal set; }
        public DateTime SessionStartDate { get; internal set; }
        public string GamePath { get; set; }
        public bool GamePaused { get; internal set; }
        public bool GameInMenu { get; internal set; }
        [JsonIgnore]
        [Obsolete]
        public bool Spectating { get; internal set; }
        public string GameName { get; set; }
        public bool GameReplay { get; set; }
    }
}
