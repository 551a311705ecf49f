/*
 * Feeds IL-2 telemetry into the shared game-manager base. GetNewReader builds an IL2Reader for a
 * UDP port, GetNewRawData hands the base that reader's latest committed state, and IsGameRunning
 * waits until the state has a focused object and a motion packet. The GD_ accessors read
 * NewData.Raw and convert units and axes, while those marked NotAvailable return a fixed 0 or
 * null. GD_FeedbackData compares the previous and current frames and keeps a touchdown count in
 * lastContactscount between calls.
 */
using GameReaderCommon;
using GSIReader.IL2.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using GameReaderCommon.Feedback;
using TaltaZa;
using TaltaZa.Extensions;
using GSIReader;

namespace GSIReader.IL2
{
    [GameInstallManager(typeof(IL2InstallManager))]
    public class IL2Manager : SimpleGameManagerBase<IL2State, IL2Reader>, IUDPGame
    {
        /// <summary>
        /// Touchdown total carried from one GD_FeedbackData call to the next. It only grows while
        /// frame pairs keep arriving, and it goes back to 0 once a call finds no running game or a
        /// missing frame.
        /// </summary>
        int lastContactscount;

        [NotAvailable]
        public override bool? GD_PushToPassActive()
        {
            return null;
        }

        [NotAvailable]
        protected override int GD_Flag_Green()
        {
            return 0;
        }

        [NotAvailable]
        protected override double GD_Handbrake()
        {
            return 0;
        }

        protected override int GD_MaxGears()
        {
            return 0;
        }

        protected override double GD_SpeedKmh()
        {
            // EAS is scaled by 3.6, the m/s to km/h factor, so 50 becomes 180. GD_GroundSpeedKmH
            // returns the same value.
            return data.GameNewData.Raw.EAS * 3.6;
        }

        protected override double GD_MaxRpm()
        {
            // Averages MaxRPM over installed engines only, with 1000 passed as the fallback.
            // Engines of 2700 and 2900 give 2800.
            return NewData.Raw.Engines.Where(i => i.IsInstalled).AverageOrDefault(t => t.MaxRPM, 1000f);
        }

        protected override double GD_Rpms()
        {
            // Takes the highest RPM among installed engines, fallback 0, so a twin at 2400 and
            // 2600 reads 2600.
            return NewData.Raw.Engines.Where(i => i.IsInstalled).MaxOrDefault(t => t.RPM, 0f);
        }

        protected override double? GD_AccelerationSway()
        {
            // Sway, heave and surge read the z, y and x accelerations, in that order, unscaled and
            // with the raw sign.
            return NewData.Raw.MotionOutput.Acc_z;
        }

        protected override double? GD_AccelerationHeave()
        {
            return NewData.Raw.MotionOutput.Acc_y;
        }

        protected override double? GD_AccelerationSurge()
        {
            return NewData.Raw.MotionOutput.Acc_x;
        }

        [NotAvailable]
        public override int GD_TurnIndicatorLeft()
        {
            return 0;
        }

        [NotAvailable]
        public override int GD_TurnIndicatorRight()
        {
            return 0;
        }

        [NotAvailable]
        protected override double GD_ERSMax()
        {
            return 0;
        }

        [NotAvailable]
        protected override int GD_Flag_Orange()
        {
            return 0;
        }

        [NotAvailable]
        protected override double GD_ERSStored()
        {
            return 0;
        }

        [NotAvailable]
        protected override int? GD_EngineMap()
        {
            return null;
        }


        public IL2Manager()
        {

        }
        public IDisposable GetNewReader(int port)
        {
            return new IL2Reader(port);
        }

        public override void Exit()
        {
            datareader?.Dispose();
        }

        protected override string GD_CarModel()
        {
            return NewData.Raw.FocusedObject;
        }

        protected override double GD_OrientationYaw()
        {
            // Yaw and pitch go through RadianToDegree and are then negated, while roll below keeps
            // the raw sign.
            return -((double)NewData.Raw.MotionOutput.Yaw).RadianToDegree();
        }

        protected override double GD_OrientationPitch()
        {
            return -((double)NewData.Raw.MotionOutput.Pitch).RadianToDegree();
        }


        [NotAvailable]
        protected override double GD_OrientationRoll()
        {
            return ((double)NewData.Raw.MotionOutput.Roll).RadianToDegree();
        }

        protected override FeedbackCapabilities GD_GetFeedbackCapabilities(bool contextual)
        {
            // Brake, wheel slip, gear and local velocity are reported off, and the contextual flag
            // does not change the result.
            return new FeedbackCapabilities()
            {
                Brake = false,
                RPM = true,
                Speed = true,
                Yaw = true,
                Pitch = true,
                Roll = true,
                WheelsSlip = false,
                SuspensionVelocity = true,
                Sway = true,
                Surge = true,
                Heave = true,
                Gear = false,
                LocalVelocity = false,
                PitchChangeVelocity = true,
                YawChangeVelocity = true,
                RollChangeVelocity = true,
                FlightIsOnGround = true,
                FlightGroundContactsCount = true,
                UseGimbleLockSanitizer = true
            };
        }

