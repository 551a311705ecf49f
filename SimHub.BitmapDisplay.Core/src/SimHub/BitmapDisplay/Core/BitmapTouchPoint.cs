using System;
using System.Drawing;

namespace SimHub.BitmapDisplay.Core
{
    /// <summary>
    /// One touch contact on a display, in display pixels.
    /// </summary>
    [Serializable]
    public class BitmapTouchPoint
    {
        public BitmapTouchPoint(int id, Point point, BitmapTouchPointState state, float pressure = 1.0f)
        {
            Id = id;
            Point = point;
            State = state;
            Pressure = pressure;
        }

        public int Id { get; }

        public Point Point { get; }

        public BitmapTouchPointState State { get; }

        public float Pressure { get; }
    }

    /// <summary>
    /// The devices name the same states differently; the synonyms share a value.
    /// </summary>
    public enum BitmapTouchPointState
    {
        Pressed = 0,
        Started = Pressed,
        Press = Pressed,
        Down = Pressed,
        TouchDown = Pressed,

        Moved = 1,
        Move = Moved,

        Released = 2,
        Up = Released,

        Cancelled = 3
    }
}
