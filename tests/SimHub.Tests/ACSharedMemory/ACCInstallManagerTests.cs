using System.IO;
using System.Text;
using ACSharedMemory;
using GameReaderCommon;
using Newtonsoft.Json.Linq;
using Xunit;

namespace SimHub.Tests.ACSharedMemory
{
    public class ACCInstallManagerTests
    {
        [Fact]
        public void ConfigureWritesTheBroadcastingPortTheReaderConnectsTo()
        {
            // A fresh folder under the temp path per run, so no earlier broadcasting.json can
            // change the detected status.
            var root = Path.Combine(Path.GetTempPath(), "acc-" + System.Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(root);
            try
            {
                // Only the test root exists here, not its Config folder, which the manager reports
                // as not configured rather than not detected.
                var manager = new ACCInstallManager { ConfigFile = Path.Combine(root, "Config", "broadcasting.json") };
                manager.SetUDPPort(9000);
                Assert.Equal(GameInstallStatus.GameNotConfigured, manager.GetInstallStatus());

                Assert.True(manager.ConfigureGame().Result);
                // The file is expected as UTF-16 text; reading it with another encoding would fail
                // to parse.
                var json = JObject.Parse(File.ReadAllText(manager.ConfigFile, Encoding.Unicode));
                Assert.Equal(9000, (int)json["updListenerPort"]);
                // The fixed password is checked as written; the test does not derive it.
                Assert.Equal("asd", (string)json["connectionPassword"]);
                Assert.Equal(GameInstallStatus.GameConfigured, manager.GetInstallStatus());

                // Another port in the settings: the game must be configured again.
                manager.SetUDPPort(9001);
                Assert.Equal(GameInstallStatus.GameNotConfigured, manager.GetInstallStatus());

                // Here even the folder holding Config is absent, which must give GameNotDetected.
                var missing = new ACCInstallManager { ConfigFile = Path.Combine(root, "none", "Config", "broadcasting.json") };
                Assert.Equal(GameInstallStatus.GameNotDetected, missing.GetInstallStatus());
            }
            finally
            {
                // Recursive delete in finally removes the written config even when an assertion
                // fails.
                Directory.Delete(root, true);
            }
        }
    }
}
