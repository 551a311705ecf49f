// AttitudeMath.cs
// Utilities for converting a 3x3 rotation matrix to Yaw/Pitch/Roll (degrees)
// with continuity and axis-sign control.
//
// Build your column-vector 3x3 rotation matrix R (right-handed, right-multiplied).
// Then use:
//   var builder = AttitudeBuilder.FromQuaternion(q);   // or ...
//   var angles  = builder.PermuteAxes(AttitudeConverterAxis.X, AttitudeConverterAxis.Z, AttitudeConverterAxis.Y)
//                        .FlipAxes(1, -1, 1)
//                        .ToEulerYXZ();
//
using System;
using System.Numerics;
using TaltaZa;
using TaltaZa.Extensions;

namespace GameReaderCommon {
    /// <summary>Immutable attitude (degrees) with helpers for continuity.</summary>
    public readonly struct AttitudeAngles {
        public double Yaw { get; }     // about +Y
        public double Pitch { get; }   // about +X
        public double Roll { get; }    // about +Z

        public AttitudeAngles(double yaw, double pitch, double roll) {
            Yaw = yaw;
            Pitch = pitch;
            Roll = roll;
        }

        /// <summary>Unwrap this pose near a previous one (prevent ±180° jumps).</summary>
        public AttitudeAngles UnwrapNear(AttitudeAngles prev) {
            // Each angle is unwrapped on its own, so a pose near gimbal lock can still jump in the
            // other two angles.
            return new AttitudeAngles(
                UnwrapToNear(Yaw, prev.Yaw),
                UnwrapToNear(Pitch, prev.Pitch),
                UnwrapToNear(Roll, prev.Roll)
            );
        }

        public override string ToString() {
            return string.Format("Yaw={0:F3}°, Pitch={1:F3}°, Roll={2:F3}°", Yaw, Pitch, Roll);
        }

        /// <summary>
        /// Example: a=-179, refDeg=179 gives d=-358, then (-358+180)%360=-178, plus 360 is 182, so
        /// the result is 179+2=181.
        /// </summary>
        private static double UnwrapToNear(double a, double refDeg) {
            // choose representative 'a + 360k' closest to refDeg
            double d = a - refDeg;
            // The C# % keeps the sign of the dividend, so a negative d stays negative here and
            // needs the next line.
            d = ((d + 180.0) % 360.0);
            if (d < 0) d += 360.0;
            // The result always lies within [refDeg-180, refDeg+180).
            return refDeg + (d - 180.0);
        }
    }

    /// <summary>Low-level conversions and axis/pose rebasing utilities.</summary>
    public static class AttitudeConverter {
        /// <summary>Build a 3x3 matrix from quaternion (Numerics.Quaternion).</summary>
        public static Matrix4x4 FromQuat(Quaternion q) {
            // The quaternion is normalized first so a non-unit input still yields a pure rotation
            // with no scale.
            q = Quaternion.Normalize(q);
            return  Matrix4x4.CreateFromQuaternion(q);
        }

        /// <summary>
        /// If your source is a world->body rotation, convert to body->world by transpose.
        /// </summary>
        public static Matrix4x4 EnsureBodyToWorld(Matrix4x4 m, bool sourceIsWorldToBody) {
            if (!sourceIsWorldToBody) {
                return m;
            }

            // For a rotation matrix the transpose equals the inverse, so this reverses the
            // direction of the mapping.
            return Matrix4x4.Transpose(m);
        }



