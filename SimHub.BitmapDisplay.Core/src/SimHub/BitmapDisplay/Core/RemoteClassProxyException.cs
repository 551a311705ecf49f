using System;

namespace SimHub.BitmapDisplay.Core
{
    /// <summary>
    /// Thrown by RemoteClassProxy when its helper process has exited.
    /// </summary>
    public class RemoteClassProxyException : Exception
    {
        public RemoteClassProxyException(string message) : base(message)
        {
        }

        public int ExitCode { get; set; }
    }
}
