using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.IO.MemoryMappedFiles;
using System.Linq;
using System.Runtime.Serialization;
using System.Threading;
using System.Threading.Tasks;
using GameReaderCommon;
using SimHub.Plugins;
using SimHub.Plugins.BrightnessControl;
using SimHub.Plugins.OutputPlugins.GraphicalDash;
using SimHub.Plugins.OutputPlugins.GraphicalDash.BitmapDisplay;
using SimHub.Plugins.OutputPlugins.GraphicalDash.BitmapDisplay.MMF;
using SimHub.Plugins.OutputPlugins.GraphicalDash.MMF;
using SimHub.Plugins.OutputPlugins.GraphicalDash.Models;
using Xunit;

namespace SimHub.Tests.GraphicalDash
{
    /// <summary>
    /// A screen as the devices registry makes it (BitmapDisplayDevice over GenericMMFSettings): each data update
    /// wakes its display manager (RemoteGenericMMFManager), whose render thread opens the shared-memory display
    /// service (029's GenericMMFService), renders through the offline browser the program supplies
    /// (COfflineWebBrowserFactory; here one that holds a made frame, as the WPF/CEF drawing can't run under Mono)
    /// and sends the frame into the shared memory that the display program reads.
    /// </summary>
    public class DisplayFrameToSharedMemoryTests : IDisposable
    {
        private const int Width = 800;
        private const int Height = 480;
        /// <summary>
        /// Four bytes per pixel: 800 × 480 × 4 = 1,536,000 bytes, the size of both the made frame
        /// and the shared memory.
        /// </summary>
        private const int FrameSize = Width * Height * 4;

        /// <summary>
        /// Each test instance gets its own temp root, which Dispose deletes with everything under
        /// it.
        /// </summary>
        private readonly string root = Path.Combine(Path.GetTempPath(), "DisplayFrameTests" + Guid.NewGuid().ToString("N"));
        private readonly PluginManager manager;

        /// <summary>
        /// Reports a ready browser whose frame is always dirty, so every render takes Bitmap. It
        /// records the URL loaded and each script it is given.
        /// </summary>
        private class FrameBrowser : IOfflineWebBrowser
        {
            public Size Size { get; set; }
            public bool IsBrowserInitialized => true;
            public byte[] Bitmap { get; set; }
            public bool IsDirty => true;
            public string LoadedUrl;
            public void Load(string url) => LoadedUrl = url;
            /// <summary>
            /// Scripts can be queued by the display manager's thread while the test reads them.
            /// </summary>
            public readonly System.Collections.Concurrent.ConcurrentQueue<string> Scripts = new System.Collections.Concurrent.ConcurrentQueue<string>();
            public void ExecuteJavaScriptAsync(string script) => Scripts.Enqueue(script);
            public Task<JavascriptResponseEx> EvaluateJavaScriptAsync(string script) => Task.FromResult(new JavascriptResponseEx { Success = true });
            public void SetStartupJavascript(string startupJavascript) { }
            public void SetTouchPoints(OfflineWebBrowserTouchPoint[] points) { }
            public void ShowDebugger() { }
            public void Dispose() { }
        }

        public DisplayFrameToSharedMemoryTests()
        {
            manager = new PluginManager(Path.Combine(root, "PluginsData"));
            // Gives LastData a value before the update loops pass it to StartUpdate.
            manager.OnDataUpdated(new GameData());
            // The game being played, as the game's manager sets it (no reader runs here).
            typeof(PluginManager).GetProperty(nameof(PluginManager.GameDescription)).SetValue(manager, new SupportedGameManager { Code = "AssettoCorsa" });
            var dashboards = Path.Combine(root, "DashTemplates");
            Directory.CreateDirectory(Path.Combine(dashboards, "Alpha"));
            // The dashboard's base size matches Width and Height. The folder and file name Alpha
            // is what SetDashboard picks and what the loaded URL must contain.
            File.WriteAllText(Path.Combine(dashboards, "Alpha", "Alpha.djson"), @"{ ""BaseWidth"": 800, ""BaseHeight"": 480, ""Screens"": [ { ""Name"": ""Main"" } ] }");
            manager.EnablePlugin(typeof(GraphicalDashPlugin));
            manager.GetPlugin<GraphicalDashPlugin>().Settings.DashboardsFolder = dashboards;
            // The folder is set first and then scanned, so Alpha is known before any screen asks
            // for it.
            manager.GetPlugin<GraphicalDashPlugin>().RefreshDashboards();
        }