        /// <summary>
        /// Apply an axis permutation (signed), i.e., R' = P * R * P^T, where P maps each
        /// target axis (x,y,z) to a source axis (x_from,y_from,z_from).
        /// E.g., targetX=Z,targetY=Y,targetZ=X to swap X/Z.
        /// </summary>
        public static Matrix4x4 ApplyAxisPermutation(
            Matrix4x4 m,
            AttitudeConverterAxis targetXFrom,
            AttitudeConverterAxis targetYFrom,
            AttitudeConverterAxis targetZFrom) {
            // P maps output axes (targetX,targetY,targetZ) to source axes (target*From)
            int ix = (int)targetXFrom;          // 0..2
            // Repeating an axis leaves a row of P all zero, which collapses the result; the three
            // axes are expected to be distinct.
            int iy = (int)targetYFrom;
            int iz = (int)targetZFrom;

            // R as float[3,3]
            float[,] R = new float[3, 3] {
                { m.M11, m.M12, m.M13 },
                { m.M21, m.M22, m.M23 },
                { m.M31, m.M32, m.M33 }
            };

            // P as float[3,3]  (target <- source)
            float[,] P = new float[3, 3];
            // Each row of P holds a single 1, so P is a permutation with no signs; sign changes
            // are the job of ApplyAxisFlips.
            P[0, ix] = 1;
            P[1, iy] = 1;
            P[2, iz] = 1;

            // R' = P * R * P^T
            float[,] R1 = new float[3, 3];
            // R1 starts at zero and builds up sum(P[i,a]*R[a,b]*P[j,b]); because P holds only 0
            // and 1, every R1[i,j] is one element of R moved to a new place.
            for (int i = 0; i < 3; i++) {
                for (int j = 0; j < 3; j++) {
                    for (int a = 0; a < 3; a++) {
                        for (int b = 0; b < 3; b++) {
                            R1[i, j] += P[i, a] * R[a, b] * P[j, b];
                        }
                    }
                }
            }

            // Only the 3x3 rotation block is changed; translation and the fourth row and column
            // are copied through unchanged.
            return new Matrix4x4(
                R1[0, 0], R1[0, 1], R1[0, 2], m.M14,
                R1[1, 0], R1[1, 1], R1[1, 2], m.M24,
                R1[2, 0], R1[2, 1], R1[2, 2], m.M34,
                m.M41, m.M42, m.M43, m.M44
            );
        }

        /// <summary>
        /// Multiply axes by signs (sx,sy,sz ∈ {+1,-1}).
        /// Equivalent to R' = S * R * S^T where S = diag(sx,sy,sz).
        /// </summary>
        public static Matrix4x4 ApplyAxisFlips(Matrix4x4 m, int sx, int sy, int sz) {
            // Element (i,j) is scaled by s_i*s_j. Example: sx=1 and sy=-1 negate M12 and M21,
            // while M11 and M22 stay as they are.
            float sxx = sx * sx;
            float sxy = sx * sy;
            float sxz = sx * sz;
            float syx = sy * sx;
            float syy = sy * sy;
            float syz = sy * sz;
            float szx = sz * sx;
            float szy = sz * sy;
            float szz = sz * sz;

            return new Matrix4x4(
                m.M11 * sxx, m.M12 * sxy, m.M13 * sxz, m.M14,
                m.M21 * syx, m.M22 * syy, m.M23 * syz, m.M24,
                m.M31 * szx, m.M32 * szy, m.M33 * szz, m.M34,
                m.M41, m.M42, m.M43, m.M44
            );
        }

        /// <summary>
        /// Alternative Yaw/Pitch/Roll extraction using a different (also common) Tait–Bryan order: Y(Yaw) → X(Pitch) → Z(Roll).
        /// Unlike EulerYXZ_FromMatrix, this handles gimbal lock explicitly.
        /// </summary>
        /// <remarks>
        ///   sin(pitch) = -m[1,2]
        ///   yaw   = atan2(m[0,2], m[2,2])
        ///   roll  = atan2(m[1,0], m[1,1])
        /// Clamps m[1,2] and falls back gracefully near gimbal lock.
        /// </remarks>
        public static AttitudeAngles EulerYXZ_FromMatrixAlt(Matrix4x4 m) {
            // Indices (row, col) follow common math notation
            double m00 = m.M11; double m02 = m.M13;
            double m10 = m.M21; double m11 = m.M22; double m12 = m.M23;
            double m20 = m.M31; double m22 = m.M33;

            // sin(pitch) = -m12  (using this alternative convention)
            double s = -m12;
            // Float rounding can push |s| just past 1, which would make Asin return NaN.
            s = MathExtensions.Clamp(s, -1.0, 1.0);

            double pitch = Math.Asin(s);

            // Yaw eligible when cos(pitch) != 0
            double yaw = Math.Atan2(m02, m22);

            // Roll eligible when cos(pitch) != 0
            double roll = Math.Atan2(m10, m11);

            // Gimbal-lock handling: when |sin(pitch)| ~ 1, yaw/roll are coupled.
            // We return a continuous solution by forcing roll = 0.
            const double gimbal = 0.999999;
            // Past this threshold cos(pitch) is about 0.0014 or less, so the atan2 inputs above
            // are close to noise.
            if (Math.Abs(s) > gimbal) {
                // Keep pitch at ±90°, push the rest into yaw, and zero roll (arbitrary choice)
                pitch = Math.Sign(s) * (Math.PI / 2.0);

                // Derive yaw from the dominant remaining column, zero roll
                yaw = Math.Atan2(-m20, m00);
                // At gimbal lock only yaw+roll or yaw-roll can be recovered, so all of the
                // rotation is placed in yaw.
                roll = 0.0;
            }

            return new AttitudeAngles(yaw * (180.0 / Math.PI), pitch * (180.0 / Math.PI), roll * (180.0 / Math.PI));
        }


