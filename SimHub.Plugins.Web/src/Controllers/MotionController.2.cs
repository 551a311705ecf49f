/*
 * Exposes the motion plugin over HTTP so that clients can read device, profile and pose state,
 * switch motion and suspension, tune gains and effects, and receive change notifications. Most
 * actions run through WithMotion, which looks up the MotionPlugin from PluginManager and answers
 * 404 when it is not loaded. WithEffect and WithCollection layer on top of it to resolve the
 * current device's active profile and then one effect or collection inside it. JSON replies go
 * through the JsonNetResult helper, and command endpoints reply with the JSON strings "ok" or
 * "ko". Realtime keeps a request open as a server-sent event stream that follows the current
 * device through weak event subscriptions and drops them when the client disconnects.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using Simhub.Plugins.Motion.Settings;
using SimHub.Plugins;
using SimHub.Plugins.Devices;
using SimHub.Plugins.Motion;
using SimHub.Plugins.Motion.Contracts;
using SimHub.Plugins.Motion.Geometry;
using SimHub.Plugins.Motion.Models;
using SimHub.Plugins.Motion.Outputs.ActuatorOrdering;
using SimHub.Plugins.OutputPlugins.Dash.GLCDTemplating;
using SimHub.Plugins.Web.Controllers;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.WebSockets;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using TaltaZa.Extensions;

namespace SimHub.Plugins.Web.Controllers
{
    /// <summary>
    /// Both attributes apply to every action here; because ServiceFilter resolves
    /// MotionApiLogFilter from dependency injection, that type must be registered as a service for
    /// any of these routes to run.
    /// </summary>
    [ServiceFilter(typeof(MotionApiLogFilter))]
    [MotionApiEnabled]
    public class MotionController : Controller
    {
        #region Methods

        [HttpGet]
        [HttpPost]
        [Route("/api/Motion/GetMotionDevice/{motionDeviceId?}")]
        public ActionResult GetMotionDevice(string motionDeviceId)
        {
            return WithMotion(plugin =>
            {
                // An empty or absent id selects the current device; otherwise DeviceId.ToString()
                // is compared with plain string equality, so the id must be written exactly as
                // that ToString renders it.
                var device = string.IsNullOrEmpty(motionDeviceId) ? plugin.MotionPluginSettings.CurrentDevice : plugin.MotionPluginSettings.Devices.FirstOrDefault(i => i.DeviceId.ToString() == motionDeviceId);
                if (device == null)
                    return NotFound();

                // The reply carries the device together with its profiles, wrapped in
                // ApiMotionProfileList.
                return JsonNetResult(new ApiMotionProfileList(device));
            });
        }

        [HttpGet("/api/Motion/RealTimeWS")]
        public async Task Get(Guid? remoteConnectionID)
        {
            if (HttpContext.WebSockets.IsWebSocketRequest)
            {
                // The socket is disposed only after HandleAsync completes, so the request stays
                // open for the whole session handled by WebSocketHandler.
                using (WebSocket webSocket = await HttpContext.WebSockets.AcceptWebSocketAsync())
                {
                    // The handler is resolved from the request's service provider, so its lifetime
                    // follows its dependency injection registration.
                    await HttpContext.RequestServices.GetRequiredService<WebSocketHandler>().HandleAsync(webSocket);
                }
            }
            else
            {
                // Plain HTTP requests to this route get 400 with an empty body.
                HttpContext.Response.StatusCode = 400;
            }
        }

        [HttpGet]
        [Route("/api/Motion/Realtime")]
        public async Task Realtime()
        {
            var plugin = PluginManager.Instance.GetPlugin<MotionPlugin>();

            // The text/event-stream type makes browsers treat the response as a server-sent event
            // stream, and no-cache keeps intermediaries from buffering or storing it.
            Response.ContentType = "text/event-stream";
            Response.Headers.Add("Cache-Control", "no-cache");

            // Holds the device whose profile events are currently subscribed; UpdateDevice
            // replaces it and the finally block uses it to unsubscribe.
            Simhub.Plugins.Motion.Settings.MotionDevice currentDevice = plugin.MotionPluginSettings.CurrentDevice;

            // Events can be raised from other threads while the heartbeat loop is writing, so this
            // one-slot semaphore keeps two messages from interleaving on the response body.
            var writeLock = new SemaphoreSlim(1, 1);

            // Writes one SSE message; for example Send("status-changed") writes the line data:
            // {"type":"status-changed"} followed by a blank line, which ends the event. Once the
            // request is aborted it writes nothing, and write errors are swallowed so that they
            // never reach the code that raised the event.
            async Task Send(string eventtype)
            {
                if (HttpContext.RequestAborted.IsCancellationRequested)
                    return;

                await writeLock.WaitAsync();
                try
                {
                    await Response.WriteAsync($"data: {{\"type\":\"{eventtype}\"}}\n\n");
                    await Response.Body.FlushAsync();
                }
                catch (Exception)
                {
                    // ignore
                }
                finally
                {
                    writeLock.Release();
                }
            }

            // These handlers are async void because event handler signatures return void; Send
            // catches its own write errors, so nothing escapes from them.
            async void OnStatusChanged(object sender, EventArgs e) => await Send("status-changed");
            async void OnProfilesListChanged(object sender, EventArgs e) => await Send("profiles-list-changed");
            async void OnActiveProfileChanged(object sender, EventArgs e) => await Send("active-profile-changed");

            // Moves the two profile subscriptions from the tracked device to the settings' current
            // device. If the new current device is null, the old handlers are removed but
            // currentDevice keeps its old value.
            void UpdateDevice(object sender, EventArgs e)
            {
                var newDevice = plugin.MotionPluginSettings.CurrentDevice;

                // On the first call currentDevice already equals the current device, so this
                // removal runs before any handler was added and the same device is then subscribed
                // again below.
                if (currentDevice != null)
                {
                    Simhub.Plugins.Motion.Settings.MotionDevice oldDevice = currentDevice;
                    WeakEventManager<Simhub.Plugins.Motion.Settings.MotionDevice, EventArgs>.RemoveHandler(oldDevice, "AvailableProfilesChanged", OnProfilesListChanged);
                    WeakEventManager<Simhub.Plugins.Motion.Settings.MotionDevice, EventArgs>.RemoveHandler(oldDevice, "CurrentProfileChanged", OnActiveProfileChanged);
                }

                if (newDevice != null)
                {
                    Simhub.Plugins.Motion.Settings.MotionDevice _newDevice = newDevice;
                    // WeakEventManager holds the listener weakly, so the device's events do not
                    // keep this request's closures alive.
                    WeakEventManager<Simhub.Plugins.Motion.Settings.MotionDevice, EventArgs>.AddHandler(_newDevice, "AvailableProfilesChanged", OnProfilesListChanged);
                    WeakEventManager<Simhub.Plugins.Motion.Settings.MotionDevice, EventArgs>.AddHandler(_newDevice, "CurrentProfileChanged", OnActiveProfileChanged);
                    currentDevice = _newDevice;
                }
            }

            // A device switch can change the status, the profile list and the active profile all
            // at once, so all three events are pushed. UpdateDevice runs first so that later
            // profile changes come from the new device.
            void OnCurrentDeviceChanged(object sender, EventArgs e)
            {
                UpdateDevice(sender, e);
                OnStatusChanged(sender, e);
                OnProfilesListChanged(sender, e);
                OnActiveProfileChanged(sender, e);
            }

            // Subscribe to device switches first, then attach to the device that is current when
            // the stream opens.
            WeakEventManager<Simhub.Plugins.Motion.Settings.MotionPluginSettings, EventArgs>.AddHandler(plugin.MotionPluginSettings, "CurrentDeviceChanged", OnCurrentDeviceChanged);
            UpdateDevice(null, EventArgs.Empty);

            try
            {
                // Every 30 seconds a line starting with ':' is written; SSE clients ignore such
                // comment lines, and the traffic keeps the connection from going idle. When the
                // client disconnects, Task.Delay throws TaskCanceledException through
                // RequestAborted, which ends the loop.
                while (!HttpContext.RequestAborted.IsCancellationRequested)
                {
                    await Task.Delay(TimeSpan.FromSeconds(30), HttpContext.RequestAborted);
                    await writeLock.WaitAsync();
                    try
                    {
                        // Unlike Send, this write has no catch, so a failure other than
                        // cancellation leaves the method after the finally block has unsubscribed.
                        await Response.WriteAsync(":heartbeat\n\n");
                        await Response.Body.FlushAsync();
                    }
                    finally
                    {
                        writeLock.Release();
                    }
                }
            }
            catch (TaskCanceledException)
            {
                // ignore
            }
            finally
            {
                // Detaches every handler this request added, so a closed stream stops receiving
                // device and settings events.
                if (currentDevice != null)
                {
                    Simhub.Plugins.Motion.Settings.MotionDevice oldDevice = currentDevice;
                    WeakEventManager<Simhub.Plugins.Motion.Settings.MotionDevice, EventArgs>.RemoveHandler(oldDevice, "AvailableProfilesChanged", OnProfilesListChanged);
                    WeakEventManager<Simhub.Plugins.Motion.Settings.MotionDevice, EventArgs>.RemoveHandler(oldDevice, "CurrentProfileChanged", OnActiveProfileChanged);
                }
                WeakEventManager<Simhub.Plugins.Motion.Settings.MotionPluginSettings, EventArgs>.RemoveHandler(plugin.MotionPluginSettings, "CurrentDeviceChanged", OnCurrentDeviceChanged);
            }
        }

        #endregion Methods

        #region Functions

        /// <summary>
        /// Every JSON reply uses indented Newtonsoft output with IgnoreObsoleteContractResolver as
        /// the contract resolver.
        /// </summary>
        private JsonNetResult JsonNetResult(object o) => new JsonNetResult(o, new JsonSerializerSettings
        {
            ContractResolver = new IgnoreObsoleteContractResolver(),
            Formatting = Newtonsoft.Json.Formatting.Indented
        });

        /// <summary>
        /// Runs the action only when the motion plugin is loaded and returns 404 otherwise, so
        /// callers never receive a null plugin.
        /// </summary>
        private ActionResult WithMotion(Func<MotionPlugin, ActionResult> a)
        {
            var plugin = PluginManager.Instance.GetPlugin<MotionPlugin>();
            if (plugin == null)
                return NotFound();

            return a(plugin);
        }

        [HttpGet]
        [HttpPost]
        [Route("/api/Motion/GetMotionDevices")]
        public ActionResult GetMotionDevices()
        {
            // Each configured device is projected to ApiMotionDevice; the Select is lazy and is
            // enumerated when the result is serialized.
            return WithMotion(plugin => JsonNetResult(plugin.MotionPluginSettings.Devices.Select(i => new ApiMotionDevice(i))));
        }

        [HttpGet]
        [HttpPost]
        [Route("/api/Motion/ToggleSuspendMotion")]
        public ActionResult ToggleSuspendMotion()
        {
            return WithMotion(plugin =>
            {
                // A busy device answers "ko" and leaves the suspension unchanged; the reply is
                // still a 200 response.
                if (plugin.MotionPluginSettings.CurrentDevice.IsBusy)
                    return JsonNetResult("ko");

                // Toggles through SetIsSuspended, while the explicit enable and disable routes
                // below assign IsSuspended directly.
                plugin.MotionPluginSettings.CurrentDevice.SetIsSuspended(!plugin.MotionPluginSettings.CurrentDevice.IsSuspended);

                return JsonNetResult("ok");
            });
        }

        [HttpGet]
        [HttpPost]
        [Route("/api/Motion/EnableSuspendMotion")]
        public ActionResult StartSuspendMotion()
        {
            return WithMotion(plugin =>
            {
                if (plugin.MotionPluginSettings.CurrentDevice.IsBusy)
                    return JsonNetResult("ko");

                plugin.MotionPluginSettings.CurrentDevice.IsSuspended = true;

                return JsonNetResult("ok");
            });
        }

        [HttpGet]
        [HttpPost]
        [Route("/api/Motion/DisableSuspendMotion")]
        public ActionResult StopSuspendMotion()
        {
            return WithMotion(plugin =>
            {
                if (plugin.MotionPluginSettings.CurrentDevice.IsBusy)
                    return JsonNetResult("ko");

                plugin.MotionPluginSettings.CurrentDevice.IsSuspended = false;

                return JsonNetResult("ok");
            });
        }

        [HttpGet]
        [HttpPost]
        [Route("/api/Motion/EnableMotion")]
        public ActionResult EnableMotion()
        {
            return WithMotion(plugin =>
            {
                if (plugin.MotionPluginSettings.CurrentDevice.IsBusy)
                    return JsonNetResult("ko");

                // Enable is queued on the WPF dispatcher and is not awaited, so "ok" means only
                // that the request was queued; the outcome of Enable is not reported here.
                _ = Application.Current.Dispatcher.InvokeAsync(async () => await plugin.MotionPluginSettings.CurrentDevice.Enable());

                return JsonNetResult("ok");
            });
        }

        [HttpGet]
        [HttpPost]
        [Route("/api/Motion/CalibrateSensor")]
        public ActionResult CalibrateSensor()
        {
            return WithMotion(plugin =>
            {
                // No busy check is made here; the boolean returned by TriggerCalibrateSensor alone
                // decides between "ok" and "ko".
                return plugin.MotionPluginSettings.CurrentDevice.TriggerCalibrateSensor() ? JsonNetResult("ok") : JsonNetResult("ko");
            });
        }

        [HttpGet]
        [HttpPost]
        [Route("/api/Motion/DisableMotion")]
        public ActionResult DisableMotion()
        {
            return WithMotion(plugin =>
            {
                if (plugin.MotionPluginSettings.CurrentDevice.IsBusy)
                    return JsonNetResult("ko");

                // Like EnableMotion, Disable is only queued on the dispatcher, and the reply does
                // not wait for it.
                _ = Application.Current.Dispatcher.InvokeAsync(async () => await plugin.MotionPluginSettings.CurrentDevice.Disable());

                return JsonNetResult("ok");
            });
        }

        [HttpGet]
        [HttpPost]
        [Route("/api/Motion/EnableForceUnpark")]
        public ActionResult EnableForceUnpark()
        {
            return WithMotion(plugin =>
            {
                // Force-unpark can only be changed while the device is enabled; otherwise the
                // reply is "ko" and ForceOnline is untouched.
                if (!plugin.MotionPluginSettings.CurrentDevice.IsEnabled)
                    return JsonNetResult("ko");

                plugin.MotionPluginSettings.CurrentDevice.ForceOnline = true;

                return JsonNetResult("ok");
            });
        }

        [HttpGet]
        [HttpPost]
        [Route("/api/Motion/DisableForceUnpark")]
        public ActionResult DisableForceUnpark()
        {
            return WithMotion(plugin =>
            {
                if (!plugin.MotionPluginSettings.CurrentDevice.IsEnabled)
                    return JsonNetResult("ko");

                plugin.MotionPluginSettings.CurrentDevice.ForceOnline = false;

                return JsonNetResult("ok");
            });
        }

        [HttpGet]
        [HttpPost]
        [Route("/api/Motion/CurrentDeviceState")]
        public ActionResult CurrentDeviceState()
        {
            return WithMotion(plugin =>
            {
                return JsonNetResult(new ApiDeviceState(plugin.MotionPluginSettings.CurrentDevice));
            });
        }

        [HttpGet]
        [HttpPost]
        [Route("/api/Motion/GetLastPose")]
        public ActionResult GetLastPose()
        {
            return WithMotion(plugin =>
            {
                // Axis keys are converted to strings so they serialize as JSON object names. If
                // there is no LastGeometryResultUI yet, both Axis and State come out as null.
                var axis = plugin.MotionPluginSettings.CurrentDevice.LastGeometryResultUI?.Axis?.ToDictionary(i => i.Key.ToString(), i => i.Value);
                return JsonNetResult(new { Axis = axis, State = plugin.MotionPluginSettings.CurrentDevice.LastGeometryResultUI?.MotionState });
            });
        }

        [HttpGet]
        [HttpPost]
        [Route("/api/Motion/ActivateProfile/{profileId}")]
        public ActionResult ActivateProfile(string profileId)
        {
            return WithMotion(plugin =>
            {
                var device = plugin.MotionPluginSettings.CurrentDevice;
                // Only profiles of the current device are searched, with the same exact ToString
                // comparison used for device ids.
                var profile = device.AvailableProfiles.FirstOrDefault(i => i.ProfileId.ToString() == profileId);
                if (profile == null)
                    return NotFound();

                // Setting CurrentProfile is a change that Realtime streams report as
                // active-profile-changed, through their CurrentProfileChanged subscription.
                device.CurrentProfile = profile;

                return JsonNetResult("ok");
            });
        }

        [HttpGet]
        [HttpPost]
        [Route("/api/Motion/ProfileDetails")]
        public ActionResult ProfileDetails()
        {
            return WithMotion(plugin =>
            {
                var device = plugin.MotionPluginSettings.CurrentDevice;
                var profile = plugin.MotionPluginSettings?.CurrentDevice?.CurrentProfile;
                // A 404 here means there is no current device or it has no active profile.
                if (profile == null)
                    return NotFound();

                return JsonNetResult(new ApiMotionProfileDetails(profile));
            });
        }

        [HttpGet]
        [HttpPost]
        [Route("/api/Motion/GetLicencesStatus")]
        public ActionResult GetLicencesStatus(string formula, Interpreter interpreter)
        {
            // This action does not go through WithMotion, so it answers even when the motion
            // plugin is not loaded, reporting three licence flags from PluginManager.
            return new JsonNetResult(new
            {
                SimHubLicence = PluginManager.Instance.IsSimHubLicenceValid,
                MotionSimLanguage = PluginManager.Instance.IsSimHubMotionLicenceInstalled,
                MotionPlatform = PluginManager.Instance.IsSimHubMotionLicenceValid,
            });
        }

        [HttpGet]
        [HttpPost]
        [Route("/api/Motion/SetCurrentProfileGain/{GainType}/{Value}")]
        public ActionResult SetGain(string gainType, double value)
        {
            return WithMotion(plugin =>
            {
                var profile = plugin.MotionPluginSettings.CurrentDevice?.CurrentProfile;
                if (profile == null)
                    return NotFound();

                // The value is clamped to 0..100 and then rounded with Math.Round's default
                // to-even rule: 123.6 becomes 100, 42.5 becomes 42 and 43.5 becomes 44.
                value = Math.Max(0, Math.Min(100, value));

                // The name is passed through the TrimEnd extension with "Gain" and
                // case-insensitive comparison before parsing, and the parse itself ignores case,
                // so "haptic" parses like "Haptic". An unknown name returns 200 with an ERROR
                // object rather than 404.
                if (!Enum.TryParse<MotionCategory>(gainType.TrimEnd("Gain", StringComparison.OrdinalIgnoreCase), true, out var categoryType))
                {
                    return JsonNetResult(new { ERROR = $"Unknown gain type '{gainType}'" });
                }

                // Only the gain for the Motion target of the chosen category is changed.
                profile.ProfileSettings.GetGain(categoryType, MotionTarget.Motion).Gain = Math.Round(value);
                return JsonNetResult("ok");
            });
        }

        [HttpGet]
        [HttpPost]
        [Route("/api/Motion/SetCurrentProfileGlobalSmoothing/{Value}")]
        public ActionResult SetCurrentProfileGlobalSmoothing(double value)
        {
            return WithMotion(plugin =>
            {
                var profile = plugin.MotionPluginSettings.CurrentDevice?.CurrentProfile;
                if (profile == null)
                    return NotFound();

                // The same clamp and round-to-even rule as for gains applies, so 99.5 becomes 100
                // and 0.5 becomes 0.
                value = Math.Max(0, Math.Min(100, value));

                profile.ProfileSettings.GlobalSmoothing = Math.Round(value);
                return JsonNetResult("ok");
            });
        }

        /// <summary>
        /// Resolves the active profile of the current device and then the effect whose
        /// EffectInstanceId string matches exactly. A missing profile gives 404, while a missing
        /// effect gives 200 with an ERROR object, so callers must check the body.
        /// </summary>
        private ActionResult WithEffect(string effectId, Func<IMotionEffect, ActionResult> action)
        {
            return WithMotion(plugin =>
            {
                var profile = plugin.MotionPluginSettings.CurrentDevice?.CurrentProfile;
                if (profile == null)
                    return NotFound();

                var effect = profile.Effects.FirstOrDefault(e => e.EffectInstanceId.ToString() == effectId);
                if (effect == null)
                    return JsonNetResult(new { ERROR = $"Effect '{effectId}' not found" });

                return action(effect);
            });
        }

        /// <summary>
        /// Works like WithEffect but searches GroupsCollectionsAll by CollectionId, with the same
        /// 404 and ERROR replies.
        /// </summary>
        private ActionResult WithCollection(string collectionId, Func<MotionEffectFilteredCollection, ActionResult> action)
        {
            return WithMotion(plugin =>
            {
                var profile = plugin.MotionPluginSettings.CurrentDevice?.CurrentProfile;
                if (profile == null)
                    return NotFound();

                var collection = profile.GroupsCollectionsAll.FirstOrDefault(e => e.CollectionId.ToString() == collectionId);
                if (collection == null)
                    return JsonNetResult(new { ERROR = $"Collection '{collectionId}' not found" });

                return action(collection);
            });
        }

        [HttpGet]
        [HttpPost]
        [Route("/api/Motion/SetEffectGain/{EffectId}/{Value}")]
        public ActionResult SetEffectGain(string effectId, double value)
        {
            // The value is clamped before the effect lookup but not rounded, so 42.5 is stored as
            // 42.5.
            value = Math.Max(0, Math.Min(100, value));

            return WithEffect(effectId, effect =>
            {
                effect.SettingsBase.Gain = value;
                return JsonNetResult("ok");
            });
        }

        [HttpGet]
        [HttpPost]
        [Route("/api/Motion/SetEffectSmoothing/{EffectId}/{Value}")]
        public ActionResult SetEffectSmoothing(string effectId, double value)
        {
            value = Math.Max(0, Math.Min(100, value));

            return WithEffect(effectId, effect =>
            {
                // Only effects whose settings implement ISmoothingEffectSettings accept smoothing;
                // any other effect gets an ERROR reply and stays unchanged.
                if (effect.SettingsBase is ISmoothingEffectSettings smoothingSetting)
                {
                    smoothingSetting.Smoothing = value;
                    return JsonNetResult("ok");
                }
                return JsonNetResult(new { ERROR = $"Effect '{effectId}' does not support smoothing" });
            });


        }

        [HttpGet]
        [HttpPost]
        [Route("/api/Motion/SetEffectEnabled/{EffectId}/{IsEnabled}")]
        public ActionResult SetEffectEnabled(string effectId, bool isEnabled)
        {
            return WithEffect(effectId, effect =>
            {
                effect.SettingsBase.IsEnabled = isEnabled;
                return JsonNetResult("ok");
            });
        }

        [HttpGet]
        [HttpPost]
        [Route("/api/Motion/SetEffectIsolated/{EffectId}/{IsIsolated}")]
        public ActionResult SetEffectIsolated(string effectId, bool isIsolated)
        {
            return WithEffect(effectId, effect =>
            {
                effect.SettingsBase.IsIsolated = isIsolated;
                return JsonNetResult("ok");
            });
        }


        [HttpGet]
        [HttpPost]
        [Route("/api/Motion/SetCollectionGain/{CollectionId}/{Gain}")]
        public ActionResult SetCollectionGain(string collectionId, double gain)
        {
            return WithCollection(collectionId, collection =>
            {
                // The gain goes through the Clamp extension with bounds 0 and 100 and is not
                // rounded.
                collection.Gain.Gain = gain.Clamp(0, 100);
                return JsonNetResult("ok");
            });
        }

        [HttpGet("/api/Motion/ApiIndex")]
        public ActionResult ApiIndex()
        {
            return WithMotion(plugin =>
            {
                var devicesPlugin = PluginManager.Instance.GetPlugin<DevicesPlugin>();

                // Builds an HTML page of endpoint links. Each Child call follows the Link or
                // Section it illustrates, so the order of the calls sets the order and grouping on
                // the page.
                var index = ApiIndexBuilder.Create("SimHub Motion API")
                    .Section("Static Endpoints")
                        .Link("Get all motion devices (info & profiles)", "/api/Motion/GetMotionDevices")
                        .Link("Get current motion device (info & profiles)", "/api/Motion/GetMotionDevice")
                        .Link("Get specific motion device (info & profiles)", "/api/Motion/GetMotionDevice/{motionDeviceId}");

                foreach (var device in plugin.MotionPluginSettings.Devices)
                {
                    // One example entry is added for each configured motion device, pointing at
                    // its own GetMotionDevice URL.
                    index.Child(device.Name, $"/api/Motion/GetMotionDevice/{device.DeviceId}", $"Device ID: {device.DeviceId}");
                }

                index.Link("Get current device state (state & active profile)", "/api/Motion/CurrentDeviceState")
                     .Link("Get last pose", "/api/Motion/GetLastPose")
                     .Link("Get licences status", "/api/Motion/GetLicencesStatus")
                     .Section("Motion Control")
                        .Link("Enable motion", "/api/Motion/EnableMotion")
                        .Link("Disable motion", "/api/Motion/DisableMotion")
                        .Link("Toggle suspend motion", "/api/Motion/ToggleSuspendMotion")
                        .Link("Enable suspend motion", "/api/Motion/EnableSuspendMotion")
                        .Link("Disable suspend motion", "/api/Motion/DisableSuspendMotion")
                        .Link("Enable force unpark", "/api/Motion/EnableForceUnpark")
                        .Link("Disable force unpark", "/api/Motion/DisableForceUnpark")
                        .Link("Calibrate physical MC sensor", "/api/Motion/CalibrateSensor")
                     .Section("Motion profiles Control")
                        .Link("Activate profile (Current device)", "/api/Motion/ActivateProfile/{profileId}");

                foreach (var profile in plugin.MotionPluginSettings.CurrentDevice.AvailableProfiles)
                {
                    // Activation examples list only profiles of the current device, because
                    // ActivateProfile searches only that device.
                    index.Child(profile.Name, $"/api/Motion/ActivateProfile/{profile.ProfileId}");
                }

                index.Link("Profile details (Current device/active profile)", "/api/Motion/ProfileDetails");

                index.Section("Profile tuning")
                     .Link("Set current profile gain", "/api/Motion/SetCurrentProfileGain/{GainType}/{Value}");
                index.Child("Example: Set 50% MotionGlobal gain", "/api/Motion/SetCurrentProfileGain/MotionGlobal/50");
                index.Child("Example: Set 50% Haptic gain", "/api/Motion/SetCurrentProfileGain/Haptic/50");
                index.Child("Example: Set 50% BeltTensioner gain", "/api/Motion/SetCurrentProfileGain/BeltTensioner/50");
                index.Link("Set current profile global smoothing", "/api/Motion/SetCurrentProfileGlobalSmoothing/{Value}");
                index.Child("Example: Set 50% global smoothing", "/api/Motion/SetCurrentProfileGlobalSmoothing/50");

                var profile1 = plugin.MotionPluginSettings?.CurrentDevice?.CurrentProfile;
                if (profile1 != null)
                {
                    // The first effect available on the current platform serves as the sample
                    // effect. The check below guards the section, so effect is never null inside
                    // it.
                    var effect = profile1.Effects.FirstOrDefault(i => i.IsAvailableOnCurrentPlatform);
                    if (profile1.Effects.Any(i => i.IsAvailableOnCurrentPlatform))
                    {
                        index.Section("Effect Control (Current profile)")
                             .Link("Set effect gain", "/api/Motion/SetEffectGain/{EffectInstanceId}/{Value}");
                        index.Child("Example: Set 50% gain on " + effect.DisplayName, $"/api/Motion/SetEffectGain/{effect.EffectInstanceId}/50");
                        index.Link("Set effect smoothing", "/api/Motion/SetEffectSmoothing/{EffectInstanceId}/{Value}");
                        index.Child("Example: Set 50% smoothing on " + effect.DisplayName, $"/api/Motion/SetEffectSmoothing/{effect.EffectInstanceId}/50");
                        index.Link("Enable/disable effect", "/api/Motion/SetEffectEnabled/{EffectInstanceId}/{IsEnabled}");
                        index.Child("Example: Enable " + effect.DisplayName, $"/api/Motion/SetEffectEnabled/{effect.EffectInstanceId}/true");
                        index.Link("Isolate/unisolate effect", "/api/Motion/SetEffectIsolated/{EffectInstanceId}/{IsIsolated}");
                        index.Child("Example: Isolate " + effect.DisplayName, $"/api/Motion/SetEffectIsolated/{effect.EffectInstanceId}/true");

                        index.Section("Collections gain control (Current profile)");
                        index.Link("Set collection gain", "/api/Motion/SetCollectionGain/{CollectionId}/{Gain}");

                        // Each collection of the active profile gets a ready-made 50% example
                        // link.
                        foreach (var collection in profile1.GroupsCollectionsAll)
                        {
                            index.Child($"Example: set {collection.CollectionTitle} to 50%", $"/api/Motion/SetCollectionGain/{collection.CollectionId}/50");
                        }
                    }
                }

                // The Devices section is added only when the DevicesPlugin is loaded. The same
                // device list is walked three times, so each endpoint gets its own group of
                // examples.
                if (devicesPlugin != null)
                {
                    index.Section("Devices")
                         .Link("List devices", "/api/Devices/List")
                         .Link("Devices details", "/api/Devices/Details/{DeviceId}");

                    foreach (var device in devicesPlugin.DevicesPluginSettings.Devices)
                    {
                        index.Child(device.MainDisplayName, $"/api/Devices/Details/{device.InstanceId}");
                    }

                    index.Link("Enable device", "/api/Devices/EnableDevice/{DeviceId}");

                    foreach (var device in devicesPlugin.DevicesPluginSettings.Devices)
                    {
                        index.Child("Enable " + device.MainDisplayName, $"/api/Devices/EnableDevice/{device.InstanceId}");
                    }

                    index.Link("Disable device", "/api/Devices/DisableDevice/{DeviceId}");

                    foreach (var device in devicesPlugin.DevicesPluginSettings.Devices)
                    {
                        index.Child("Disable " + device.MainDisplayName, $"/api/Devices/DisableDevice/{device.InstanceId}");
                    }
                }

                // The page is returned as text/html rather than through the JSON helper.
                return Content(index.Build(), "text/html");
            });
        }

        [HttpGet("/api/Motion/Icon")]
        public ActionResult Icon(string icon)
        {
            if (string.IsNullOrEmpty(icon))
                return BadRequest();

            try
            {
                // The query value is turned into a relative resource path by
                // SimpleIconEncryptor.Decrypt, and any failure there falls into the catch below
                // and returns 400.
                string relativePath = SimpleIconEncryptor.Decrypt(icon);

                var resourceName = "pack://application:,,," + relativePath;
                var info = Application.GetResourceStream(new Uri(resourceName, UriKind.Absolute));

                if (info == null)
                    return NotFound();

                // The resource is copied into memory so that the bytes stay valid after both
                // streams are disposed when the method returns.
                using var stream = info.Stream;
                using var memoryStream = new System.IO.MemoryStream();
                stream.CopyTo(memoryStream);

                // The content type is always image/png, whatever format the resource has.
                return File(memoryStream.ToArray(), "image/png");
            }
            catch
            {
                return BadRequest();
            }
        }

        #endregion Functions
    }
}
