/*
 * A sealed exception type, created either empty or with a message for the base Exception.
 */
using System;



namespace SimHub.BitmapDisplay.Core
{
    public sealed class PipeServerBaseRemoteServiceException : Exception
    {
        public PipeServerBaseRemoteServiceException() { }


        /// <summary>
        /// The message goes unchanged to Exception.Message.
        /// </summary>
        public PipeServerBaseRemoteServiceException(string message)
            : base(message)
        { }
    }
}
