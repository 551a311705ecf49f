/*
 * Extends the RBR game manager so its telemetry comes from binary TelemetryData packets received
 * over UDP, while game detection still goes through the base class. The UDP reader is created in
 * the UDPPort setter, and IsGameRunning copies the reader's latest packet into lastData. The GD_
 * getters then read accelerations, tyre pressure and wear, brake temperature and damper velocity
 * from NewData.Raw.NGPTelemetry, converting units where needed.
 */
using GameReaderCommon;
using GameReaderCommon.Feedback;
using GameReaderCommon.UDP;

using LFSReader.RBRUdp;

using RBR;

using SimHub;

using System;
using System.Collections.Generic;
using System.Net;

namespace LFSReader
{
    public class RBRNGPManager : RBRManager, IUDPGame
    {

        /// <summary>
        /// Null until UDPPort is first assigned; Exit, IsGameRunning, IsGameInRace and
        /// UDPForwardTargets all dereference it, so the port has to be set before any of them runs.
        /// </summary>
        private BinaryUDPReader<TelemetryData> udpreader;

        private int _UDPPort;

        public override void Start()
        {
            base.Start();
        }

        protected override double? GD_AccelerationSway()
        {
            // Negates the value and multiplies it by standard gravity, 9.80665, turning a reading
            // in g into m/s²; e.g. sway 0.5 gives -4.903. Heave and surge below use the same
            // conversion.
            return -NewData.Raw.NGPTelemetry.car.accelerations.sway * 9.80665f;
        }

        protected override double? GD_AccelerationHeave()
        {
            return -NewData.Raw.NGPTelemetry.car.accelerations.heave * 9.80665f;
        }

        protected override double? GD_AccelerationSurge()
        {
            return -NewData.Raw.NGPTelemetry.car.accelerations.surge * 9.80665f;
        }

        public override void Exit()
        {
            // The reader is disposed before the base shuts down.
            udpreader.Dispose();
            base.Exit();
        }
        public override FeedbackCapabilities GetFeedbackCapabilities()
        {
            FeedbackCapabilities result = base.GetFeedbackCapabilities();
            // Advertises the two extras this class fills in: sway acceleration and suspension
            // velocity.
            result.Sway = true;
            result.SuspensionVelocity = true;
            return result;
        }
        protected override FeedbackData GD_FeedbackData()
        {
            FeedbackData result = base.GD_FeedbackData();
            // Suspension velocity is filled only when both the previous and the current sample
            // exist; otherwise the base result is returned as it is.
            if (OldData != null && NewData != null)
            {
                var oldSuspensions = OldData.Raw.NGPTelemetry.car.GetSuspensions();
                var newSuspensions = NewData.Raw.NGPTelemetry.car.GetSuspensions();
                for (int i = 0; i < 4; i++)
                {

                    // Copies each damper's piston velocity directly for four corners, in the order
                    // GetSuspensions returns them.
                    result.SuspensionVelocity[i] = newSuspensions[i].damper.pistonVelocity;
                }
            }
            return result;
        }

        protected override RBRData GetNewRawData()
        {
            return base.GetNewRawData();
        }

        public override RBRData GetDataSample()
        {
            // The helper takes the object by ref and fills it from shared memory; the result is
            // cast back and wrapped as a sample.
            object telem = default(TelemetryData);
            SharedMemoryHelper.FillSharedMemory(ref telem);
            return new RBRData { NGPTelemetry = (TelemetryData)telem };
        }

        protected override bool IsGameRunning()
        {
            // Both the base check and a running UDP reader are needed, and only then is the
            // reader's latest packet stored into lastData; a stopped reader leaves the previous
            // telemetry in place.
            if (base.IsGameRunning() && udpreader.IsRunning)
            {
                lastData.NGPTelemetry = udpreader.LatestData;
                return true;
            }
            return false;
        }

        public override bool IsGameInRace()
        {
            return base.IsGameInRace() && udpreader.IsRunning;
        }


