using System;
using log4net.Core;

namespace TaltaZa.WPF.Log
{
    /// <summary>
    /// A source of log events that views subscribe to, fed by Append.
    /// </summary>
    public interface ILogDispatcher
    {
        event EventHandler<LoggingEvent> Logging;

        void Append(LoggingEvent loggingEvent);
    }
}
