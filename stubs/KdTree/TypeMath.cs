// Stands in for KdTree.Math.TypeMath<T> and DoubleMath of the KdTree library: the arithmetic a tree runs on.
namespace KdTree.Math
{
    public abstract class TypeMath<T>
    {
        public abstract int Compare(T a, T b);
        public abstract bool AreEqual(T a, T b);
        public abstract T MinValue { get; }
        public abstract T MaxValue { get; }
        public abstract T Zero { get; }
        public abstract T NegativeInfinity { get; }
        public abstract T PositiveInfinity { get; }
        public abstract T Add(T a, T b);
        public abstract T Subtract(T a, T b);
        public abstract T Multiply(T a, T b);
        public abstract T DistanceSquaredBetweenPoints(T[] a, T[] b);
    }

    public class DoubleMath : TypeMath<double>
    {
        public override int Compare(double a, double b) => a.CompareTo(b);
        public override bool AreEqual(double a, double b) => a == b;
        public override double MinValue => double.MinValue;
        public override double MaxValue => double.MaxValue;
        public override double Zero => 0;
        public override double NegativeInfinity => double.NegativeInfinity;
        public override double PositiveInfinity => double.PositiveInfinity;
        public override double Add(double a, double b) => a + b;
        public override double Subtract(double a, double b) => a - b;
        public override double Multiply(double a, double b) => a * b;

        public override double DistanceSquaredBetweenPoints(double[] a, double[] b)
        {
            double sum = 0;
            for (int i = 0; i < a.Length; i++)
                sum += (a[i] - b[i]) * (a[i] - b[i]);
            return sum;
        }
    }
}
