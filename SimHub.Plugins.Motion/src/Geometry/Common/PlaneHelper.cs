/*
 * Fits a least-squares plane z = a·x + b·y + c through a set of 3D points and turns it into a
 * pose. FitPlaneFromFourPoints solves the 3×3 normal equations by Cramer's rule.
 * ComputeOrientation calls it, takes heave as the mean height, and derives roll and pitch in
 * radians from the plane normal (-a, -b, 1).
 */
using System;
using System.Numerics;

namespace SimHub.Plugins.Motion.Geometry.Common
{
    internal class PlaneHelper
    {
        /// <summary>
        /// Accepts any number of points, not only four. Fewer than three points, or points whose
        /// x,y positions lie on one line, give a near-zero determinant and a = b = c = 0.
        /// </summary>
        public static void FitPlaneFromFourPoints(Vector3[] points, out double a, out double b, out double c)
        {
            int n = points.Length;
            double sumX = 0, sumY = 0, sumZ = 0;
            double sumX2 = 0, sumY2 = 0, sumXY = 0;
            double sumXZ = 0, sumYZ = 0;


            foreach (var p in points)
            {
                sumX += p.X;
                sumY += p.Y;
                sumZ += p.Z;
                sumX2 += p.X * p.X;
                sumY2 += p.Y * p.Y;
                sumXY += p.X * p.Y;
                sumXZ += p.X * p.Z;
                sumYZ += p.Y * p.Z;
            }


            // Determinant of the normal equations
            double D = sumX2 * (sumY2 * n - sumY * sumY) - sumXY * (sumXY * n - sumX * sumY) + sumX * (sumXY * sumY - sumY2 * sumX);

            if (Math.Abs(D) < 1e-6) // singular
            {
                a = b = c = 0;
                return;
            }

            double Da = sumXZ * (sumY2 * n - sumY * sumY) - sumXY * (sumYZ * n - sumY * sumZ) + sumX * (sumYZ * sumY - sumY2 * sumZ);
            double Db = sumX2 * (sumYZ * n - sumY * sumZ) - sumXZ * (sumXY * n - sumX * sumY) + sumX * (sumXY * sumZ - sumYZ * sumX);
            double Dc = sumX2 * (sumY2 * sumZ - sumY * sumYZ) - sumXY * (sumXY * sumZ - sumYZ * sumX) + sumXZ * (sumXY * sumY - sumY2 * sumX);

            // Example: (0,0,0), (1,0,1), (0,1,0) and (1,1,1) give D = 4, Da = 4 and Db = Dc = 0,
            // so the plane is z = x (a = 1, b = c = 0).
            a = Da / D;
            b = Db / D;
            c = Dc / D;
        }

        public static void ComputeOrientation(Vector3[] points, out double pitch, out double roll, out double heave)
        {
            

            FitPlaneFromFourPoints(points, out double a, out double b, out double c);

            // Compute centroid Z (heave)
            double sumZ = 0;
            foreach (var p in points) sumZ += p.Z;
            // For that example, heave is 0.5, roll is atan2(-0.707, 0.707) = -π/4 and pitch is 0.
            // An empty array gives zero angles but a NaN heave from 0/0.
            heave = sumZ / points.Length;

            // Normal vector (a, b, 1) flipped for Z pointing up
            var normal = Vector3.Normalize(new Vector3((float)-a, (float)-b, 1f));

            // Roll = X-axis tilt (left/right)
            roll = Math.Atan2(normal.X, normal.Z);

            // Pitch = Y-axis tilt (front/back)
            pitch = Math.Atan2(-normal.Y, Math.Sqrt(normal.X * normal.X + normal.Z * normal.Z));
        }
    }
}