        // Convert Pa to psi for tire pressure
        protected override double GD_TyrePressureFrontLeft()
        {
            // e.g. 200000 Pa × 0.000145038 gives about 29.0 psi; the other three corners use the
            // same factor.
            return NewData.Raw.NGPTelemetry.car.suspensionLF.wheel.tire.pressure * 0.000145038;
        }

        protected override double GD_TyrePressureFrontRight()
        {
            return NewData.Raw.NGPTelemetry.car.suspensionRF.wheel.tire.pressure * 0.000145038;
        }

        protected override double GD_TyrePressureRearLeft()
        {
            return NewData.Raw.NGPTelemetry.car.suspensionLB.wheel.tire.pressure * 0.000145038;
        }

        protected override double GD_TyrePressureRearRight()
        {
            return NewData.Raw.NGPTelemetry.car.suspensionRB.wheel.tire.pressure * 0.000145038;
        }

        protected override double GD_TyreWearFrontLeft()
        {
            var telemetry = NewData.Raw.NGPTelemetry;
            return telemetry.car.suspensionLF.wheel.tire.GetWear();
        }

        protected override double GD_TyreWearFrontRight()
        {
            var telemetry = NewData.Raw.NGPTelemetry;
            return telemetry.car.suspensionRF.wheel.tire.GetWear();
        }

        protected override double GD_TyreWearRearLeft()
        {
            var telemetry = NewData.Raw.NGPTelemetry;
            return telemetry.car.suspensionLB.wheel.tire.GetWear();
        }

        protected override double GD_TyreWearRearRight()
        {
            var telemetry = NewData.Raw.NGPTelemetry;
            return telemetry.car.suspensionRB.wheel.tire.GetWear();
        }

        // brake temperature
        protected override double GD_BrakeTemperatureFrontLeft()
        {
            // Returned exactly as the telemetry gives it, with no unit change.
            return NewData.Raw.NGPTelemetry.car.suspensionLF.wheel.brakeDisk.temperature;
        }

        protected override double GD_BrakeTemperatureFrontRight()
        {
            return NewData.Raw.NGPTelemetry.car.suspensionRF.wheel.brakeDisk.temperature;
        }

        protected override double GD_BrakeTemperatureRearLeft()
        {
            return NewData.Raw.NGPTelemetry.car.suspensionLB.wheel.brakeDisk.temperature;
        }

        protected override double GD_BrakeTemperatureRearRight()
        {
            return NewData.Raw.NGPTelemetry.car.suspensionRB.wheel.brakeDisk.temperature;
        }

        public IDisposable GetNewReader(int port)
        {
            // Each call opens a new reader bound to the given port, and the caller owns it.
            return new BinaryUDPReader<TelemetryData>(port);
        }

        public override int UDPPort
        {
            get => _UDPPort;
            set
            {

                // Forward targets from the current reader are kept and handed to the new one, so
                // changing the port does not drop them.
                var targetlist = new List<IPEndPoint>();
                IUDPForward forward = udpreader;
                if (forward != null)
                {
                    targetlist = forward.UDPForwardTargets;
                }

                if (_UDPPort != 0 && udpreader != null)
                {

                    System.Diagnostics.Debugger.Break();
                }
                datareader?.Dispose();
                var newreader = this.GetNewReader(value);
                var newfw = newreader as IUDPForward;
                if (newfw != null)
                {
                    newfw.UDPForwardTargets = targetlist;
                }
                // The cast relies on GetNewReader returning a BinaryUDPReader<TelemetryData>,
                // which it does here.
                this.udpreader = (BinaryUDPReader<TelemetryData>)newreader;
                _UDPPort = value;

            }
        }

        public override List<IPEndPoint> UDPForwardTargets
        {
            // Reads and writes pass straight to the current reader; the UDPPort setter copies
            // these targets onto each replacement reader.
            get => this != null ? ((IUDPForward)udpreader).UDPForwardTargets : null;
            set
            {
                if (this != null) ((IUDPForward)udpreader).UDPForwardTargets = value;
            }
        }
    }
}
