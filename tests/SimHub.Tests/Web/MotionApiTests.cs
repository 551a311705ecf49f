using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Reflection;
using Newtonsoft.Json.Linq;
using SimHub.Plugins;
using SimHub.Plugins.Motion;
using Xunit;

namespace SimHub.Tests.Web
{
    /// <summary>
    /// The motion API on the program's server: its routes follow the motion plugin's API setting, read per request.
    /// </summary>
    public class MotionApiTests
    {
        [Fact]
        public void TheMotionApiIsRefusedWhileOffAndListsTheDevicesOnceOn()
        {
            // The manager's folder lies under the server's root.
            ProgramWebServer.Start();
            var manager = new PluginManager(Path.Combine(ProgramWebServer.Root, "MotionApi"));
            // The plugin is enabled with a game manager already in place; the property is set
            // through reflection.
            typeof(PluginManager).GetProperty(nameof(PluginManager.GameManager)).SetValue(manager, new global::LorvoTro.CodemastersF12020Manager());
            manager.EnablePlugin(typeof(MotionPlugin));
            var plugin = manager.GetPlugin<MotionPlugin>();
            try
            {
                // The setting is read per request, so toggling it takes effect without restarting
                // the server.
                plugin.MotionPluginSettings.ApiEnabled = false;
                Assert.Equal(HttpStatusCode.NotFound, ProgramWebServer.Send(HttpMethod.Get, "/api/Motion/GetMotionDevices").StatusCode);

                plugin.MotionPluginSettings.ApiEnabled = true;
                var response = ProgramWebServer.Send(HttpMethod.Get, "/api/Motion/GetMotionDevices");
                Assert.Equal(HttpStatusCode.OK, response.StatusCode);
                // Exactly one device is listed, and it is the current one.
                var device = Assert.Single(JArray.Parse(response.Content.ReadAsStringAsync().Result));
                Assert.Equal(plugin.MotionPluginSettings.CurrentDevice.DeviceId.ToString(), (string)device["MotionDeviceId"]);
            }
            finally
            {
                // The plugin's worker is a foreground thread; the plugin's own finalizing needs WPF's Application.
                ((IDisposable)typeof(MotionPlugin).GetField("motionWorker", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(plugin))?.Dispose();
            }
        }
    }
}
