/*
 * Supplies one lazily configured log4net logger for the whole program and forwards debug chart
 * points to a handler assigned at runtime.
 */
using log4net;
using System;
using System.Reflection;


namespace SimHub
{
    public static class Logging
    {
        private static ILog log;
        public static Action<string, double> AddChartPointDelegate;
        public static Action<string, string> AddDebugStringDelegate;

        public static void FlushBuffers()
        {
            // Flushing with a 2000 ms timeout before Shutdown lets buffered events be written.
            log4net.LogManager.Flush(2000);
            log4net.LogManager.Shutdown();
        }

        public static void Reset()
        {
            // The next read of Current then reconfigures log4net and fetches a fresh logger.
            log = null;
        }

        public static ILog Current
        {
            get
            {
                if (log == null)
                {
                    lock (typeof(Logging))
                    {
                        // Rechecked inside the lock so two threads that both saw null configure
                        // only once.
                        if (log == null)
                        {
                            log4net.Config.XmlConfigurator.Configure();
                            log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
                        }
                    }
                }
                return log;
            }
        }


        public static void AddDebugChartPoint(string title, double value)
        {
            // Points are dropped when no handler is assigned.
            if (AddChartPointDelegate != null)
            {
                AddChartPointDelegate(title, value);
            }
        }

        public static void AddDebugString(string title, string value)
        {
        }
    }
}
