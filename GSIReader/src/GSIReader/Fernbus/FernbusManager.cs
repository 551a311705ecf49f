/*
 * Maps Fernbus snapshots from a FernbusReader onto the game manager's data getters. Start starts
 * the base manager and then the reader, which polls the game's local server; Exit stops the
 * reader. IsGameRunning takes a shallow clone of the reader's LatestData into latestData, and
 * GetNewRawData and IsGameInRace read that field, so IsGameRunning has to run before them in each
 * cycle. Most getters read NewData.Raw.Vehicle: throttle, brake and clutch are multiplied by 100,
 * and roll and yaw are negated.
 */
using System;
using GameReaderCommon;
using GSIReader.Fernbus.Models;
using GSIReader.Fernbus.Models.CurrentVehicle;
namespace GSIReader.Fernbus
{
    public class FernbusManager : SimpleGameManagerBase<FernbusWrap, FernbusReader>
    {
        public FernbusManager() : base()
        {
            datareader = new FernbusReader();
        }
        /// <summary>
        /// The reader reassigns fields of its own LatestData object in place on each poll. The
        /// clone fixes this manager's references to one set of sub-objects.
        /// </summary>
        private FernbusWrap latestData;
        protected override int GD_EngineIgnitionOn()
        {
            return NewData.Raw.Vehicle.IgnitionEnabled ? 1 : 0;
        }
        protected override int GD_EngineStarted()
        {
            return NewData.Raw.Vehicle.EngineStarted ? 1 : 0;
        }

        public override void Exit()
        {
            datareader.Stop();
        }

        public override void Start()
        {
            base.Start();
            datareader.Start();
        }

        [NotAvailableAttribute]
        protected override double? GD_AccelerationSway()
        {
            return null;
        }

        [NotAvailableAttribute]
        protected override double? GD_AccelerationHeave()
        {
            return null;
        }

        [NotAvailableAttribute]
        protected override double? GD_AccelerationSurge()
        {
            return null;
        }

        protected override Feedback.FeedbackCapabilities GD_GetFeedbackCapabilities(bool contextual)
        {
            return new Feedback.FeedbackCapabilities()
            {
                Brake = true,
                Gear = true,
                GearGrinding = false,
                RPM = true,
                WheelsRumble = false,
                Speed = true,
                SuspensionVelocity = true,
                WheelsSlip = false,
                WheelsRPS = false,
                WheelsSpeed = false,
                Yaw = true,
                Pitch = true,
                Roll = true,
                LocalVelocity = false,
            };
        }

        protected override Feedback.FeedbackData GD_FeedbackData()
        {
            // Suspension velocity needs a previous packet and its time, so nothing is filled until
            // old data exists.
            bool dataAvailable = data.GameRunning && (data.GameOldData != null);
            var b = new Feedback.FeedbackData()
            {
                DefaultMaxSpeed = 150
            };
            if (dataAvailable)
            {
                var vehicle = NewData.Raw.Vehicle;
                // Only exactly four wheels are used; any other count leaves the suspension arrays
                // untouched.
                if(vehicle.Wheels != null && vehicle.Wheels.Length == 4)
                {
                    for (int i = 0; i < 4; i++)
                    {
                        // SuspensionVelocity is the change per sample; SuspensionVelocityMs
                        // divides that change by the seconds between packets. Example: current
                        // 0.12, previous 0.10, packets 0.02 s apart gives 0.02 and 1.0.
                        b.SuspensionVelocity[i] = vehicle.Wheels[i].CurrentSuspension - vehicle.Wheels[i].PreviousSuspension;
                        b.SuspensionVelocityMs[i] = (vehicle.Wheels[i].CurrentSuspension - vehicle.Wheels[i].PreviousSuspension)
                        / ((this.data.NewData.PacketTime - this.data.OldData.PacketTime).TotalSeconds);
                    }
                    
                }
                
            }
            return b;
        }
        protected override double GD_OrientationPitch()
        {
            return NewData.Raw.Vehicle.Rotation.Pitch;
        }

        protected override double GD_OrientationRoll()
        {
            // Roll and yaw are sign-flipped relative to the game's values; pitch is not.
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
            // Left is on only when IndicatorState is not positive and IndicatorValue is positive.
            // Example: state -1 and value 1 gives left 1 and right 0. State 0 with a positive
            // value turns on both sides.
            return NewData.Raw.Vehicle.IndicatorState > 0 || NewData.Raw.Vehicle.IndicatorValue <= 0 ? 0 : 1;
        }

        public override int GD_TurnIndicatorRight()
        {
            return NewData.Raw.Vehicle.IndicatorState < 0 || NewData.Raw.Vehicle.IndicatorValue <= 0 ? 0 : 1;
        }

        protected override string GD_Gear()
        {
            Gearbox gb = NewData.Raw.Vehicle.Gearbox;
            // The selector decides first, case-insensitively: "R" or "N" is returned directly. Any
            // other selector, or null, falls through to the gear number: -1 gives R, 0 gives N,
            // and otherwise the number itself, so selector "D" with gear 3 gives "3".
            switch (gb.CurrentSelector?.ToUpperInvariant())
            {
                case "R":
                    return "R";
                case "N":
                    return "N";
                default:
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
        }

        protected override int GD_MaxGears()
        {
            // GearCount is a long and is narrowed to int.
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
            return NewData.Raw.Vehicle.Throttle * 100;
        }

        protected override string GD_CarModel()
        {
            // Falls back to ActorName when the model name is null, empty or whitespace.
            return string.IsNullOrWhiteSpace(NewData.Raw.Vehicle.VehicleModel) ? NewData.Raw.Vehicle.ActorName : NewData.Raw.Vehicle.VehicleModel;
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
            // Sample shape with fixed array sizes: 10 stops, 4 wheels and 20 buttons, all left as
            // default elements.
            return new FernbusWrap()
            {
                Mission = new Mission()
                {
                    Stops = new Stop[10]
                },
                Player = new Player(),
                Vehicle = new Vehicle()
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
            // Uses the snapshot taken in IsGameRunning; the game counts as in race only while a
            // vehicle is reported.
            return latestData.Vehicle != null;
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
            // FixingBrake maps to full handbrake (100) or none (0).
            return NewData.Raw.Vehicle.FixingBrake ? 100 : 0;
        }

        protected override bool IsGameRunning()
        {
            // The reader sets LatestData to null after a failed poll, which makes the game count
            // as not running.
            latestData = datareader.LatestData?.Clone();
            return latestData != null;
        }

        protected override void PreParseData()
        {
            
        }
    }
}
