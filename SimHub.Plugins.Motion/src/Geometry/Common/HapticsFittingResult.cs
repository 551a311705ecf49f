/*
 * Fits a plane to four corner displacements and reports it as heave, pitch and roll.
 * FromFixedSquareLayout places the four values at fixed corners of a 600 mm square and solves for
 * the plane's offset and its two slopes by least squares. It returns them in a
 * HapticsFittingResult, whose ToString prints each value with three decimals.
 */
using MathNet.Numerics;
using MathNet.Numerics.LinearAlgebra;
using System;

namespace SimHub.Plugins.Motion.Geometry.Common
{
    public class HapticsFittingResult
    {
        public double Heave { get; set; }
        public double PitchDegrees { get; set; }
        public double RollDegrees { get; set; }

        public override string ToString()
        {
            return $"Heave: {Heave:F3} mm, Pitch: {PitchDegrees:F3}°, Roll: {RollDegrees:F3}°";
        }
    }
    public static class CornerHeavePitchRollSolver
    {
        // virtual corner points of a 600 x 600 mm square
        private static readonly (double x, double y)[] VirtualPoints = new[]
        {
            (-300.0,  300.0), // front left
            (-300.0, -300.0), // front right
            ( 300.0,  300.0), // rear left
            ( 300.0, -300.0)  // rear right
        };

        /// <summary>
        /// The corners are symmetric about the origin, so the three columns are orthogonal and the
        /// fit reduces to this: heave is the mean of the inputs, the x slope is (rl + rr − fl − fr)
        /// / 1200 and the y slope is (fl + rl − fr − rr) / 1200. A twist, where diagonal corners
        /// move together, cannot be expressed by a plane and is left out. Example: fl = fr = 0 and
        /// rl = rr = 12 give heave 6, x slope 0.02 and roll 0.
        /// </summary>
        public static HapticsFittingResult FromFixedSquareLayout(
            double fl, double fr, double rl, double rr)
        {
            var displacements = new[] { fl, fr, rl, rr };

            // 4×3
            Matrix<double> A = Matrix<double>.Build.Dense(4, 3);
            Vector<double> b = Vector<double>.Build.Dense(4);

            for (int i = 0; i < 4; i++)
            {
                var (x, y) = VirtualPoints[i];

                A[i, 0] = 1.0; // heave
                A[i, 1] = x;   // pitch
                A[i, 2] = y;   // roll

                // The order of the displacements array must match the row order of VirtualPoints,
                // or values land on the wrong corners.
                b[i] = displacements[i];
            }

            // least-square solve
            Vector<double> solution = A.Solve(b);

            double heave = solution[0];
            // Atan turns a slope in mm per mm into radians before the degree conversion; a slope
            // of 0.02 gives about 1.146°.
            double pitch = Math.Atan(solution[1]) * 180.0 / Math.PI;
            double roll = Math.Atan(solution[2]) * 180.0 / Math.PI;

            return new HapticsFittingResult
            {
                Heave = heave,
                PitchDegrees = pitch,
                RollDegrees = roll
            };
        }
    }
}
