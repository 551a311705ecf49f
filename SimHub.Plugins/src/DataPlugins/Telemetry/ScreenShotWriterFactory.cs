using System;
using System.Linq;

namespace SimHub.Plugins.DataPlugins.Telemetry
{
    public class ScreenShotWriterFactory
    {
        /// <summary>
        /// By default the writer class that PluginFinder finds in the program's DLLs (the Telemetry video part's).
        /// </summary>
        public static Func<IScreenShotWriter> factory = () => (IScreenShotWriter)Activator.CreateInstance(
            PluginFinder.GetResolver(typeof(IScreenShotWriter).FullName, typeof(IScreenShotWriter)).GetPlugins().First());
        public static IScreenShotWriter Create()
        {
            // Throws if no writer class is found (or factory was set to null).
            return factory();
        }
    }
}
