using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Threading;
using SimHub.Plugins;
using SimHub.Plugins.OutputPlugins.ControlRemapper;
using SimHub.Plugins.Web.Controllers;
using Xunit;

namespace SimHub.Tests.Web
{
    /// <summary>
    /// The control mapper's web API: its routes served by the program's web server on 127.0.0.1, and its role
    /// calls reaching PluginManager's inputs.
    /// </summary>
    public class ControlMapperApiTests : IDisposable
    {
        private readonly string root = Path.Combine(Path.GetTempPath(), "ControlMapperApiTests" + Guid.NewGuid().ToString("N"));
        private readonly PluginManager manager;

        public ControlMapperApiTests()
        {
            manager = new PluginManager(root);
        }

        public void Dispose()
        {
            manager.GetPlugin<ControlMapperPlugin>()?.End(manager);
            // Best-effort cleanup: a failed delete doesn't fail the test.
            try { Directory.Delete(root, true); } catch { }
        }

        [Fact]
        public void StopButtonRoleIsServedOnItsOwnRoute()
        {
            // Goes through the running web server, so the route itself is tested, not just the
            // action.
            var response = ProgramWebServer.Send(HttpMethod.Post, "/api/ControlMapper/StopButtonRole?roleName=Fire&ownerId=web");

            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            // No control mapper is loaded in this manager: the action's own refusal.
            Assert.Equal("\"KO\"", response.Content.ReadAsStringAsync().Result);
        }

        [Fact]
        public void StartAndStopRoleCallsPressAndReleaseTheRoleInput()
        {
            var inputs = new List<string>();
            // Records every input with its press type.
            manager.InputFilter = (input, type) => { lock (inputs) inputs.Add(input + " " + type); return false; };
            manager.EnablePlugin(typeof(ControlMapperPlugin));
            // Maps the first button to the role "Fire"; "Unmapped" below has no button, so
            // StartRole answers "KO".
            manager.GetPlugin<ControlMapperPlugin>().controlMapperPluginSettings.OutputMapping.ControllerMapping.Buttons[0].TargetRole = "Fire";
            var controller = new ControlMapperController();

            // Called directly, the action returns a plain string; over HTTP the same value arrives
            // JSON-quoted.
            Assert.Equal("OK", ((Microsoft.AspNetCore.Mvc.JsonResult)controller.StartRole("Fire", "web")).Value);
            // The press reaches the inputs asynchronously, hence the wait.
            WaitFor(() => { lock (inputs) return inputs.Contains("ControlMapperPlugin.Fire " + PressType.Down); });

            Assert.Equal("OK", ((Microsoft.AspNetCore.Mvc.JsonResult)controller.StopRole("Fire", "web")).Value);
            WaitFor(() => { lock (inputs) return inputs.Contains("ControlMapperPlugin.Fire " + PressType.Released); });
            Assert.Equal("KO", ((Microsoft.AspNetCore.Mvc.JsonResult)controller.StartRole("Unmapped", "web")).Value);
        }

        private static void WaitFor(Func<bool> condition)
        {
            // Gives up after 5 s; the final assert then fails the test.
            var end = DateTime.UtcNow.AddSeconds(5);
            while (!condition() && DateTime.UtcNow < end)
                Thread.Sleep(10);
            Assert.True(condition());
        }
    }
}
