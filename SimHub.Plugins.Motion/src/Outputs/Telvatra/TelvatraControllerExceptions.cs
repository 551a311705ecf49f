/*
 * Defines three exception types that only pass a message to Exception, so callers can catch
 * controller-state, firmware-info and model failures separately.
 */
using System;

namespace SimHub.Plugins.Motion.Outputs.Telvatra {
    public class ControllerStateException : Exception {
        public ControllerStateException(string message) : base(message) {
        }
    }

    public class FirmwareInfoException : Exception {
        public FirmwareInfoException(string message) : base(message) {
        }
    }

    public class InvalidModelException : Exception {
        public InvalidModelException(string message) : base(message) {
        }
    }
}
