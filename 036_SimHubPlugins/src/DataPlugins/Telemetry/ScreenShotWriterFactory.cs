using System;

namespace SimHub.Plugins.DataPlugins.Telemetry
{
    public class ScreenShotWriterFactory
    {
        public static Func<IScreenShotWriter> factory;
        public static IScreenShotWriter Create()
        {
            // Throws if factory was never assigned, so it must be set before any TelemetryWriter
            // is built.
            return factory();
        }
    }
}
