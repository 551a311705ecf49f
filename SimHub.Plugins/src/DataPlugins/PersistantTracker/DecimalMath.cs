/*
 * Supplies decimal arithmetic to the KdTree library through its TypeMath base, so a tree can be
 * keyed on decimal coordinates. Comparison, equality and the basic operators map directly onto
 * decimal operators. Infinities are taken as finite bounds derived from a tiny epsilon, and point
 * distance is computed in double and converted back.
 */
namespace SimHub.Plugins.DataPlugins.PersistantTracker
{
    using KdTree;
    using KdTree.Math;

    using System;

    public class DecimalMath : TypeMath<decimal>
    {
        public override int Compare(decimal a, decimal b)
        {
            return a.CompareTo(b);
        }

        public override bool AreEqual(decimal a, decimal b)
        {
            return (a == b);
        }

        public override decimal MinValue
        {
            get { return decimal.MinValue; }
        }

        public override decimal MaxValue
        {
            get { return decimal.MaxValue; }
        }

        public override decimal Zero
        {
            get { return 0m; }
        }

        public override decimal NegativeInfinity
        {
            get { return -1m / DecimalEpsilon; }
        }

        public override decimal PositiveInfinity
        {
            get { return 1m / DecimalEpsilon; }
        }

        public override decimal Add(decimal a, decimal b)
        {
            return a + b;
        }

        public override decimal Subtract(decimal a, decimal b)
        {
            return a - b;
        }

        public override decimal Multiply(decimal a, decimal b)
        {
            return a * b;
        }

        public override decimal DistanceSquaredBetweenPoints(decimal[] a, decimal[] b)
        {
            // Reads only the first three coordinates, so arrays shorter than three throw; the
            // result is the square root of the summed squared differences, e.g. points (0,0,0) and
            // (3,4,0) give 5.
            return (decimal)Math.Sqrt(Math.Pow(Convert.ToDouble(b[0]) - Convert.ToDouble(a[0]), 2.0)
                                       + Math.Pow(Convert.ToDouble(b[1]) - Convert.ToDouble(a[1]), 2.0)
                                       + Math.Pow(Convert.ToDouble(b[2]) - Convert.ToDouble(a[2]), 2.0));
        }

        /// <summary>
        /// Scale 27 on a value of 1 makes this 1e-27.
        /// </summary>
        private decimal DecimalEpsilon = new decimal(1, 0, 0, false, 27);
    }
}
