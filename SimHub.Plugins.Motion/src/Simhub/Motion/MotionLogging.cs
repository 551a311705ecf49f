/*
 * Provides a lazily created log4net logger for motion code and registers its log container as a
 * child appender of the dispatcher the first time the logger is requested. Reset clears the cached
 * logger, so the next access repeats that setup. FlushBuffers flushes with a two-second timeout
 * and then shuts log4net down.
 */
using log4net;
using SimHub.Licensing;
using System.Reflection;
using TaltaZa.WPF.Log;

namespace SimHub.Motion
{
    public static class MotionLogging
    {
        private static ILog log = null;

        public static LogContainer MotionLogContainer { get; } = new LogContainer("SimHub.Motion.MotionLogging");


        public static void FlushBuffers()
        {
            log4net.LogManager.Flush(2000);
            log4net.LogManager.Shutdown();
        }

        public static void Reset()
        {
            log = null;
        }

        public static ILog Current
        {
            get
            {
                if (log == null)
                {
                    lock (typeof(MotionLogging))  // global lock.  
                    {
                        if (log == null)
                        {
                            // Logging.Current is read here only for its side effect, before this
                            // logger is fetched.
                            var unused = Logging.Current;
                            log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
                            LogDispatcherAppender.Instance.ChildAppenders.Add(MotionLogContainer);
                        }
                    }
                }
                return log;
            }
        }

    }
}
