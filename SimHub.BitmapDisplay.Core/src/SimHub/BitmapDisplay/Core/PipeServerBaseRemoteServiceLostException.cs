using System;

namespace SimHub.BitmapDisplay.Core
{
    /// <summary>
    /// Thrown by PipeServerBase when the service on the other end of the pipe is gone.
    /// </summary>
    public class PipeServerBaseRemoteServiceLostException : Exception
    {
        public PipeServerBaseRemoteServiceLostException(string message) : base(message)
        {
        }
    }
}
