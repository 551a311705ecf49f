/*
 * Serializable exception that carries only a message and an optional inner exception, with no
 * extra data.
 */
using System;

namespace SimHub.ScreenCapture
{
    [Serializable()]
    public class CaptureEngineException : System.Exception
    {
        public CaptureEngineException(string message) : base(message) { }
        public CaptureEngineException(string message, System.Exception innerException) : base(message, innerException) { }
    }
}
