using System;

namespace SimHub.BitmapDisplay.Core
{
    /// <summary>
    /// What PipeServerBase and PipeClient exchange: a call, its reply, or an event raised by the service.
    /// </summary>
    [Serializable]
    public class PipeMessage
    {
        public PipeMessageKind Kind { get; set; }

        /// <summary>
        /// Pairs a reply with its call.
        /// </summary>
        public int CallId { get; set; }

        /// <summary>
        /// The method called or the event raised.
        /// </summary>
        public string Name { get; set; }

        public object[] Arguments { get; set; }

        public object Result { get; set; }

        /// <summary>
        /// Set on a reply when the call threw on the service side.
        /// </summary>
        public string Error { get; set; }
    }

    public enum PipeMessageKind
    {
        Call,
        Reply,
        Event
    }
}
