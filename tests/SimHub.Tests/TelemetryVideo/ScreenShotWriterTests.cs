using System;
using System.IO;
using SimHub.Plugins.DataPlugins.Telemetry;
using SimHub.Plugins.Telemetry;
using Xunit;

namespace SimHub.Tests.TelemetryVideo
{
    public class ScreenShotWriterTests
    {
        [Fact]
        public void FactoryCreatesTheTelemetryVideoWriter()
        {
            // PluginFinder scans the program folder with lowercased paths; on this case-sensitive file system the
            // part's DLL is found under its lowercased name.
            var dll = typeof(ScreenShotWriter).Assembly.Location;
            var lower = Path.Combine(Path.GetDirectoryName(dll), Path.GetFileName(dll).ToLowerInvariant());
            File.Copy(dll, lower, true);
            var cwd = Environment.CurrentDirectory;
            try
            {
                Environment.CurrentDirectory = Path.GetDirectoryName(dll);
                var writer = ScreenShotWriterFactory.Create();
                Assert.IsType<ScreenShotWriter>(writer);
                Assert.Null(writer.CurrentScreenShotIndex);
            }
            finally
            {
                Environment.CurrentDirectory = cwd;
                File.Delete(lower);
            }
        }
    }
}