        public void Dispose()
        {
            // The factory is static. Clearing it keeps this test's browser from reaching later
            // tests.
            COfflineWebBrowserFactory.Factory = null;
            Directory.Delete(root, true);
        }

        /// <summary>A generic shared-memory screen as the devices registry makes it, showing the dashboard Alpha.</summary>
        private static BitmapDisplayDevice<GenericMMFSettings> NewScreen(string screenId)
        {
            // The requested id names the shared memory the screen writes to ("SimHubDashRender" +
            // id).
            var settings = new GenericMMFSettings { AttachToSpecificId = true, RequestedId = screenId, RefreshRateLimit = 0 };
            // The preset's constructor subscribes through WeakEventManager`2, which Mono's WindowsBase lacks.
            settings.BrightnessPreset = (IntBrightnessPreset)FormatterServices.GetUninitializedObject(typeof(IntBrightnessPreset));
            var device = new BitmapDisplayDevice<GenericMMFSettings>(settings);
            device.SetDashboard("Alpha");
            return device;
        }

        [Fact]
        public void ScreenActionReachesTheShownDashboardPage()
        {
            var browser = new FrameBrowser { Bitmap = new byte[FrameSize] };
            // Every browser the program asks for is this one, so the test sees what the device
            // loads and runs.
            COfflineWebBrowserFactory.Factory = fps => browser;
            // A fresh id, so no other test's shared memory is reused.
            var device = NewScreen(Guid.NewGuid().ToString("N"));
            device.Init(manager);
            try
            {
                var watch = Stopwatch.StartNew();
                // Rendering runs on the manager's own thread. Each StartUpdate wakes it, and the
                // loop gives up after 20 s.
                while (watch.ElapsedMilliseconds < 20000 && browser.LoadedUrl == null)
                {
                    var data = manager.LastData;
                    device.StartUpdate(manager, ref data, false);
                    Thread.Sleep(100);
                }
                Assert.NotNull(browser.LoadedUrl);

                // The action reaches the page as a script call carrying the action's name.
                device.TriggerAction(DashActions.NextScreen);

                Assert.Contains("window.simhub.client.actionTriggered(7, 'NextScreen');", browser.Scripts);
            }
            finally
            {
                // End runs even when an assert fails, so the render thread doesn't outlive the
                // test.
                device.End();
            }
        }

        [Fact]
        public void RenderedFramePixelsReachTheDisplayProgramsSharedMemory()
        {
            var frame = new byte[FrameSize];
            for (var i = 0; i < frame.Length; i++)
                frame[i] = (byte)(i * 7 + i / 4096);
            var browser = new FrameBrowser { Bitmap = frame };
            COfflineWebBrowserFactory.Factory = fps => browser;

            var screenId = Guid.NewGuid().ToString("N");
            var device = NewScreen(screenId);
            // The display program's side: the shared memory it reads the frames from.
            using (var display = MemoryMappedFile.CreateNew("SimHubDashRender" + screenId, FrameSize))
            using (var view = display.CreateViewAccessor(0, FrameSize))
            try
            {
                device.Init(manager);
                // Generic shared-memory settings give the remote shared-memory manager.
                Assert.IsType<RemoteGenericMMFManager>(device.BitmapDisplayInstance);
                var pixels = new byte[FrameSize];
                var watch = Stopwatch.StartNew();
                // Polls until the display program's memory holds exactly the rendered frame, or 20
                // s pass.
                while (watch.ElapsedMilliseconds < 20000 && !pixels.SequenceEqual(frame))
                {
                    var data = manager.LastData;
                    device.StartUpdate(manager, ref data, false);
                    Thread.Sleep(100);
                    view.ReadArray(0, pixels, 0, FrameSize);
                }
                Assert.Equal(frame, pixels);
                Assert.True(device.IsConnected);
                Assert.Contains("Alpha", browser.LoadedUrl);
            }
            finally
            {
                device.End();
            }
        }
    }
}
