using System;
using System.IO;
using System.Linq;
using GameReaderCommon;
using LiteDB;

namespace SimHub.Plugins
{
    public partial class PluginManager
    {
        public delegate void NewLapHandler(int completedLapNumber, bool testLap, PluginManager manager, ref GameData data);

        private NewLapHandler newLap;
        private IGameManager newLapSource;
        private bool newLapFollowsGame;

        /// <summary>
        /// Passes on the current game manager's NewLap, with the last data the manager received.
        /// </summary>
        public event NewLapHandler NewLap
        {
            add
            {
                newLap += value;
                if (!newLapFollowsGame)
                {
                    newLapFollowsGame = true;
                    PluginManagerEvents.Instance.GameConnected += (s, e) => FollowGameNewLap();
                }
                FollowGameNewLap();
            }
            remove { newLap -= value; }
        }

        private void FollowGameNewLap()
        {
            if (newLapSource == GameManager)
            {
                return;
            }
            if (newLapSource != null)
            {
                newLapSource.NewLap -= GameManager_NewLap;
            }
            newLapSource = GameManager;
            if (newLapSource != null)
            {
                newLapSource.NewLap += GameManager_NewLap;
            }
        }

        private void GameManager_NewLap(int completedLapNumber, bool testLap, IGameManager manager)
        {
            var data = LastData;
            newLap?.Invoke(completedLapNumber, testLap, this, ref data);
        }

        private static readonly object gameDatabaseLock = new object();

        /// <summary>
        /// The path of a file or folder in the current game's storage folder:
        /// &lt;root&gt;/&lt;game and reader&gt;/&lt;path...&gt;; the folder holding it is created if missing.
        /// </summary>
        public string GetGameStoragePath(params string[] path)
        {
            var game = GameManager?.GetRelativeGameAndReaderReplayPath() ?? LastData?.GameName;
            var fullPath = Path.Combine(new[] { storageRoot, game }.Concat(path).ToArray());
            Directory.CreateDirectory(Path.GetDirectoryName(fullPath));
            return fullPath;
        }

        [ThreadStatic]
        private static LiteDatabase openGameDatabase;

        /// <summary>
        /// Runs work on the current game's database (GameDatabase.db in the game's storage folder).
        /// Given an open database (container), or called from work already running on this thread
        /// (a handler of an event raised inside it), work runs on that open database; else the file
        /// is opened for the call only, one call at a time.
        /// </summary>
        public T WithGameDatabase<T>(Func<LiteDatabase, T> work, LiteDatabase container = null)
        {
            container = container ?? openGameDatabase;
            if (container != null)
            {
                return work(container);
            }
            lock (gameDatabaseLock)
            {
                using (var database = new LiteDatabase(GetGameStoragePath("GameDatabase.db")))
                {
                    openGameDatabase = database;
                    try
                    {
                        return work(database);
                    }
                    finally
                    {
                        openGameDatabase = null;
                    }
                }
            }
        }

        public void WithGameDatabase(Action<LiteDatabase> work, LiteDatabase container = null)
        {
            WithGameDatabase<object>(database => { work(database); return null; }, container);
        }
    }
}