        protected override double? GD_PitchChangeVelocity()
        {
            // The angular rates map spin y to pitch, x to roll and z to yaw, converted to degrees
            // with the raw sign.
            return ((double)NewData.Raw.MotionOutput.Spin_y).RadianToDegree();
        }

        protected override double? GD_RollChangeVelocity()
        {
            return ((double)NewData.Raw.MotionOutput.Spin_x).RadianToDegree();
        }

        protected override double? GD_YawChangeVelocity()
        {
            return ((double)NewData.Raw.MotionOutput.Spin_z).RadianToDegree();
        }

        protected override double? GD_GroundSpeedKmH()
        {
            return data.GameNewData.Raw.EAS * 3.6;
        }

        protected override FeedbackData GD_FeedbackData()
        {
            FeedbackData res = new FeedbackData()
            {
                DefaultMaxSpeed = 200
            };
            // Both frames are needed because touchdowns are found by comparing old and new gear
            // pressure. Otherwise callers get the default above, with only DefaultMaxSpeed set.
            if (data.GameRunning && data.GameOldData != null && data.GameNewData != null)
            {
                res = new FeedbackData()
                {
                    DefaultMaxSpeed = 200
                };

                //-------------------------------------
                //Landing Gears
                //-------------------------------------

                res.FlightIsOnGround = NewData.Raw.LandingGears.Any(i => i.Pressure > 0 & i.IsInstalled);
                // The aircraft counts as on the ground when any installed gear shows pressure
                // above 0. The contact count starts from the previous total and gains one per gear
                // that was installed with zero pressure last frame and has positive pressure now,
                // so a total of 2 plus one touchdown gives 3.
                res.FlightGroundContactsCount = lastContactscount;

                List<double> left = new List<double>(), right = new List<double>();
                // The old frame is indexed with the new frame's index, so both gear arrays must
                // have the same length, such as the four slots that Prepare makes.
                for (int j = 0; j < NewData.Raw.LandingGears.Length; j++)
                {
                    res.FlightGroundContactsCount += OldData.Raw.LandingGears[j].IsInstalled && OldData.Raw.LandingGears[j].Pressure == 0 && NewData.Raw.LandingGears[j].IsInstalled && NewData.Raw.LandingGears[j].Pressure > 0 ? 1 : 0;
                    // Gears with AFPosition[2] below 0.25 feed both sides. The others go left when
                    // AFPosition[1] is negative and right otherwise, so a gear at y -1.2, z 2.0
                    // goes only to the left list.
                    var i = NewData.Raw.LandingGears[j];
                    //---------------------------------
                    // Suspension bumbpiness
                    //---------------------------------
                    if (i.AFPosition[2] < 0.25)
                    {
                        left.Add(i.Velocity);
                        right.Add(i.Velocity);
                    }
                    else
                    {
                        if (i.AFPosition[1] < 0)
                            left.Add(i.Velocity);
                        else
                            right.Add(i.Velocity);
                    }

                }
                lastContactscount = res.FlightGroundContactsCount;
                // Each side keeps its velocity of largest magnitude with its sign, or 0 when the
                // list is empty. Left values -0.3, 0.8 and -1.5 give -1.5, and -0.15 for
                // SuspensionVelocityMs after the division by 10.
                res.SuspensionVelocityMs[0] = left.OrderByDescending(i => Math.Abs(i)).FirstOrDefault() / 10;
                res.SuspensionVelocity[0] = left.OrderByDescending(i => Math.Abs(i)).FirstOrDefault() / 1;
                res.SuspensionVelocityMs[1] = right.OrderByDescending(i => Math.Abs(i)).FirstOrDefault() / 10;
                res.SuspensionVelocity[1] = right.OrderByDescending(i => Math.Abs(i)).FirstOrDefault() / 1;

                // Slots 2 and 3 take the same left and right values as slots 0 and 1.
                res.SuspensionVelocityMs[2] = left.OrderByDescending(i => Math.Abs(i)).FirstOrDefault() / 10;
                res.SuspensionVelocity[2] = left.OrderByDescending(i => Math.Abs(i)).FirstOrDefault() / 1;
                res.SuspensionVelocityMs[3] = right.OrderByDescending(i => Math.Abs(i)).FirstOrDefault() / 10;
                res.SuspensionVelocity[3] = right.OrderByDescending(i => Math.Abs(i)).FirstOrDefault() / 1;
            }
            else
            {
                lastContactscount = 0;
            }
            return res;
        }

        public override IL2State GetDataSample()
        {
            return new IL2State().Prepare();
        }

        public override bool IsGameInRace()
        {
            // Fixed answers: always in race, and never in menus or paused.
            return true;
        }

        protected override IL2State GetNewRawData()
        {
            return datareader.LatestCommitedData.JsonCloneSimple();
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
            // Running needs a live reader and a complete state, meaning a non-blank focused object
            // and a non-zero motion packet id.
            return datareader.IsRunning && datareader.LatestCommitedData.IsComplete();
        }

        protected override void PreParseData()
        {
        }
    }

}
