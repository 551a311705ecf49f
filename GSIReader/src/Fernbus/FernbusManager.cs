/*
 * Adapts the Fernbus polling reader to the game-manager base class. The reader polls in the
 * background, and IsGameRunning takes a shallow copy of its latest snapshot into latestData.
 * GetNewRawData hands that copy to the base class, and the GD_ methods read it through
 * NewData.Raw.Vehicle. A null snapshot, which the reader leaves behind after a failed poll, means
 * the game is not running.
 */
using GameReaderCommon;
using GameReaderCommon.Feedback;
using Log = TaltaZa.WoteverLog;
using GSIReader.Fernbus.Models;
using GSIReader.Fernbus.Models.CurrentVehicle;
using System.Collections.Concurrent;

namespace GSIReader.Fernbus
{
    public class FernbusManager : SimpleGameManagerBase<FernbusWrap, FernbusReader>
    {
        /// <summary>
        /// Snapshot returned by GetNewRawData. It is only assigned in IsGameRunning, so that must
        /// run first.
        /// </summary>
        FernbusWrap latestData;

        protected override int GD_EngineIgnitionOn()
        {
            return NewData.Raw.Vehicle.IgnitionEnabled ? 1 : 0;
        }

        protected override int GD_EngineStarted()
        {
            return NewData.Raw.Vehicle.EngineStarted ? 1 : 0;
        }

        public FernbusManager()
        {
           
            datareader = new FernbusReader();
        }


        public override void Exit()
        {
            this.datareader.Stop();
        }

        /// <summary>
        /// Polling begins here, not in the constructor, so no requests are sent before Start.
        /// </summary>
        public override void Start()
        {
            base.Start();
            datareader.Start();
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

        protected override FeedbackCapabilities GD_GetFeedbackCapabilities()
        {
            return new FeedbackCapabilities() { Brake = true,
                Gear = true,
                GearGrinding = false,
                RPM = true,
                WheelsRumble = false,
                Speed = true,
                SuspensionVelocity = true,
                WheelsSlip = false ,
                WheelsRPS = false,
                WheelsSpeed = false,
                YawPitchRoll = true,
                Velocity = false
            };
        }

        protected override FeedbackData GD_FeedbackData()
        {
            // Feedback is filled only when the game is running, speed is above 1 km/h and a
            // previous frame exists; otherwise an empty FeedbackData with DefaultMaxSpeed 150 is
            // returned.
            bool valid = data.GameRunning && data.NewData.SpeedKmh > 1 && data.GameOldData != null;
            FeedbackData feedback = new FeedbackData() { DefaultMaxSpeed = 150 };

            if (valid)
            {
                var vehicle = NewData.Raw.Vehicle;
                // Each wheel's suspension velocity is current minus previous suspension, so 0.12
                // and 0.10 give 0.02. It is set only when exactly four wheels are present.
                if (vehicle.Wheels != null && vehicle.Wheels.Length == 4)
                {
                    for (int i = 0; i < 4; i++)
                    {
                        feedback.SuspensionVelocity[i] = vehicle.Wheels[i].CurrentSuspension - vehicle.Wheels[i].PreviousSuspension;
                    }
                }
            }

            return feedback;
        }

        protected override double GD_OrientationPitch()
        {
            return NewData.Raw.Vehicle.Rotation.Pitch;
        }

        protected override double GD_OrientationRoll()
        {
            // Roll and yaw are negated; pitch is passed through as reported.
            return -NewData.Raw.Vehicle.Rotation.Roll;
        }

        protected override double GD_OrientationYaw()
        {
            return -NewData.Raw.Vehicle.Rotation.Yaw;
        }

        protected override double GD_SpeedKmh()
        {
            return NewData.Raw.Vehicle.Speed;
        }

        public override int GD_TurnIndicatorLeft()
        {
            // A side is lit when IndicatorValue is above 0, and IndicatorState picks it: negative
            // gives left, positive gives right, and 0 gives both. For example, state 0 with value
            // 1 returns 1 from both methods.
            return (NewData.Raw.Vehicle.IndicatorState <=0 && NewData.Raw.Vehicle.IndicatorValue  > 0) ? 1 : 0;

        }

        public override int GD_TurnIndicatorRight()
        {
            return (NewData.Raw.Vehicle.IndicatorState >= 0 && NewData.Raw.Vehicle.IndicatorValue > 0) ? 1 : 0;

        }

        protected override string GD_Gear()
        {
            // -1 maps to R, 0 to N, and any other gear to its number as text, so 3 gives "3".
            switch (NewData.Raw.Vehicle.Gearbox.CurrentGear)
            {
                case -1:
                    return "R";
                case 0:
                    return "N";
                default:
                    return NewData.Raw.Vehicle.Gearbox.CurrentGear.ToString();
            }
        }

        protected override int GD_MaxGears()
        {
            return (int)NewData.Raw.Vehicle.Gearbox.GearCount;
        }

        protected override double GD_MaxRpm()
        {
            return NewData.Raw.Vehicle.MaxRpm;
        }
        protected override double GD_Rpms()
        {
            return NewData.Raw.Vehicle.Rpm;
        }

        protected override double GD_Fuel()
        {
            return NewData.Raw.Vehicle.CurrentFuel;
        }

        protected override double GD_MaxFuel()
        {
            return NewData.Raw.Vehicle.MaxFuel;
        }


        protected override double GD_Throttle()
        {
            // Throttle, brake and clutch are scaled by 100 to give a percentage, so 1 becomes 100.
            return NewData.Raw.Vehicle.Throttle * 100;
        }

        protected override string GD_CarModel()
        {
            return NewData.Raw.Vehicle.ActorName;
        }

        protected override double GD_Brake()
        {
            return NewData.Raw.Vehicle.Brake * 100;
        }

        protected override double GD_Clutch()
        {
            return NewData.Raw.Vehicle.Gearbox.Clutch * 100;
        }

        public override FernbusWrap GetDataSample()
        {
            // Skeleton for the exposed values, with 10 stops, 4 wheels and 20 buttons. The Wheel
            // and Button slots stay null, while Stop is a struct, so its slots hold default
            // values.
            return new FernbusWrap()
            {
                Mission = new Mission
                {
                    Stops = new Stop[10]
                },
                Player = new Player(), 
                Vehicle = new Vehicle
                {
                    Wheels = new Wheel[4],
                    Buttons = new Button[20],
                    Gearbox = new Gearbox()
                },
                World = new World()                
            };
        }

        protected override double GD_WaterTemperature()
        {
            return NewData.Raw.Vehicle.EngineTemperature;
        }

        public override bool IsGameInRace()
        {
            // Uses latestData set by IsGameRunning; true while the API returned a vehicle.
            return latestData.Vehicle!=null ;
        }

        protected override FernbusWrap GetNewRawData()
        {
            return latestData;
        }

        protected override bool IsGameInMenus()
        {
            return false;
        }

        protected override bool IsGamePaused()
        {
            return false;
        }

        protected override double GD_Handbrake()
        {
            // FixingBrake is on or off, so the handbrake reads 0 or 100.
            return NewData.Raw.Vehicle.FixingBrake ? 100 : 0;
        }

        protected override bool IsGameRunning()
        {
            // The clone keeps the four references as they are now. Later polls, which reassign
            // fields on the reader's object, therefore do not change the frame being processed.
            latestData = datareader.LatestData?.Clone();
            return latestData != null;            
        }

        protected override void PreParseData()
        {
        }
    }
}
