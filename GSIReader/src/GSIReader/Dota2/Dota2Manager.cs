/*
 * Tracks game state integration data through a Dota2GSI GameStateListener on port 3050, created,
 * subscribed and started in the constructor. Every new state only refreshes a timestamp, and the
 * game counts as running while that timestamp is under five seconds old. Each raw data request
 * wraps the listener's current nodes in a GameStateEx. Motion and feedback overrides report zero,
 * null or empty values because this source supplies none of them, and Exit stops and disposes the
 * listener.
 */
using Dota2GSI;
using Dota2GSI.Nodes;
using GameReaderCommon;
using GameReaderCommon.Feedback;
using System;

namespace GSIReader.Dota2
{
    [GamePakInstallManager(@"_Addons\GamePlugins\Dota2\install.pak")]
    public class Dota2Manager : SimpleGameManagerBase<GameStateEx, GameStateListener>
    {
        /// <summary>
        /// Starts at DateTime.MinValue, so IsGameRunning stays false until the first state arrives.
        /// </summary>
        private DateTime lastDataTime;

        [NotAvailable]
        protected override double GD_OrientationPitch()
        {
            return 0;
        }

        [NotAvailable]
        protected override double GD_OrientationRoll()
        {
            return 0;
        }

        [NotAvailable]
        protected override double GD_OrientationYaw()
        {
            return 0;
        }

        [NotAvailable]
        protected override double? GD_AccelerationSway()
        {
            return null;
        }

        [NotAvailable]
        protected override double? GD_AccelerationHeave() 
        {
            return null;
        }

        [NotAvailable]
        protected override double? GD_AccelerationSurge()
        {
            return null;
        }

        /// <summary>
        /// The handler is attached before Start so states delivered once listening begins already
        /// update lastDataTime.
        /// </summary>
        public Dota2Manager() : base()
        {
            datareader = new GameStateListener(3050);
            datareader.NewGameState += Datareader_NewGameState;
            datareader.Start();
        }

        protected override FeedbackCapabilities GD_GetFeedbackCapabilities(bool contextual)
        {
            return new FeedbackCapabilities()
            {
                Brake = false,
                Throttle = false
            };
        }

        protected override FeedbackData GD_FeedbackData()
        {
            return new FeedbackData()
            {
            };
        }

        protected override bool IsGameInMenus()
        {
            return false;
        }

        private void Datareader_NewGameState(Dota2GSI.GameState gamestate)
        {
            lastDataTime = DateTime.Now;
        }

        protected override bool IsGameRunning()
        {
            // Example: last state at 12:00:00, checked at 12:00:04 gives 4 seconds and true;
            // checked at 12:00:06 gives 6 and false.
            return (System.DateTime.Now - lastDataTime).TotalSeconds < 5;
        }

        protected override bool IsGamePaused()
        {
            return false;
        }

        /// <summary>
        /// Always true, so whenever the game is seen as running it is also treated as in play.
        /// </summary>
        public override bool IsGameInRace()
        {
            return true;
        }

        public override void Exit()
        {
            datareader?.Stop();
            datareader?.Dispose();
        }

        /// <summary>
        /// Builds a sample whose seven nodes are all non-null, using empty-string constructors for
        /// Items, Hero and Auth, so consumers can walk the structure without live data.
        /// </summary>
        public override GameStateEx GetDataSample()
        {
            return new GameStateEx()
            {
                Provider = new Provider(),
                Abilities = new Abilities(),
                Player = new Player(),
                Map = new Map(),
                Items = new Items(""),
                Hero = new Hero(""),
                Auth = new Auth("")
            };
        }

        /// <summary>
        /// Creates a fresh GameStateEx per call, taking each node from the listener's
        /// CurrentGameState at that moment.
        /// </summary>
        protected override GameStateEx GetNewRawData()
        {
            return new GameStateEx()
            {
                Abilities = datareader.CurrentGameState.Abilities,
                Auth = datareader.CurrentGameState.Auth,
                Hero = datareader.CurrentGameState.Hero,
                Map = datareader.CurrentGameState.Map,
                Items = datareader.CurrentGameState.Items,
                Player = datareader.CurrentGameState.Player,
                Provider = datareader.CurrentGameState.Provider
            };
        }

        protected override void PreParseData()
        {
            
        }
    }

    /// <summary>
    /// Settable holder for the seven nodes this manager exposes, shared by the sample and by live
    /// data so both have the same shape.
    /// </summary>
    public class GameStateEx
    {
        public Auth Auth { get; set; }
        public Provider Provider { get; set; }
        public Map Map { get; set; }
        public Player Player { get; set; }
        public Hero Hero { get; set; }
        public Abilities Abilities { get; set; }
        public Items Items { get; set; }
    }
}
