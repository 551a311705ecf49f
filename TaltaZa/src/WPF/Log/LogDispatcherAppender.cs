using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using log4net;
using log4net.Appender;
using log4net.Core;
using log4net.Repository.Hierarchy;

namespace TaltaZa.WPF.Log
{
    /// <summary>
    /// The log4net appender the log views read: it keeps the last events, raises Logging for each
    /// new one and hands every event to its child dispatchers (such as a plugin's LogContainer).
    /// The configuration may declare it; otherwise the first use of Instance adds it to the root
    /// logger.
    /// </summary>
    public class LogDispatcherAppender : AppenderSkeleton
    {
        private const int MaxLastLogs = 200;
        private static readonly object instanceLock = new object();
        private static LogDispatcherAppender instance;

        public static event EventHandler<LoggingEvent> Logging;

        public static ConcurrentQueue<LoggingEvent> LastLogs { get; } = new ConcurrentQueue<LoggingEvent>();

        public static LogDispatcherAppender Instance
        {
            get
            {
                lock (instanceLock)
                {
                    if (instance == null)
                    {
                        var appender = new LogDispatcherAppender { Name = nameof(LogDispatcherAppender) };
                        appender.ActivateOptions();
                        var hierarchy = (Hierarchy)LogManager.GetRepository();
                        hierarchy.Root.AddAppender(appender);
                        hierarchy.Configured = true;
                    }
                    return instance;
                }
            }
        }

        /// <summary>
        /// Dispatchers that receive every event this appender gets.
        /// </summary>
        public IList<ILogDispatcher> ChildAppenders { get; } = new SynchronizedCollection<ILogDispatcher>();

        public LogDispatcherAppender()
        {
            lock (instanceLock)
            {
                instance = this;
            }
        }

        protected override void Append(LoggingEvent loggingEvent)
        {
            while (LastLogs.Count >= MaxLastLogs)
            {
                LastLogs.TryDequeue(out _);
            }
            LastLogs.Enqueue(loggingEvent);
            Logging?.Invoke(this, loggingEvent);
            foreach (var child in ((SynchronizedCollection<ILogDispatcher>)ChildAppenders).ToArray())
            {
                child.Append(loggingEvent);
            }
        }
    }
}
