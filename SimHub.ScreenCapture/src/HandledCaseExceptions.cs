/*
 * Internal serializable exception with the standard constructor set, including the serialization
 * constructor that restores state from SerializationInfo, and no members of its own.
 */
using System;
using System.Runtime.Serialization;

namespace SimHub.ScreenCapture
{
    [Serializable]
    internal class HandledCaseExceptions : Exception
    {
        public HandledCaseExceptions()
        {
        }

        public HandledCaseExceptions(string message) : base(message)
        {
        }

        public HandledCaseExceptions(string message, Exception innerException) : base(message, innerException)
        {
        }

        protected HandledCaseExceptions(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
