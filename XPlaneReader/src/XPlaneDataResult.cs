/*
 * Holds one snapshot of simulator state from XPlaneDataReader.UpdateData, with decoded aircraft
 * strings, data reference results and two derived vectors. UpdateComputedData must run after
 * SharedData is set. It reorders the local velocity and acceleration axes, rotates them by the
 * aircraft's roll, pitch and yaw, and adds a rotated gravity vector to the acceleration.
 */
using System;
using System.Collections.Generic;
using System.Numerics;
using XPlaneReader.Core;

namespace XPlaneReader
{
    public class XPlaneDataResult
    {
        public SimHubSharedData SharedData { get; set; }
        public Dictionary<string, DataRefResult> DataRefs { get; set; }
        public uint FrameCounter { get; set; }
        public bool IsGameConnected { get; set; }
        public bool IsPaused { get; set; }
        public bool IsSimActive { get; set; }
        public DateTime Timestamp { get; set; }

        public string AircraftDescription { get; set; }
        public string AircraftAuthor { get; set; }
        public string AircraftUiName { get; set; }
        public string AircraftFile { get; set; }
        public string AircraftPath { get; set; }

        /// <summary>
        /// At zero roll, pitch and yaw the rotation is the identity. Local velocity (1, 0, -2)
        /// becomes (2, -1, 0), and zero local acceleration becomes (0, 0, -9.81) from the gravity
        /// term alone.
        /// </summary>
        internal XPlaneDataResult UpdateComputedData()
        {
            var localAcceleration = new Vector3(SharedData.local_ax, SharedData.local_ay, SharedData.local_az);
            var localVelocity = new Vector3(SharedData.local_vx, SharedData.local_vy, SharedData.local_vz);

            Vector3 gravityReference = new Vector3(0, 0, -9.81f);

            // Each vector is reordered as (-z, -x, y) before rotation.
            var rearrangedLocalVelocity = new Vector3(-localVelocity.Z, -localVelocity.X, localVelocity.Y);
            var rearrangedLocalAcceleration = new Vector3(-localAcceleration.Z, -localAcceleration.X, localAcceleration.Y);

            const double degToRad = Math.PI / 180.0;
            var yawRad = SharedData.yaw_deg * degToRad;
            var pitchRad = SharedData.pitch_deg * degToRad;

            // Roll and pitch are negated but yaw is not. System.Numerics uses row vectors, so rotX
            // * rotY * rotZ applies the roll rotation first and the yaw rotation last.
            var rotX = Matrix4x4.CreateRotationX(-(float)(SharedData.roll_deg * degToRad));
            var rotY = Matrix4x4.CreateRotationY(-(float)pitchRad);
            var rotZ = Matrix4x4.CreateRotationZ((float)yawRad);

            var rotationMatrix = rotX * rotY * rotZ;

            LocalVelocity = Vector3.Transform(rearrangedLocalVelocity, rotationMatrix);
            LocalAcceleration = Vector3.Transform(rearrangedLocalAcceleration, rotationMatrix) + Vector3.Transform(gravityReference, rotationMatrix);

            return this;
        }

        /// <summary>
        /// Both stay zero until UpdateComputedData runs.
        /// </summary>
        public Vector3 LocalAcceleration { get; set; } = System.Numerics.Vector3.Zero;
        public Vector3 LocalVelocity { get; set; } = System.Numerics.Vector3.Zero;

    }
}
