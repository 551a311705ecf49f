/*
 * Registers the mapping between MotionInputData properties and numeric field indexes on a
 * CompactBinary serializer, giving each index a getter used when writing and a setter used when
 * reading. The writing and reading sides must run the same call sequence so that their indexes
 * agree. CompactBinary.AddField adds 1000 to each index and rebuilds its lookup dictionary, so an
 * index registered twice would throw. The serialize flag only changes how time is mapped.
 */
using SimHub.Plugins.Motion.Binary.Serializer;
using SimHub.Plugins.Motion.Models;


namespace SimHub.Plugins.Motion.Binary
{
    internal class Factory
    {
        /// <summary>
        /// Call this once per serializer instance, before any record is read or written. A second
        /// call would register every index again, and the dictionary rebuild would throw.
        /// </summary>
        internal static void AddFields(CompactBinary<MotionInputData> serializer, bool serialize)
        {
            if (serialize)
            {
                // Both setters cast TimeData to the concrete TimeData class. If the container
                // holds another implementation, the as-cast yields null and the assignment throws
                // NullReferenceException.
                serializer.AddField(47, d => d.TimeData.TimeMs, (d, v) => (d.TimeData as TimeData).TimeMs = v);
            }
            else
            {
                serializer.AddField(47, d => d.TimeData.TimeMs, (d, v) => (d.TimeData as TimeData).TimeMs = v);
                // When reading, index 1 is also accepted: its value is decoded as a float and
                // stored into TimeMs, so time arrives whichever of the two indexes a stream uses.
                // Writing only emits index 47.
                serializer.AddField(1, d => (float)d.TimeData.TimeMs, (d, v) => (d.TimeData as TimeData).TimeMs = v);
            }

            // Indexes 2 and 11 both map AccelerationHeave, and indexes 3 and 17 both map
            // ABSActive. If both indexes of a pair appear when reading, the setters run in
            // registration order, so the later index (11 or 17) decides the final value.
            serializer.AddField(2, d => d.AccelerationHeave, (d, v) => d.AccelerationHeave = v);
            serializer.AddField(3, d => d.ABSActive, (d, v) => d.ABSActive = v);
            serializer.AddField(4, d => d.OrientationYawDegrees, (d, v) => d.OrientationYawDegrees = v);
            serializer.AddField(5, d => d.OrientationPitchDegrees, (d, v) => d.OrientationPitchDegrees = v);
            serializer.AddField(6, d => d.OrientationRollDegrees, (d, v) => d.OrientationRollDegrees = v);
            serializer.AddField(7, d => d.GameConnected, (d, v) => d.GameConnected = v);
            serializer.AddField(8, d => d.GameProcessDetected, (d, v) => d.GameProcessDetected = v);
            serializer.AddField(9, d => d.GamePaused, (d, v) => d.GamePaused = v);
            serializer.AddField(10, d => d.AccelerationSway, (d, v) => d.AccelerationSway = v);
            serializer.AddField(11, d => d.AccelerationHeave, (d, v) => d.AccelerationHeave = v);
            serializer.AddField(12, d => d.AccelerationSurge, (d, v) => d.AccelerationSurge = v);
            serializer.AddField(13, d => d.WorldCoordinates, (d, v) => d.WorldCoordinates = v);
            serializer.AddField(14, d => d.SuspensionVelocityMs, (d, v) => d.SuspensionVelocityMs = v);
            // Index 15 has no mapping, so a stream containing tag 1015 makes ReadRecords throw
            // KeyNotFoundException.
            serializer.AddField(16, d => d.GroundSpeed, (d, v) => d.GroundSpeed = v);
            serializer.AddField(17, d => d.ABSActive, (d, v) => d.ABSActive = v);
            serializer.AddField(18, d => d.TCActive, (d, v) => d.TCActive = v);
            serializer.AddField(19, d => d.RPMs, (d, v) => d.RPMs = v);
            serializer.AddField(20, d => d.MaxRPMs, (d, v) => d.MaxRPMs = v);
            serializer.AddField(21, d => d.Brake, (d, v) => d.Brake = v);
            serializer.AddField(22, d => d.Throttle, (d, v) => d.Throttle = v);
            serializer.AddField(23, d => d.Clutch, (d, v) => d.Clutch = v);
            serializer.AddField(24, d => d.WheelsOnKerbs, (d, v) => d.WheelsOnKerbs = v);
            serializer.AddField(25, d => d.IsInPit, (d, v) => d.IsInPit = v);
            serializer.AddField(26, d => d.IsInPitLane, (d, v) => d.IsInPitLane = v);
            serializer.AddField(27, d => d.Gear, (d, v) => d.Gear = v);
            serializer.AddField(28, d => d.LocalVelocityForward, (d, v) => d.LocalVelocityForward = v);
            serializer.AddField(29, d => d.LocalVelocityLateral, (d, v) => d.LocalVelocityLateral = v);
            serializer.AddField(30, d => d.LocalVelocityUpward, (d, v) => d.LocalVelocityUpward = v);
            serializer.AddField(31, d => d.IsOffGround, (d, v) => d.IsOffGround = v);
            serializer.AddField(32, d => d.OrientationPitchVelocityDegreesPerSecond, (d, v) => d.OrientationPitchVelocityDegreesPerSecond = v);
            serializer.AddField(33, d => d.OrientationRollVelocityDegreesPerSecond, (d, v) => d.OrientationRollVelocityDegreesPerSecond = v);
            serializer.AddField(34, d => d.OrientationYawVelocityDegreesPerSecond, (d, v) => d.OrientationYawVelocityDegreesPerSecond = v);
            serializer.AddField(35, d => d.TrackPositionPercent, (d, v) => d.TrackPositionPercent = v);
            serializer.AddField(36, d => d.TrackLength, (d, v) => d.TrackLength = v);
            serializer.AddField(37, d => d.MinIncomingPitch, (d, v) => d.MinIncomingPitch = v);
            serializer.AddField(38, d => d.MaxIncomingPitch, (d, v) => d.MaxIncomingPitch = v);
            serializer.AddField(39, d => d.GearChangeFromInputs, (d, v) => d.GearChangeFromInputs = v);
            serializer.AddField(40, d => d.FlightGroundContactsCount, (d, v) => d.FlightGroundContactsCount = v);
            serializer.AddField(41, d => d.FlightIsOnGround, (d, v) => d.FlightIsOnGround = v);
            serializer.AddField(42, d => d.VehicleModel, (d, v) => d.VehicleModel = v);
            serializer.AddField(43, d => d.WheelsSpeed, (d, v) => d.WheelsSpeed = v);
            serializer.AddField(44, d => d.WheelsRPS, (d, v) => d.WheelsRPS = v);
            serializer.AddField(45, d => d.OrientationYawChangePerSecond, (d, v) => d.OrientationYawChangePerSecond = v);
            serializer.AddField(46, d => d.IsKeyData, (d, v) => d.IsKeyData = v);
            serializer.AddField(48, d => d.HandBrake, (d, v) => d.HandBrake = v);
        }


    }


}
