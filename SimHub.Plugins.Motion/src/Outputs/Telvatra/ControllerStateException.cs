/*
 * Exception subclass that only forwards its message to the base Exception.
 */
using System;

namespace SimHub.Plugins.Motion.Outputs.Telvatra
{
    public class ControllerStateException : Exception
    {
        public ControllerStateException(string message) : base(message)
        {
        }
    }
}
