using log4net;

namespace TaltaZa {
    /// <summary>
    /// The logger SerialPortDescriptionHelper writes to: the part's own Logger under the call form
    /// it uses.
    /// </summary>
    internal static class WLogger {
        public static ILog Logger() => TaltaZa.Logger.Log;
    }
}
