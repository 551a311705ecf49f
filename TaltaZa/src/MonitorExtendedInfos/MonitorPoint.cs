/*
 * Integer screen point that converts implicitly to and from System.Drawing.Point, so it can be
 * used wherever either type is expected, with value equality on X and Y.
 */
using System;
using System.Drawing;

namespace TaltaZa.MonitorExtendedInfos
{
    public struct MonitorPoint
    {
        public int X;
        public int Y;

        public MonitorPoint(int x, int y)
        {
            X = x;
            Y = y;
        }

        public static implicit operator MonitorPoint(Point point)
        {
            return new MonitorPoint(point.X, point.Y);
        }

        public static implicit operator Point(MonitorPoint point)
        {
            return new Point(point.X, point.Y);
        }

        public static bool operator ==(MonitorPoint a, MonitorPoint b)
        {
            return a.Equals(b);
        }

        public static bool operator !=(MonitorPoint a, MonitorPoint b)
        {
            return !(a == b);
        }

        public bool Equals(MonitorPoint other)
        {
            return X == other.X && Y == other.Y;
        }

        public override int GetHashCode()
        {
            // Example: X 1 and Y 2 give 397 XOR 2, which is 399. Equal points always hash alike.
            return (X * 397) ^ Y;
        }

        public override bool Equals(object obj)
        {
            // Only a boxed MonitorPoint can match. A boxed Point with the same coordinates is not
            // equal, because the implicit conversion is not applied to object.
            return obj != null && obj is MonitorPoint && Equals((MonitorPoint) obj);
        }
    }
}