        /// <summary>
        /// Yaw/Pitch/Roll from the CAMERA (body→world) rotation matrix R_bw.
        /// Works directly with column-vector math (v' = R * v).
        /// </summary>
        public static AttitudeAngles EulerYXZ_FromMatrix(Matrix4x4 m) {
            // Use clear names you can match to your matrix dump
            double m31 = m.M13;   // third element of first row
            // The local is named m31 but reads M13 (row 1, column 3); its name does not match the
            // row and column it reads.
            double m10 = m.M21;   // first element of second row
            double m11 = m.M22;   // second element of second row
            double m12 = m.M23;   // third element of second row
            double m22 = m.M33;   // third element of third row

            // Pitch: pitch = asin(-row2.Z) == asin(-M23) for your convention
            double sinPitch = -m12;
            // This clamp stops a NaN from Asin when rounding leaves |sinPitch| slightly above 1.
            sinPitch = Math.Max(-1.0, Math.Min(1.0, sinPitch));
            double pitch = Math.Asin(sinPitch);

            // Yaw  : yaw   = atan2(row1.Z, row3.Z) == atan2(M13, M33)
            double yaw = Math.Atan2(m31, m22);

            // Roll : roll  = atan2(row2.X, row2.Y) == atan2(M21, M22)
            double roll = Math.Atan2(m10, m11);

            return new AttitudeAngles(
                yaw * (180.0 / Math.PI),
                pitch * (180.0 / Math.PI),
                roll * (180.0 / Math.PI)
            );
        }
    }

    /// <summary>Fluent builder: read once, transform many times, then extract Yaw/Pitch/Roll.</summary>
    public sealed class AttitudeBuilder {
        /// <summary>
        /// Each transform replaces _m in place, so the order of the chained calls decides the
        /// result.
        /// </summary>
        private Matrix4x4 _m;

        private AttitudeBuilder(Matrix4x4 m) {
            _m = m;
        }

        // Factories

        public static AttitudeBuilder FromQuaternion(Quaternion q) {
            return new AttitudeBuilder(AttitudeConverter.FromQuat(q));
        }

        // Transforms (chainable)

        public AttitudeBuilder EnsureBodyToWorld(bool sourceIsWorldToBody) {
            _m = AttitudeConverter.EnsureBodyToWorld(_m, sourceIsWorldToBody);
            return this;
        }

        /// <summary>
        /// Permute axes by specifying, for each output axis, which source axis it maps from.
        /// </summary>
        public AttitudeBuilder PermuteAxes(AttitudeConverterAxis xFrom, AttitudeConverterAxis yFrom, AttitudeConverterAxis zFrom) {
            _m = AttitudeConverter.ApplyAxisPermutation(_m, xFrom, yFrom, zFrom);
            return this;
        }

        public AttitudeBuilder FlipAxes(int sx, int sy, int sz) {
            _m = AttitudeConverter.ApplyAxisFlips(_m, sx, sy, sz);
            return this;
        }


        /// <summary>Prints the basis vectors, optionally prefixed with a label, for quick checks.</summary>
        public AttitudeBuilder PrintBasis(string label = "") {
            var right = new Vector3(_m.M11, _m.M21, _m.M31);
            var up = new Vector3(_m.M12, _m.M22, _m.M32);
            var fwd = new Vector3(_m.M13, _m.M23, _m.M33);
            // The basis vectors are the matrix columns, read under a column-vector convention.
            Console.WriteLine(label + " Right=" + right + ", Up=" + up + ", Fwd=" + fwd);
            return this;
        }

        // Finalizers

        /// <summary>
        /// Extract Yaw/Pitch/Roll using the Y→X→Z convention.
        /// </summary>
        public AttitudeAngles ToEulerYXZ() {
            return AttitudeConverter.EulerYXZ_FromMatrix(_m);
        }

        /// <summary>
        /// Extract Yaw/Pitch/Roll using the alternative Y→X→Z convention.
        /// </summary>
        public AttitudeAngles ToEulerYXZAlt() {
            return AttitudeConverter.EulerYXZ_FromMatrixAlt(_m);
        }
    }
}
