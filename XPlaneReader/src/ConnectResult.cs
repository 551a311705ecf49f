/*
 * Carries the outcome of a connection attempt through three factories: success, a debounced
 * refusal that never touches shared memory, or a failure holding the caught exception and a
 * message.
 */
using System;

namespace XPlaneReader
{
    public class ConnectResult
    {
        public bool Success { get; set; }
        public string Message { get; set; }
        public bool WasDebounced { get; set; }
        public Exception Exception { get; set; }

        public static ConnectResult Debounced() => new ConnectResult
        {
            Success = false,
            WasDebounced = true,
            Message = "Connection attempt debounced."
        };

        public static ConnectResult SuccessResult() => new ConnectResult
        {
            Success = true,
            Message = "Connected successfully."
        };

        /// <summary>
        /// When message is null, the exception's own text is used instead; when both are null,
        /// Message stays null.
        /// </summary>
        public static ConnectResult Failure(Exception ex, string message) => new ConnectResult
        {
            Success = false,
            Message = message ?? ex?.Message,
            Exception = ex
        };
    }

}
