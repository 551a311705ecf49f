using GameReaderCommon;
using GameReaderCommon.Feedback;
using GameReaderCommon.UDP;
using LFSReader.RBRUdp;
using RBR;
using System;
using System.Collections.Generic;
using System.Net;

using static LFSReader.RBRUdp.TelemetryData;

namespace LFSReader
{

    /// <summary>
    /// Richard Burns Rally NGP variant. It reads telemetry from UDP when available, otherwise from
    /// shared memory, and adds motion, suspension, tyre and brake channels.
    /// </summary>
    public class RBRNGPManager : RBRManager, IUDPGame, IGameManager, ICarManager, IUDPForward
    {
        BinaryUDPReader<LFSReader.RBRUdp.TelemetryData> udpreader;

        bool UDPWasRunning = true;
        public override void Start()
        {
            base.Start();
        }
        /// <summary>
        /// Game accelerations are in g and are scaled to m/s² by 9.80665. Sway and surge are
        /// negated to match the expected sign convention.
        /// </summary>
        protected override double? GD_AccelerationSway() { return -base.NewData.Raw.NGPTelemetry.car.accelerations.sway * 9.80665f; }
        protected override double? GD_AccelerationHeave() { return base.NewData.Raw.NGPTelemetry.car.accelerations.heave * 9.80665f; }
        protected override double? GD_AccelerationSurge() { return -base.NewData.Raw.NGPTelemetry.car.accelerations.surge * 9.80665f; }
        public override void Exit()
        {
            udpreader?.Dispose();
            base.Exit();
        }
        protected override FeedbackCapabilities GD_GetFeedbackCapabilities(bool contextual)
        {
            var result = base.GD_GetFeedbackCapabilities(contextual);

            result.Sway = true;
            result.Surge = true;
            result.Heave = true;
            result.Yaw = true;
            result.Pitch = true;
            result.Roll = true;

            result.SuspensionVelocity = true;

            return result;
        }


        /// <summary>
        /// Piston velocity needs both a previous and a current sample. Before that, the base values
        /// are returned unchanged.
        /// </summary>
        protected override FeedbackData GD_FeedbackData()
        {
            var result = base.GD_FeedbackData();

            if (OldData != null && NewData != null)
            {
                Suspension[] newSuspensions = NewData.Raw.NGPTelemetry.car.GetSuspensions();
                Suspension[] oldSuspensions = OldData.Raw.NGPTelemetry.car.GetSuspensions();

                // Four corners, in the order returned by GetSuspensions. The same value goes into
                // both velocity arrays.
                for (int a = 0; a < 4; a++)
                    result.SuspensionVelocity[a] = result.SuspensionVelocityMs[a] = newSuspensions[a].damper.pistonVelocity;
            }
            return result;
        }
        protected override RBRData GetNewRawData()
        {
            return base.GetNewRawData();
        }
        public override RBRData GetDataSample()
        {
            // Boxed so the helper can fill it by ref, then unboxed back to the struct.
            object data = default(TelemetryData);
            SharedMemoryHelper.FillSharedMemory(ref data);
            return new RBRData() { NGPTelemetry = (TelemetryData)data };
        }
        /// <summary>
        /// Reports running only while UDP telemetry arrives. Otherwise shared memory fills
        /// lastData, but false is still returned. The flag makes each start or stop log only once.
        /// </summary>
        protected override bool IsGameRunning()
        {
            if (base.IsGameRunning())
            {
                if (udpreader.IsRunning)
                {
                    if (!UDPWasRunning)
                        SimHub.Logging.Current.Info("Started receiving NGP UDP telemetry");
                    UDPWasRunning = true;
                    lastData.NGPTelemetry = udpreader.LatestData;

                    return true;
                }
                else
                {
                    if (UDPWasRunning)
                        SimHub.Logging.Current.Info("Stopped receiving NGP UDP telemetry");
                    UDPWasRunning = false;

                    object data = default(TelemetryData);
                    SharedMemoryHelper.FillSharedMemory(ref data);
                    lastData.NGPTelemetry = (TelemetryData)data;
                }
            }

            return false;
        }
        public override bool IsGameInRace()
        {
            // Being in a race also requires live UDP data.
            return base.IsGameInRace() && udpreader.IsRunning;
        }

        /// <summary>
        /// Converts pascals to psi. For example 200000 Pa × 0.000145038 ≈ 29.0 psi.
        /// </summary>
        protected override double GD_TyrePressureFrontLeft() => base.NewData.Raw.NGPTelemetry.car.suspensionLF.wheel.tire.pressure * 0.000145038;
        protected override double GD_TyrePressureFrontRight() => base.NewData.Raw.NGPTelemetry.car.suspensionRF.wheel.tire.pressure * 0.000145038;
        protected override double GD_TyrePressureRearLeft() => base.NewData.Raw.NGPTelemetry.car.suspensionLB.wheel.tire.pressure * 0.000145038;
        protected override double GD_TyrePressureRearRight() => base.NewData.Raw.NGPTelemetry.car.suspensionRB.wheel.tire.pressure * 0.000145038;

        protected override double GD_TyreWearFrontLeft() { var d = NewData.Raw.NGPTelemetry; return d.car.suspensionLF.wheel.tire.GetWear(); }
        protected override double GD_TyreWearFrontRight() { var d = NewData.Raw.NGPTelemetry; return d.car.suspensionRF.wheel.tire.GetWear(); }
        protected override double GD_TyreWearRearLeft() { var d = NewData.Raw.NGPTelemetry; return d.car.suspensionLB.wheel.tire.GetWear(); }
        protected override double GD_TyreWearRearRight() { var d = NewData.Raw.NGPTelemetry; return d.car.suspensionRB.wheel.tire.GetWear(); }

        protected override double GD_BrakeTemperatureFrontLeft() => base.NewData.Raw.NGPTelemetry.car.suspensionLF.wheel.brakeDisk.temperature;
        protected override double GD_BrakeTemperatureFrontRight() => base.NewData.Raw.NGPTelemetry.car.suspensionRF.wheel.brakeDisk.temperature;
        protected override double GD_BrakeTemperatureRearLeft() => base.NewData.Raw.NGPTelemetry.car.suspensionLB.wheel.brakeDisk.temperature;
        protected override double GD_BrakeTemperatureRearRight() => base.NewData.Raw.NGPTelemetry.car.suspensionRB.wheel.brakeDisk.temperature;

        public IDisposable GetNewReader(int port)
        {
            return new BinaryUDPReader<TelemetryData>(port);
        }

        private int _UDPPort;
        public override int UDPPort
        {
            get => _UDPPort;
            set
            {
                // Forward targets move from the old reader to the new one, so changing the port
                // keeps forwarding.
                List<IPEndPoint> UDPForwardTargetsOld = new List<IPEndPoint>();
                if (this.udpreader is IUDPForward udp)
                {
                    UDPForwardTargetsOld = udp.UDPForwardTargets;
                }

                // stop listening
                this.udpreader?.Dispose();
                this.datareader?.Dispose();

                // A reader is created for every assigned port, including the first assignment.
                this.udpreader = (BinaryUDPReader<TelemetryData>)(GetNewReader(value));
                if (this.udpreader is IUDPForward newudp)
                {
                    newudp.UDPForwardTargets = UDPForwardTargetsOld;
                }
                _UDPPort = value;
            }
        }

        public override List<IPEndPoint> UDPForwardTargets
        {
            get => this == null ? null : ((IUDPForward)udpreader).UDPForwardTargets;
            set
            {
                if (this != null)
                    ((IUDPForward)udpreader).UDPForwardTargets = value;
            }
        }
    }
}
