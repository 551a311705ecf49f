using System;
using TaltaZa.Extensions;
using Math = System.Math;
using SimHub.Plugins.Motion.Core.Maths;

namespace SimHub.Plugins.Motion.Geometry.Common.HitBoxes
{
    /// <summary>
    /// Oriented box given by three axes, a centre and half sizes; the code treats Axis as unit and
    /// mutually perpendicular, since it projects with plain dot products.
    /// </summary>
    public class OBB
    {
        public DVector3[] Axis { get; set; } = new DVector3[3]; // local X, Y, Z
        public DVector3 Center { get; set; }
        public DVector3 HalfExtents { get; set; } // half size along each axis

        /// <summary>
        /// Only the bottom face (local Z = -HalfExtents.Z) is tested: the closest points come from
        /// its four edges, not from the face interior or the other faces.
        /// </summary>
        public CylinderToOBBResult DistanceToCylinderWithPoints(DVector3 segStart, DVector3 segEnd, double radius)
        {
            // Compute the OBB face corners (bottom face)
            DVector3 obbCenter = Center - Axis[2] * HalfExtents.Z;
            // Corners run around the rectangle in order, so pairing i with i + 1 (mod 4) gives its
            // four edges and never a diagonal.
            DVector3 obbX = Axis[0];
            DVector3 obbY = Axis[1];
            double halfX = HalfExtents.X;
            double halfY = HalfExtents.Y;

            DVector3[] corners = new DVector3[4];
            corners[0] = obbCenter + obbX * halfX + obbY * halfY;
            corners[1] = obbCenter - obbX * halfX + obbY * halfY;
            corners[2] = obbCenter - obbX * halfX - obbY * halfY;
            corners[3] = obbCenter + obbX * halfX - obbY * halfY;

            // Strict less-than keeps the first edge on ties; if every distance is NaN the best
            // points stay at zero.
            double minDist2 = double.MaxValue;
            DVector3 bestP1 = DVector3.Zero;
            DVector3 bestP2 = DVector3.Zero;

            // Find the closest edge of the OBB to the cylinder axis segment
            for (int i = 0; i < 4; i++)
            {
                DVector3 p0 = corners[i];
                DVector3 p1 = corners[(i + 1) % 4];

                DVector3 cp1, cp2;
                ClosestPointsBetweenSegments(segStart, segEnd, p0, p1, out cp1, out cp2);

                double d2 = DVector3.DistanceSquared(cp1, cp2);
                if (d2 < minDist2)
                {
                    minDist2 = d2;
                    bestP1 = cp1;
                    bestP2 = cp2;
                }
            }

            // Compute distances
            DVector3 dir = DVector3.Normalize(segEnd - segStart);
            // Normalizing assumes segStart and segEnd differ; equal points give a zero-length
            // direction.
            DVector3 diff = bestP2 - bestP1;
            double distance = diff.Length();

            // With the points closer than 1e-6 the angle is undefined, so the full radius is used.
            double sinAngle = 1.0;
            if (distance > 1e-6)
            {
                // Abs makes the angle between the axis and the gap direction fold into 0..90
                // degrees.
                double cos = Math.Abs(DVector3.Dot(dir, diff / distance)); // cos(angle)
                sinAngle = Math.Sqrt(Math.Max(0.0, 1.0 - cos * cos));      // sin(angle)
            }

            // Radius is scaled by the sine of that angle: a gap perpendicular to the axis gets the
            // full radius, a gap along the axis gets none. With radius 10 and a 30 degree angle,
            // 10 * 0.5 = 5 is subtracted.
            double adjustedRadius = radius * sinAngle;

            // Check bottom face of OBB
            DVector3 right = Axis[0];
            DVector3 up = Axis[1];
            DVector3 forward = Axis[2];

            Func<DVector3, DVector3> toLocal = worldPoint =>
            {
                DVector3 d = worldPoint - Center;
                return new DVector3(
                    DVector3.Dot(d, right),
                    DVector3.Dot(d, up),
                    DVector3.Dot(d, forward));
            };

            DVector3 localStart = toLocal(segStart);
            DVector3 localEnd = toLocal(segEnd);

            // Shifts local Z so the bottom face plane is at 0, which makes the sign test a sign
            // comparison.
            double zStart = localStart.Z + HalfExtents.Z;
            double zEnd = localEnd.Z + HalfExtents.Z;

            // Check if segment crosses the bottom face plane
            if ((zStart > 0.0 && zEnd < 0.0) || (zStart < 0.0 && zEnd > 0.0))
            {
                // Linear parameter where Z reaches 0; for zStart = 3 and zEnd = -1 it is 3 / 4 =
                // 0.75. The crossing test keeps the divisor non-zero.
                double t = zStart / (zStart - zEnd);
                DVector3 bottomIntersection = localStart + (localEnd - localStart) * t;

                bool insideX = Math.Abs(bottomIntersection.X) <= HalfExtents.X;
                bool insideY = Math.Abs(bottomIntersection.Y) <= HalfExtents.Y;

                // A crossing inside the face rectangle counts as penetration, so the edge distance
                // becomes negative.
                if (insideX && insideY)
                {
                    distance = -distance;
                }
            }

            // Subtract radius to get signed distance to OBB surface
            double signedDistance = distance - adjustedRadius;

            return new CylinderToOBBResult()
            {
                SignedDistance = signedDistance,
                WorldPointOnSegment = bestP1,
                WorldPointOnOBB = bestP2,
            };
        }

