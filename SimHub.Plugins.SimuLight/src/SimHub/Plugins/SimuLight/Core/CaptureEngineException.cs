/*
 * Exception for capture-engine failures, carrying a message and optionally the exception that
 * caused it.
 */
using System;

namespace SimHub.Plugins.SimuLight.Core
{
    [Serializable]
    public class CaptureEngineException : Exception
    {
        public CaptureEngineException(string message) : base(message) { }

        public CaptureEngineException(string message, Exception innerException) : base(message, innerException) { }
    }
}
