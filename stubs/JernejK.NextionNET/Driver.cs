// Stand-in for JernejK.NextionNET's driver types (outside library, not served): the touch reporting
// mode of a Nextion screen and the arguments of the touch events it reports.
using System;

namespace JernejK.NextionNET.Driver
{
    /// <summary>
    /// How the screen reports touches: per component (press/release of a component id),
    /// or by X/Y coordinates.
    /// </summary>
    public enum TouchMode
    {
        On,
        Xy
    }

    /// <summary>
    /// A component touch: the page and component ids, and whether it is the press (else the release).
    /// </summary>
    public class TouchEventArgs : EventArgs
    {
        public TouchEventArgs(byte pageId, byte controlIndex, bool press)
        {
            PageId = pageId;
            ControlIndex = controlIndex;
            Press = press;
        }

        public byte PageId { get; }

        public byte ControlIndex { get; }

        public bool Press { get; }
    }

    /// <summary>
    /// A coordinate touch: the position on the screen, and whether it is the press (else the release).
    /// </summary>
    public class TouchEventXYArgs : EventArgs
    {
        public TouchEventXYArgs(int x, int y, bool press)
        {
            X = x;
            Y = y;
            Press = press;
        }

        public int X { get; }

        public int Y { get; }

        public bool Press { get; }
    }
}
