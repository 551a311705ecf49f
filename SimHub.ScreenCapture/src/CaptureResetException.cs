/*
 * Serializable exception with no message or data; only its type carries meaning.
 */
using System;

namespace SimHub.ScreenCapture
{
    [Serializable()]
    public class CaptureResetException : System.Exception
    {
        public CaptureResetException() : base() { }
    }

}
