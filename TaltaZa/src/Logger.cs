/*
 * Lazily creates one log4net logger, named for this class, on first use.
 */
using log4net;

namespace TaltaZa {
    internal static class Logger {
        static ILog log;
        public static ILog Log => log ??= log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
    }
}
