using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Runtime.Serialization;
using System.Threading;
using System.Threading.Tasks;
using SimHub.BitmapDisplay.Core;
using SimHub.Plugins;
using SimHub.Plugins.BrightnessControl;
using SimHub.Plugins.OutputPlugins.GraphicalDash;
using SimHub.Plugins.OutputPlugins.GraphicalDash.BitmapDisplay.MMF;
using SimHub.Plugins.OutputPlugins.GraphicalDash.MMF;
using Xunit;

namespace SimHub.Tests.GraphicalDash
{
    /// <summary>
    /// The renderer of a bitmap screen passes the screen's settings to the dashboard page as script calls.
    /// </summary>
    public class BitmapDisplayRendererTests : IDisposable
    {
        /// <summary>
        /// Records every script the renderer sends instead of running it; IsDirty is always true.
        /// </summary>
        private class ScriptBrowser : IOfflineWebBrowser
        {
            public Size Size { get; set; }
            public bool IsBrowserInitialized => true;
            public byte[] Bitmap { get; set; }
            public bool IsDirty => true;
            public readonly ConcurrentQueue<string> Scripts = new ConcurrentQueue<string>();
            public void Load(string url) { }
            public void ExecuteJavaScriptAsync(string script) => Scripts.Enqueue(script);
            public Task<JavascriptResponseEx> EvaluateJavaScriptAsync(string script)
            {
                Scripts.Enqueue(script);
                return Task.FromResult(new JavascriptResponseEx { Success = true });
            }
            public void SetStartupJavascript(string startupJavascript) { }
            /// <summary>
            /// Stays null until SetTouchPoints is called, so the Assert.Empty on the second pane
            /// needs the composer to pass that pane an empty array.
            /// </summary>
            public OfflineWebBrowserTouchPoint[] TouchPoints;
            public void SetTouchPoints(OfflineWebBrowserTouchPoint[] points) => TouchPoints = points;
            public void ShowDebugger() { }
            public void Dispose() { }
        }

        public void Dispose()
        {
            // The factory is static, so it is reset to keep later tests from getting this test's
            // browser.
            COfflineWebBrowserFactory.Factory = null;
        }

        [Fact]
        public void ContrastReachesThePageWithADecimalPointOnACommaCultureSystem()
        {
            var browser = new ScriptBrowser();
            // Every browser the renderer creates is this one, so its queue collects all the
            // scripts.
            COfflineWebBrowserFactory.Factory = fps => browser;
            var settings = new GenericMMFSettings { RefreshRateLimit = 0 };
            // The preset's constructor subscribes through WeakEventManager`2, which Mono's WindowsBase lacks.
            settings.BrightnessPreset = (IntBrightnessPreset)FormatterServices.GetUninitializedObject(typeof(IntBrightnessPreset));
            var renderer = new BitmapDisplayRenderer(new RemoteGenericMMFManager(settings), 800, 480, null);
            // Both cultures are saved before switching to de-DE, where 0.5 formats as "0,5"; the
            // finally restores them for the other tests.
            var culture = CultureInfo.CurrentCulture;
            var defaultCulture = CultureInfo.DefaultThreadCurrentCulture;
            // DefaultThreadCurrentCulture is set as well because the script can be built on a
            // thread other than this one.
            CultureInfo.CurrentCulture = CultureInfo.DefaultThreadCurrentCulture = new CultureInfo("de-DE");
            try
            {
                renderer.SetContrast(0.5);
                var watch = Stopwatch.StartNew();
                // The script arrives asynchronously, so the test polls for up to 5 s.
                while (watch.ElapsedMilliseconds < 5000 && browser.Scripts.IsEmpty)
                    Thread.Sleep(10);
            }
            finally
            {
                CultureInfo.CurrentCulture = culture;
                CultureInfo.DefaultThreadCurrentCulture = defaultCulture;
            }

            // Exactly one script, with a decimal point whatever the culture.
            Assert.Equal(new[] { "window.simhub.client.setContrast(0.5);" }, browser.Scripts.ToArray());
        }

        [Fact]
        public void BrightnessIsSentAgainToTheNextDashboardsPage()
        {
            var browser = new ScriptBrowser();
            COfflineWebBrowserFactory.Factory = fps => browser;
            var settings = new GenericMMFSettings { RefreshRateLimit = 0, SaveLastScreens = false };
            settings.BrightnessPreset = (IntBrightnessPreset)FormatterServices.GetUninitializedObject(typeof(IntBrightnessPreset));
            var renderer = new BitmapDisplayRenderer(new RemoteGenericMMFManager(settings), 800, 480, null);

            foreach (var dash in new[] { "Alpha", "Beta" })
            {
                renderer.DisplayDashboard(new GraphicalDashItem(dash + ".djson", null), RenderTarget.PrimarySplit);
                // Counts the brightness scripts before the switch, so the loop below waits for one
                // sent to the new page.
                var sent = browser.Scripts.Count(s => s.StartsWith("window.simhub.client.setBrightness("));
                var watch = Stopwatch.StartNew();
                // A call made while the previous one is still pending is dropped, so it is repeated.
                while (watch.ElapsedMilliseconds < 2000 && browser.Scripts.Count(s => s.StartsWith("window.simhub.client.setBrightness(")) == sent)
                {
                    renderer.SetBrightness(0.5);
                    Thread.Sleep(10);
                }
            }

            // One brightness script per dashboard: switching from Alpha to Beta sends the value
            // again.
            Assert.Equal(2, browser.Scripts.Count(s => s == "window.simhub.client.setBrightness(0.5);"));
        }

        [Fact]
        public void TouchOnAShiftedSplitScreenReachesThePaneDrawnUnderIt()
        {
            var browsers = new List<ScriptBrowser>();
            COfflineWebBrowserFactory.Factory = fps =>
            {
                var browser = new ScriptBrowser();
                browsers.Add(browser);
                return browser;
            };
            var settings = new GenericMMFSettings { RefreshRateLimit = 0 };
            settings.BrightnessPreset = (IntBrightnessPreset)FormatterServices.GetUninitializedObject(typeof(IntBrightnessPreset));
            // The left pane is 400 wide and both panes are drawn 100 px to the right, so the left
            // pane shows at x 100 to 499.
            var composer = new BitmapDisplayRendererComposer(new RemoteGenericMMFManager(settings), 800, 480,
                SplitOrientation.HorizontalPrimaryLeft, 400, new ScreenOffsetsSettings { LeftRightShift = 100 });

            // x 450 minus the 100 px shift is 350, which is inside the 400-wide left pane.
            composer.SetTouchPoints(new[] { new BitmapTouchPoint(0, new Point(450, 240), BitmapTouchPointState.Pressed) });

            // The left pane gets the point in its own coordinates, and the right pane gets none.
            Assert.Equal(new Point(350, 240), Assert.Single(browsers[0].TouchPoints).Point);
            Assert.Empty(browsers[1].TouchPoints);

            // A simple touch on the right half of the left pane asks that pane for its next screen.
            composer.ProcessSimpleTouch(new Point(450, 240));

            // The action goes only to the left pane's browser.
            Assert.Contains("window.simhub.client.actionTriggered(7, 'NextScreen');", browsers[0].Scripts);
            Assert.DoesNotContain(browsers[1].Scripts, script => script.Contains("actionTriggered"));
        }
    }
}
