/*
 * Web API over the devices plugin's device list: it lists all devices, returns details of one, and
 * enables or disables one by its instance id. Every action runs through WithDevice, which answers
 * 404 when the devices plugin is not found. The class is marked for the motion API logging and
 * enablement filters.
 */
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using Simhub.Plugins.Motion.Settings;
using SimHub.Plugins.Devices;
using System;
using System.Linq;

namespace SimHub.Plugins.Web.Controllers
{
    [ServiceFilter(typeof(MotionApiLogFilter))]
    [MotionApiEnabled]
    public class DevicesController : Controller
    {
        /// <summary>
        /// Builds indented JSON with IgnoreObsoleteContractResolver for the list and details
        /// responses; the enable and disable replies are built without these settings.
        /// </summary>
        private JsonNetResult JsonNetResult(object o) => new JsonNetResult(o, new JsonSerializerSettings
        {
            ContractResolver = new IgnoreObsoleteContractResolver(),
            Formatting = Formatting.Indented
        });

#pragma warning disable CA1822

        [HttpGet, HttpPost, Route("/api/Devices/List")]
        public ActionResult GetDevices() => WithDevice(plugin => JsonNetResult(new ApiDevicesList(plugin.DevicesPluginSettings.Devices)));

        [HttpGet, HttpPost, Route("/api/Devices/Details/{DeviceInstanceId}")]
        public ActionResult GetDeviceDetails(string DeviceInstanceId) => WithDevice(plugin =>
        {
            // Ids are compared as the text of InstanceId, so the route value must match its
            // ToString form exactly. The first match is used, and no match gives 404; the enable
            // and disable actions use the same lookup.
            var device = plugin.DevicesPluginSettings.Devices.FirstOrDefault(i => i.InstanceId.ToString() == DeviceInstanceId);

            if (device == null)
                return NotFound();
            else
                return JsonNetResult(new ApiDeviceDetails(device));
        });

        [HttpGet, HttpPost, Route("/api/Devices/EnableDevice/{DeviceInstanceId}")]
        public ActionResult EnableDevice(string DeviceInstanceId) => WithDevice(plugin =>
        {
            var device = plugin.DevicesPluginSettings.Devices.FirstOrDefault(i => i.InstanceId.ToString() == DeviceInstanceId);

            if (device == null)
                return NotFound();

            // Only the flag is changed here, and the reply is "ok" once the device has been found.
            device.Enabled = true;

            return new JsonNetResult("ok");
        });

        [HttpGet, HttpPost, Route("/api/Devices/DisableDevice/{DeviceInstanceId}")]
        public ActionResult DisableDevice(string DeviceInstanceId) => WithDevice(plugin =>
        {
            var device = plugin.DevicesPluginSettings.Devices.FirstOrDefault(i => i.InstanceId.ToString() == DeviceInstanceId);

            if (device == null)
                return NotFound();

            device.Enabled = false;

            return new JsonNetResult("ok");
        });
#pragma warning restore CA1822

        /// <summary>
        /// Looks up the devices plugin on each call and passes it to the action. Without the
        /// plugin, every endpoint answers 404 before it touches any device.
        /// </summary>
        private ActionResult WithDevice(Func<DevicesPlugin, ActionResult> a)
        {
            var plugin = PluginManager.Instance.GetPlugin<DevicesPlugin>();
            if (plugin == null)
                return NotFound();

            return a(plugin);
        }
    }
}
