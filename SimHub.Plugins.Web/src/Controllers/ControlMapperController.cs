/*
 * Exposes the control mapper plugin over HTTP. Two GET endpoints report which roles are mapped,
 * one route serves the themed remapper page, and POST endpoints start, stop or trigger roles.
 * Every action looks up the plugin from the plugin manager on each request, so nothing is cached
 * between calls. The POST endpoints all go through one helper that turns the plugin's boolean
 * result into a JSON string.
 */
using SimHub.Plugins;
using System;
using System.Linq;
using System.Text;
using System.IO;
using Microsoft.AspNetCore.Mvc;
using SimHub.Plugins.OutputPlugins.ControlRemapper;
using SimHub.Plugins.OutputPlugins.ControlRemapper.Models;

namespace SimHub.Plugins.Web.Controllers
{
    public class ControlMapperController : Controller
    {

        [HttpGet]
        [Route("/api/ControlMapper/GetRoles")]
        public ActionResult GetRoles()
        {
            // The plugin is resolved on every request; when it is not loaded, the action returns
            // null instead of a JSON body.
            ControlMapperPlugin controlMapperPlugin = PluginManager.GetInstance().GetPlugin<ControlMapperPlugin>();
            if (controlMapperPlugin != null)
            {
                return Json(controlMapperPlugin.GetAllRoles());
            }
            return null;
        }

        [HttpGet]
        [Route("/api/ControlMapper/GetRoles2")]
        public ActionResult GetRoles2()
        {
            ControlMapperPlugin controlMapperPlugin = PluginManager.GetInstance().GetPlugin<ControlMapperPlugin>();
            if (controlMapperPlugin != null)
            {
                // These queries are lazy and keep only mappings with a role assigned. They are
                // enumerated only when the JSON result is serialized.
                var triggers = controlMapperPlugin.controlMapperPluginSettings.OutputMapping.ControllerMapping.Buttons.Where(i => i.HasRoleAssigned);
                var keys = controlMapperPlugin.controlMapperPluginSettings.OutputMapping.ControllerMapping.Keys.Where(i => i.HasRoleAssigned);
                var virtualButtons = controlMapperPlugin.controlMapperPluginSettings.OutputMapping.ControllerMapping.VirtualButtons.Where(i => i.HasRoleAssigned);
                var axis = controlMapperPlugin.controlMapperPluginSettings.OutputMapping.ControllerMapping.Axis.Where(i => i.HasRoleAssigned);
                // Triggers joins button, virtual button and key roles in that order, and Distinct
                // keeps the first of any repeat, so a role bound to both a button and a key is
                // listed once. Axis flattens every role of each assigned axis without removing
                // duplicates.
                return Json(
                    new
                    {
                        Triggers = triggers.Select(i => i.TargetRole).Concat(virtualButtons.Select(i => i.TargetRole)).Concat(keys.Select(i => i.TargetRole)).Distinct(),
                        Axis = axis.SelectMany(i => i.GetAllRoles())
                    }
                );
            }
            return null;
        }

        [Route("/ControlMapper")]
        public IActionResult Index()
        {
            ControlMapperPlugin plugin = PluginManager.Instance?.GetPlugin<ControlMapperPlugin>();
            if (plugin != null)
            {
                // The relative path resolves against the process's current directory. Every
                // #theme# placeholder is replaced by the current theme name before the page is
                // sent.
                string html = System.IO.File.ReadAllText(@"web\remapper.html").Replace("#theme#", Configuration.CurrentTheme());
                // The file is re-read on each request and returned as UTF-8 bytes with an HTML
                // content type.
                return this.File(new MemoryStream(Encoding.UTF8.GetBytes(html)), "text/html");
            }
            else
            {
                return this.NotFound();
            }
        }

        /// <summary>
        /// ownerId is passed through to the plugin unchanged. The response only says whether the
        /// plugin accepted the call.
        /// </summary>
        [HttpPost]
        [Route("/api/ControlMapper/StartRole")]
        public ActionResult StartRole(string roleName, string ownerId)
        {
            return WithControlMapperPlugin(p => p.StartRole(roleName, ownerId));
        }
        [HttpPost]
        [Route("/api/ControlMapper/StopRole")]
        public ActionResult StopRole(string roleName, string ownerId)
        {
            return WithControlMapperPlugin(p => p.StopRole(roleName, ownerId));
        }

        [HttpPost]
        [Route("/api/ControlMapper/StartAxisRole")]
        public ActionResult StartAxisRole(string roleName, string ownerId)
        {
            return WithControlMapperPlugin(p => p.StartAxisRole(roleName, ownerId));
        }

        [HttpPost]
        [Route("/api/ControlMapper/StopAxisRole")]
        public ActionResult StopAxisRole(string roleName, string ownerId)
        {
            return WithControlMapperPlugin(p => p.StopAxisRole(roleName, ownerId));
        }

        [HttpPost]
        [Route("/api/ControlMapper/TriggerRole")]
        public ActionResult TriggerRole(string roleName)
        {
            return WithControlMapperPlugin(p => p.TriggerRole(roleName));
        }
        [HttpPost]
        [Route("/api/ControlMapper/StartButtonRole")]
        public ActionResult StartButtonRole(string roleName, string ownerId)
        {
            return WithControlMapperPlugin(p => p.StartButtonRole(roleName, ownerId));
        }
        [HttpPost]
        [Route("/api/ControlMapper/StopButtonRole")]
        public ActionResult StopButtonRole(string roleName, string ownerId)
        {
            return WithControlMapperPlugin(p => p.StopButtonRole(roleName, ownerId));
        }
        /// <summary>
        /// Returns "OK" only when the plugin is loaded and the action returns true. A missing
        /// plugin and a refused action both give "KO", so a caller cannot tell these cases apart.
        /// </summary>
        private ActionResult WithControlMapperPlugin(Func<ControlMapperPlugin, bool> action)
        {
            ControlMapperPlugin controlMapperPlugin = PluginManager.GetInstance().GetPlugin<ControlMapperPlugin>();
            if (controlMapperPlugin != null)
            {
                if (action(controlMapperPlugin))
                {
                    return Json("OK");
                }
            }
            return Json("KO");
        }
    }
}
