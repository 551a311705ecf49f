using System;
using System.IO;
using System.Net;
using GameReaderCommon;
using SimHub.Plugins;
using SimHub.Plugins.OutputPlugins.InfluxDB;
using SimHub.Tests.DataPlugins;
using Xunit;

namespace SimHub.Tests.OutputPlugins
{
    /// <summary>
    /// The InfluxDB plugin as the manager holds it, writing to an InfluxDB server that the test runs on this machine.
    /// </summary>
    public class InfluxDBPluginTests : IDisposable
    {
        private readonly string root = Path.Combine(Path.GetTempPath(), "InfluxDBPluginTests" + Guid.NewGuid().ToString("N"));
        private readonly HttpListener server = new HttpListener();

        public void Dispose()
        {
            server.Close();
            Directory.Delete(root, true);
        }

        [Fact]
        public void AnUpdateOfARunningGameIsWrittenAsOnePoint()
        {
            // The test server listens on port 8086, where the plugin's write must arrive.
            server.Prefixes.Add("http://localhost:8086/");
            server.Start();
            // The request is awaited before the update, so the plugin's write cannot be missed.
            var request = server.GetContextAsync();
            var manager = new PluginManager(root);
            // The game being played, as SetCurrentGame sets it (whose activation needs WPF, not under Mono).
            typeof(PluginManager).GetProperty(nameof(PluginManager.GameManager)).SetValue(manager, new global::LorvoTro.CodemastersF12020Manager());
            // This code becomes the game tag of the point.
            typeof(PluginManager).GetProperty(nameof(PluginManager.GameDescription)).SetValue(manager, new SupportedGameManager { Code = "AssettoCorsa" });
            manager.EnablePlugin(typeof(InfluxDBPlugin));
            Assert.NotNull(manager.GetPlugin<InfluxDBPlugin>());

            // Both frames are set because the update is given old and new data.
            var data = new GameData { OldData = new GameFrame(), NewData = new GameFrame() };
            GameFrame.Set(data, nameof(GameData.GameRunning), true);
            GameFrame.Set(data.NewData, nameof(StatusDataBase.CarModel), "GT3");
            GameFrame.Set(data.NewData, nameof(StatusDataBase.TrackId), "Spa");
            data.NewData.FeedbackData.FrontLeftSuspensionVelocity = 0.25;
            manager.OnDataUpdated(data);

            Assert.True(request.Wait(TimeSpan.FromSeconds(5)));
            var context = request.Result;
            string body;
            using (var reader = new StreamReader(context.Request.InputStream))
                body = reader.ReadToEnd();
            // A 204 reply lets the plugin's write complete.
            context.Response.StatusCode = 204;
            context.Response.Close();
            Assert.Equal("/write?db=telemetry", context.Request.RawUrl);
            // Tags come before the space and fields after it, so track is the last tag.
            Assert.StartsWith("telemetry,car=GT3,game=AssettoCorsa,", body);
            Assert.Contains(",track=Spa ", body);
            Assert.Contains("FrontLeftSuspensionVelocity=0.25,", body);
            // One update must give one point, so exactly one line.
            Assert.DoesNotContain("\n", body);
        }
    }
}
