/*
 * Connects Rennsport shared-memory data to the game manager base. The constructor creates the
 * reader, IsGameRunning asks it to open the mapping, GetNewRawData takes a full RennsportWrap from
 * it, and the GD_ overrides read fields of NewData.Raw.CarLive. Menus and pause are never
 * reported, so the game state rests on IsGameRunning and on the connected flag checked in
 * IsGameInRace. Exit disposes the reader.
 */
using GameReaderCommon;
using GameReaderCommon.Feedback;

namespace GSIReader.Rennsport.Models
{
    public class RennsportManager : SimpleGameManagerBase<RennsportWrap, RennsportSharedMemoryReader>
    {
        public RennsportManager()
        {
            datareader = new RennsportSharedMemoryReader();
        }

        public override void Exit()
        {
            datareader.Dispose();
        }

        public override RennsportWrap GetDataSample()
        {
            // Returns a wrap with every field left at its default, without touching shared memory.
            return new RennsportWrap
            {
            };
        }

        public override bool IsGameInRace()
        {
            // Any positive bIsConnected counts as in race; 0 or a negative value does not.
            return NewData.Raw.CarLive.bIsConnected > 0;
        }

        protected override double GD_Throttle()
        {
            // Scales the input by 100, so 0.5 becomes 50; the result is not clamped.
            return NewData.Raw.CarLive.ThrottleInput * 100f;
        }

        protected override double GD_Brake()
        {
            return NewData.Raw.CarLive.BrakeInput * 100f;
        }

        protected override double GD_Clutch()
        {
            return NewData.Raw.CarLive.ClutchInput * 100f;
        }

        protected override FeedbackCapabilities GD_GetFeedbackCapabilities(bool contextual)
        {
            return new FeedbackCapabilities()
            {
                Brake = true,
                Throttle = true,
                ABSActive = true,
                TCActive = true,
                Speed = true
            };
        }

        protected override double GD_SpeedKmh()
        {
            // Passed through unchanged, so the shared-memory speed must already be in km/h.
            return NewData.Raw.CarLive.Speed;
        }

        protected override int GD_Position()
        {
            return NewData.Raw.CarLive.Position;
        }

        protected override int GD_CompletedLaps()
        {
            return NewData.Raw.CarLive.CompletedLaps;
        }

        protected override double GD_TrackPositionPercent()
        {
            return NewData.Raw.CarLive.LapProgress;
        }

        protected override double GD_MaxRpm()
        {
            return NewData.Raw.CarLive.MaxEngineRPM;
        }

        protected override double GD_Rpms()
        {
            return NewData.Raw.CarLive.EngineRPM;
        }

        protected override double GD_Redline()
        {
            // The redline reports OptimalShiftRPM, not MaxEngineRPM.
            return NewData.Raw.CarLive.OptimalShiftRPM;
        }

        public override int? GD_SpotterCarLeft()
        {
            // The int value always converts to a non-null int?, so this never reports the spotter
            // value as unavailable.
            return NewData.Raw.CarLive.CarLeft;
        }

        public override int? GD_SpotterCarRight()
        {
            return NewData.Raw.CarLive.CarRight;
        }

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

        protected override RennsportWrap GetNewRawData()
        {
            return datareader.GetData();
        }

        protected override bool IsGameInMenus()
        {
            return false;
        }

        protected override bool IsGamePaused()
        {
            return false;
        }

        protected override bool IsGameRunning()
        {
            return datareader.TryOpenDebounced();
        }

        protected override void PreParseData()
        {
        }
    }
}
