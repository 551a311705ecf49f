/*
 * Starts the program's web server once per test run, through a PluginManager with WebPlugin
 * enabled on newly picked ports, and checks what it serves over HTTP: the dashboard list, help
 * pages rendered from Markdown, dashboard images held in a djson file, and gif and video files.
 * Send calls Start itself, so whichever test runs first brings the server up. All tests share that
 * one server, the static GraphicalDashPlugin ports and the dashboard settings. A request that
 * fails to connect is tried again for up to 30 seconds while Kestrel starts.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Threading;
using Newtonsoft.Json.Linq;
using SimHub.Plugins;
using SimHub.Plugins.OutputPlugins.GraphicalDash;
using SimHub.Plugins.Web;
using Xunit;

namespace SimHub.Tests.Web
{
    /// <summary>
    /// The program's web server as a PluginManager starts it: WebPlugin runs Kestrel on the port that the dashboard
    /// settings give. Started once for the run (WebPlugin never stops it, and a second Kestrel host in the
    /// process upsets the first under Mono); each request answers from the state of the current PluginManager.
    /// </summary>
    internal static class ProgramWebServer
    {
        /// <summary>
        /// A unique folder for each run: the PluginManager is built on it, and the tests put files
        /// there that lie outside the dashboards folder.
        /// </summary>
        public static readonly string Root = Path.Combine(Path.GetTempPath(), "ProgramWebServer" + Guid.NewGuid().ToString("N"));

        /// <summary>
        /// The ports are set before the manager is made and WebPlugin enabled, and this runs only
        /// on the first Value, so every later Start returns the same manager.
        /// </summary>
        private static readonly Lazy<PluginManager> Manager = new Lazy<PluginManager>(() =>
        {
            GraphicalDashPlugin.WebPort = FreePort();
            // FreePort releases the port it found, so two calls can return the same number; the
            // loop draws again until the HTTPS port differs from the HTTP one.
            do
                GraphicalDashPlugin.HttpsWebPort = FreePort();
            while (GraphicalDashPlugin.HttpsWebPort == GraphicalDashPlugin.WebPort);
            var manager = new PluginManager(Root);
            manager.EnablePlugin(typeof(WebPlugin));
            return manager;
        });

        /// <summary>The manager that started the server.</summary>
        public static PluginManager Start() => Manager.Value;

        /// <summary>A free port below the ephemeral range, which the tests' own sockets take.</summary>
        private static int FreePort()
        {
            // Random.Next excludes its upper bound, so ports fall in 20000 to 29999.
            var random = new Random();
            while (true)
            {
                var port = random.Next(20000, 30000);
                try
                {
                    // A port counts as free if a listener can bind it on all interfaces; it is let
                    // go at once so the server can take it.
                    var listener = new TcpListener(IPAddress.Any, port);
                    listener.Start();
                    listener.Stop();
                    return port;
                }
                catch (SocketException)
                {
                }
            }
        }

        /// <summary>A request to the server on this machine, retried while the server is still starting.</summary>
        public static HttpResponseMessage Send(HttpMethod method, string pathAndQuery)
        {
            Start();
            // Once this deadline has passed, the exception filter below is false and the
            // connection failure propagates to the test.
            var end = DateTime.UtcNow.AddSeconds(30);
            using (var client = new HttpClient())
            {
                while (true)
                {
                    try
                    {
                        // POST gets an empty body and other methods none. Blocking on Result wraps
                        // a failure in AggregateException, which the catch below expects.
                        return client.SendAsync(new HttpRequestMessage(method, "http://127.0.0.1:" + GraphicalDashPlugin.WebPort + pathAndQuery) { Content = method == HttpMethod.Post ? new StringContent("") : null }).Result;
                    }
                    catch (AggregateException) when (DateTime.UtcNow < end)
                    {
                        Thread.Sleep(100);
                    }
                }
            }
        }
    }

    public class WebPluginTests
    {
        [Fact]
        public void PluginManagerStartsWebPluginWhoseServerListsTheDashboards()
        {
            var manager = ProgramWebServer.Start();
            // The plugin the manager enabled is the same object as the static WebPlugin.Instance.
            Assert.Same(manager.GetPlugin<WebPlugin>(), WebPlugin.Instance);

            var settings = GraphicalDashPlugin.GetSettings();
            settings.DashboardsFolder = Path.Combine(ProgramWebServer.Root, "DashTemplates");
            foreach (var name in new[] { "Race", "Overlay" })
            {
                Directory.CreateDirectory(Path.Combine(settings.DashboardsFolder, name));
                // Race is written with IsOverlay false and Overlay with true; after Refresh the
                // list holds only Race, so overlays are left out.
                File.WriteAllText(Path.Combine(settings.DashboardsFolder, name, name + ".djson"), "{\"Metadata\":{\"IsOverlay\":" + (name == "Overlay" ? "true" : "false") + "}}");
            }
            settings.Refresh();

            var response = ProgramWebServer.Send(HttpMethod.Get, "/api/Dashboards/GetDashboards");
            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            var dashboards = JArray.Parse(response.Content.ReadAsStringAsync().Result);
            Assert.Equal("Race", (string)Assert.Single(dashboards)["id"]);
        }

        [Fact]
        public void HelpPagesAreTheirMarkdownRenderedIntoTheHelpTemplate()
        {
            ProgramWebServer.Start();
            // The relative path resolves against the current working folder, which is where the
            // server reads Help from.
            File.WriteAllText(Path.Combine("Help", "WebTest.md"), "Press **Next screen**.");
            // Windows reads help\_help_template.htm from the Help folder; elsewhere that name is a file of its own.
            if (Path.DirectorySeparatorChar == '/')
                File.Copy(Path.Combine("Help", "_help_template.htm"), @"help\_help_template.htm", true);

            var page = ProgramWebServer.Send(HttpMethod.Get, "/Help/?filename=WebTest.md").Content.ReadAsStringAsync().Result;
            Assert.Equal(File.ReadAllText(Path.Combine("Help", "_help_template.htm")).Replace("{{Content}}", "<p>Press <strong>Next screen</strong>.</p>\n"), page);
            // A filename escaping the Help folder through an encoded "../" is answered with 404.
            Assert.Equal(HttpStatusCode.NotFound, ProgramWebServer.Send(HttpMethod.Get, "/Help/?filename=..%2FWebTest.md").StatusCode);
        }

        [Fact]
        public void DashboardImagesAreServedByTheirNameAndExtension()
        {
            var file = Path.Combine(ProgramWebServer.Root, "Images.djson");
            Directory.CreateDirectory(ProgramWebServer.Root);
            // Data holds the image bytes in Base64, and the test expects them back as 1, 2, 3.
            File.WriteAllText(file, "{\"Images\":[{\"Name\":\"logo\",\"Extension\":\".png\",\"Data\":\"AQID\"}]}");
            // Both query values are Base64 of UTF-8 text, URL-escaped because Base64 can contain
            // '+', '/' and '='.
            Func<string, string> b64 = text => Uri.EscapeDataString(Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(text)));

            var response = ProgramWebServer.Send(HttpMethod.Get, "/dashressource?sourceDash=" + b64(file) + "&ressourceName=" + b64("logo.png"));
            Assert.Equal(new byte[] { 1, 2, 3 }, response.Content.ReadAsByteArrayAsync().Result);
        }

        [Fact]
        public void DashboardGifsAndVideosAreServedFromTheDashboardsFolderAlone()
        {
            var media = Path.Combine("DashTemplates", "WebMedia");
            var outside = Path.Combine(ProgramWebServer.Root, "clip.gif");
            Directory.CreateDirectory(media);
            Directory.CreateDirectory(ProgramWebServer.Root);
            File.WriteAllBytes(Path.Combine(media, "clip.gif"), new byte[] { 1, 2, 3 });
            File.WriteAllBytes(outside, new byte[] { 4, 5, 6 });
            try
            {
                // Each route takes the file's path from the query; the test expects the same
                // content back whatever name appears in the route.
                foreach (var route in new[] { "/dash/gif/dummy.gif?gifPath=", "/Dash/Video/dummy.avi?mime=mp4&videoPath=" })
                {
                    Assert.Equal(new byte[] { 1, 2, 3 }, ProgramWebServer.Send(HttpMethod.Get, route + Uri.EscapeDataString(Path.Combine(media, "clip.gif"))).Content.ReadAsByteArrayAsync().Result);
                    // The file outside DashTemplates exists, yet the server answers 404.
                    Assert.Equal(HttpStatusCode.NotFound, ProgramWebServer.Send(HttpMethod.Get, route + Uri.EscapeDataString(outside)).StatusCode);
                }
            }
            finally
            {
                // Only the media folder is removed here; the file outside it stays under Root.
                Directory.Delete(media, true);
            }
        }
    }
}
