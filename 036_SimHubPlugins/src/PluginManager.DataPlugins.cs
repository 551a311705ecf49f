using GameReaderCommon;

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
    }
}