        /// <summary>
        /// Closest points between segments p1..q1 and p2..q2; s and t are the parameters in 0..1
        /// along each, giving cp1 = p1 + d1*s and cp2 = p2 + d2*t.
        /// </summary>
        public static void ClosestPointsBetweenSegments(DVector3 p1, DVector3 q1,
                                                   DVector3 p2, DVector3 q2,
                                                   out DVector3 cp1, out DVector3 cp2)
        {
            DVector3 d1 = q1 - p1;      // Direction vector of segment 1
            DVector3 d2 = q2 - p2;      // Direction vector of segment 2
            DVector3 r = p1 - p2;

            double a = DVector3.Dot(d1, d1); // Squared length of segment 1
            double e = DVector3.Dot(d2, d2); // Squared length of segment 2
            double f = DVector3.Dot(d2, r);

            double s, t;

            // Check if both segments degenerate into points
            if (a <= double.Epsilon && e <= double.Epsilon)
            {
                s = t = 0.0;
                cp1 = p1;
                cp2 = p2;
                return;
            }

            // If first segment degenerates into a point
            if (a <= double.Epsilon)
            {
                s = 0.0;
                t = (f / e).Clamp(0.0, 1.0);
            }
            else
            {
                double c = DVector3.Dot(d1, r);
                // If second segment degenerates into a point
                if (e <= double.Epsilon)
                {
                    t = 0.0;
                    s = (-c / a).Clamp(0.0, 1.0);
                }
                else
                {
                    double b = DVector3.Dot(d1, d2);
                    // Zero only for exactly parallel segments; nearly parallel ones divide by a
                    // tiny value, and the clamp keeps s in range.
                    double denom = a * e - b * b; // Denominator of s calculation

                    // If segments not parallel, compute s along segment 1
                    if (denom != 0.0)
                        s = ((b * f - c * e) / denom).Clamp(0.0, 1.0);
                    else
                        s = 0.0; // Segments parallel — pick arbitrary s

                    // Compute t along segment 2
                    t = (b * s + f) / e;

                    // Clamp t to segment 2 bounds and recompute s if necessary
                    if (t < 0.0)
                    {
                        t = 0.0;
                        s = (-c / a).Clamp(0.0, 1.0);
                    }
                    else if (t > 1.0)
                    {
                        t = 1.0;
                        s = ((b - c) / a).Clamp(0.0, 1.0);
                    }
                }
            }

            // Calculate closest points on each segment
            cp1 = p1 + d1 * s;
            cp2 = p2 + d2 * t;
        }
    }

}
