/*
 * Exposes the SimHub motion plugin over HTTP. It returns device, profile and pose state as JSON,
 * drives the current motion device (enable, suspend, hop-in, force unpark, calibration), tunes
 * gains and smoothing on the active profile, its effects and its collections, and pushes change
 * notifications over a WebSocket or Server-Sent Events. Most actions run inside WithMotion, which
 * answers 404 when the plugin is not loaded; WithEffect and WithCollection add a lookup in the
 * current profile on top of it. Nearly every action reads MotionPluginSettings.CurrentDevice at
 * request time, so it acts on whichever device is current at that moment. Command actions reply
 * with the JSON string "ok" or "ko".
 */
using Markdig;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json;
using SimHub.Plugins.Motion;
using SimHub.Plugins.Motion.Contracts;
using SimHub.Plugins.Motion.Geometry;
using SimHub.Plugins.Motion.Models;
using SimHub.Plugins.Motion.Outputs;
using SimHub.Plugins.Motion.UI;
using SimHub.Plugins.Motion.UI.VehicleViews;
using SimHub.Plugins.OutputPlugins.Dash.GLCDTemplating;
using Simhub.Plugins.Motion.Settings;
using Settings = Simhub.Plugins.Motion.Settings;
using System;
using System.IO;
using System.Linq;
using System.Net.WebSockets;
using System.Threading.Tasks;
using System.Windows;
using TaltaZa.Extensions;

namespace SimHub.Plugins.Web.Controllers
{
    /// <summary>
    /// Every action first passes through the MotionApiLogFilter service filter, which is resolved
    /// from dependency injection, and through the MotionApiEnabled attribute.
    /// </summary>
    [ServiceFilter(typeof(MotionApiLogFilter))]
    [MotionApiEnabled]
    public class MotionController : Controller
    {
        /// <summary>
        /// Like most actions here, this one answers both GET and POST on the same route, so a plain
        /// browser link can call it.
        /// </summary>
        [HttpGet][HttpPost]
        [Route("/api/Motion/GetMotionDevice/{DeviceId?}")]
        public ActionResult GetMotionDevice([FromRoute(Name = "DeviceId")] string motionDeviceId)
        {
            return WithMotion(plugin =>
            {
                // An omitted or empty route id selects the current device. Any other id is
                // compared as a string with == against DeviceId.ToString(), so the match is exact
                // and case-sensitive.
                var device = string.IsNullOrEmpty(motionDeviceId)
                                ? plugin.MotionPluginSettings.CurrentDevice
                                :
                                plugin.MotionPluginSettings.Devices.FirstOrDefault(i => i.DeviceId.ToString() == motionDeviceId);

                // This covers both an id that matched no device and a current device that is null.
                // Either way the caller gets 404 rather than an empty JSON body.
                if (device is null)
                {
                    return NotFound();
                }

                // The device is wrapped in ApiMotionProfileList before serialization, so only that
                // projection's shape reaches the client, not the settings object itself.
                return JsonNetResult(new ApiMotionProfileList(device));
            });
        }

        [HttpGet("/api/Motion/RealTimeWS")]
        public async Task Get(Guid? remoteConnectionID)
        {
            // Only a WebSocket upgrade request is served. Any other request ends with 400 and no
            // body.
            if (HttpContext.WebSockets.IsWebSocketRequest)
            {
                // The using declaration disposes the socket when the action returns, which happens
                // only after HandleAsync finishes. The socket therefore lives exactly as long as
                // the handler's session.
                using var webSocket = await HttpContext.WebSockets.AcceptWebSocketAsync();
                // The WebSocketHandler is taken from the request's service provider, so its
                // lifetime follows its dependency injection registration. The route parameter
                // remoteConnectionID is not passed to it.
                await HttpContext.RequestServices.GetRequiredService<WebSocketHandler>().HandleAsync(webSocket);
            }
            else
            {
                HttpContext.Response.StatusCode = StatusCodes.Status400BadRequest;
            }
        }

        /// <summary>
        /// Server-Sent Events (SSE) realtime motion updates
        /// Pushes device status and profile change notifications
        /// </summary>
        [HttpGet]
        [Route("/api/Motion/Realtime")]
        public async Task Realtime()
        {
            // Unlike the other actions, this one does not go through WithMotion. It uses the
            // plugin instance directly for the whole life of the stream.
            var plugin = PluginManager.Instance.GetPlugin<SimHub.Plugins.Motion.MotionPlugin>();
            // text/event-stream marks the response as an SSE stream. no-cache keeps intermediaries
            // from storing it, because the body is written incrementally and never completes
            // normally.
            Response.ContentType = "text/event-stream";
            Response.Headers.Add("Cache-Control", "no-cache");

            // Holds the device whose profile events are currently subscribed. The local functions
            // below capture it and update it when the current device changes, and the finally
            // block uses it to unsubscribe.
            Settings.MotionDevice? currentDevice = plugin.MotionPluginSettings.CurrentDevice;
            // A single-slot semaphore serializes every write to the response. Settings events can
            // fire on other threads while the heartbeat loop is writing, and without the lock two
            // SSE frames could interleave in the body.
            var writeLock = new System.Threading.SemaphoreSlim(1, 1);

            // WeakEventManager subscribes through weak references, so the long-lived settings
            // object does not by itself keep this request's closure alive. The subscription is
            // still removed explicitly in the finally block.
            WeakEventManager<Settings.MotionPluginSettings, EventArgs>.AddHandler(plugin.MotionPluginSettings, nameof(Settings.MotionPluginSettings.CurrentDeviceChanged), OnCurrentDeviceChanged);
            // Subscribes to the profile events of the device that is current when the stream
            // opens. The device-change handler calls the same routine again later to move the
            // subscriptions.
            ReAttachChangeEventsToCurrentDevice();

            // Writes one SSE frame under the lock. For example, "status-changed" produces the line
            // data: {"type":"status-changed"} followed by a blank line, which ends the event for
            // an EventSource client. The doubled braces in the interpolated string emit literal
            // braces.
            async Task SendEventAsync(string eventtype)
            {
                await writeLock.WaitAsync();
                try
                {
                    // After the client has gone, the frame is skipped rather than written, but the
                    // lock is still released in finally.
                    if (!HttpContext.RequestAborted.IsCancellationRequested)
                    {
                        await Response.WriteAsync($"data: {{\"type\":\"{eventtype}\"}}\n\n");
                        await Response.Body.FlushAsync();
                    }
                }
                catch (Exception)
                {
                    // connection closed or response no longer writable
                }
                finally
                {
                    // Releasing in finally lets a write that throws still free the slot. Without
                    // it, every later write would wait forever, heartbeat included.
                    writeLock.Release();
                }
            }

            // These are async void because they are event handlers. SendEventAsync catches every
            // exception, so a failed write does not escape into the code that raised the event.
            async void OnStatusChanged(object? sender, EventArgs e)
            {
                await SendEventAsync("status-changed");
            }

            async void OnProfilesListChanged(object? sender, EventArgs e)
            {
                await SendEventAsync("profiles-list-changed");
            }

            async void OnActiveProfileChanged(object? sender, EventArgs e)
            {
                await SendEventAsync("active-profile-changed");
            }

            // When the current device switches, the profile subscriptions move to the new device
            // first. Then all three notifications go out, because status, profile list and active
            // profile may all differ on another device. The order in which their writes win the
            // lock is not fixed by this code.
            void OnCurrentDeviceChanged(object? sender, EventArgs e)
            {
                ReAttachChangeEventsToCurrentDevice();
                OnStatusChanged(sender, e);
                OnProfilesListChanged(sender, e);
                OnActiveProfileChanged(sender, e);
            }

            // Detaches from the previously tracked device before attaching to the new one. On the
            // first call both are the same device, and removing first keeps it from ending up with
            // duplicate handlers.
            void ReAttachChangeEventsToCurrentDevice()
            {
                Settings.MotionDevice? newDevice = plugin.MotionPluginSettings.CurrentDevice;
                if (currentDevice is not null)
                {
                    WeakEventManager<Settings.MotionDevice, EventArgs>.RemoveHandler(currentDevice, nameof(Settings.MotionDevice.AvailableProfilesChanged), OnProfilesListChanged);
                    WeakEventManager<Settings.MotionDevice, EventArgs>.RemoveHandler(currentDevice, nameof(Settings.MotionDevice.CurrentProfileChanged), OnActiveProfileChanged);
                }

                if (newDevice is not null)
                {
                    WeakEventManager<Settings.MotionDevice, EventArgs>.AddHandler(newDevice, nameof(Settings.MotionDevice.AvailableProfilesChanged), OnProfilesListChanged);
                    WeakEventManager<Settings.MotionDevice, EventArgs>.AddHandler(newDevice, nameof(Settings.MotionDevice.CurrentProfileChanged), OnActiveProfileChanged);

                    // currentDevice is only replaced when a new device exists. When the current
                    // device becomes null, the old reference is kept, with its handlers already
                    // removed above.
                    currentDevice = newDevice;
                }
            }

            try
            {
                // The loop runs until the client disconnects. The events are pushed from the
                // handlers above, so this loop only keeps the connection alive and holds the
                // request open.
                while (!HttpContext.RequestAborted.IsCancellationRequested)
                {
                    // Heartbeat - from time to time send an empty comment lines as heartbeats
                    // this is needed to keep connection alive when CloudFlare and other reverse proxies are used
                    await Task.Delay(TimeSpan.FromSeconds(30), HttpContext.RequestAborted);
                    // Heartbeats take the same lock as event frames, so a heartbeat comment never
                    // lands inside a data frame.
                    await writeLock.WaitAsync();
                    try
                    {
                        // A line starting with a colon is an SSE comment, which EventSource
                        // clients ignore. It keeps traffic flowing without producing an event on
                        // the client.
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
                //task cancelled
            }
            finally
            {
                // Unsubscribes from the last tracked device and from the settings object on every
                // exit, whether by cancellation or by a write failure. This keeps a closed
                // connection from receiving further event callbacks.
                if (currentDevice is not null)
                {
                    WeakEventManager<Settings.MotionDevice, EventArgs>.RemoveHandler(currentDevice, nameof(Settings.MotionDevice.AvailableProfilesChanged), OnProfilesListChanged);
                    WeakEventManager<Settings.MotionDevice, EventArgs>.RemoveHandler(currentDevice, nameof(Settings.MotionDevice.CurrentProfileChanged), OnActiveProfileChanged);
                }

                WeakEventManager<Settings.MotionPluginSettings, EventArgs>.RemoveHandler(plugin.MotionPluginSettings, nameof(Settings.MotionPluginSettings.CurrentDeviceChanged), OnCurrentDeviceChanged);
            }
        }

        /// <summary>
        /// Serializes with Newtonsoft.Json, using Settings.IgnoreObsoleteContractResolver and
        /// indented output. GetLicencesStatus builds its result without this helper and passes null
        /// settings instead.
        /// </summary>
        private JsonNetResult JsonNetResult(object o)
        {

            return new JsonNetResult(o,
                new JsonSerializerSettings()
                {
                    ContractResolver = new Settings.IgnoreObsoleteContractResolver(),
                    Formatting = Formatting.Indented
                });
        }

        /// <summary>
        /// Shared entry point for most actions. It looks up the motion plugin, returns 404 when the
        /// plugin is not loaded, and otherwise hands the plugin to the delegate and returns
        /// whatever result the delegate builds.
        /// </summary>
        private ActionResult WithMotion(Func<MotionPlugin, ActionResult> a)
        {
            var plugin = PluginManager.Instance.GetPlugin<MotionPlugin>();

            if (plugin is null)
            {
                return NotFound();
            }

            return a(plugin);
        }


        [HttpGet]
        [HttpPost]
        [Route("/api/Motion/GetMotionDevices")]
        public ActionResult GetMotionDevices()
        {
            return WithMotion(plugin =>
                {
                    // Each device is projected into ApiMotionDevice lazily, during serialization.
                    // An empty device list serializes as an empty JSON array.
                    return JsonNetResult(plugin.MotionPluginSettings.Devices.Select(i => new ApiMotionDevice(i)));
                }
            );
        }

        /// <summary>
        /// The command actions below share one reply convention: a JSON string "ok" on success or
        /// "ko" when refused. Lookup failures produce 404 instead.
        /// </summary>
        [HttpGet]
        [HttpPost]
        [Route("/api/Motion/ToggleSuspendMotion")]
        public ActionResult ToggleSuspendMotion()
        {
            return WithMotion(plugin =>
                {
                    // A busy device refuses the change and returns "ko", leaving the suspend state
                    // as it was.
                    if (plugin.MotionPluginSettings.CurrentDevice.IsBusy)
                    {
                        return JsonNetResult("ko");
                    }

                    // The new value is the negation of the current IsSuspended read just before
                    // it, so two quick calls return the device to its starting state.
                    plugin.MotionPluginSettings.CurrentDevice.SetIsSuspended(!plugin.MotionPluginSettings.CurrentDevice.IsSuspended);

                    return JsonNetResult("ok");
                }
            );
        }

        [HttpGet]
        [HttpPost]
        [Route("/api/Motion/EnableSuspendMotion")]
        public ActionResult StartSuspendMotion()
        {
            return WithMotion(plugin =>
                {
                    if (plugin.MotionPluginSettings.CurrentDevice.IsBusy)
                    {
                        return JsonNetResult("ko");
                    }

                    // Unlike ToggleSuspendMotion, this assigns the property directly instead of
                    // calling SetIsSuspended. Calling it when the device is already suspended
                    // still answers "ok".
                    plugin.MotionPluginSettings.CurrentDevice.IsSuspended = true;
                    return JsonNetResult("ok");
                }
            );
        }

        [HttpGet]
        [HttpPost]
        [Route("/api/Motion/DisableSuspendMotion")]
        public ActionResult StopSuspendMotion()
        {
            return WithMotion(plugin =>
                {
                    if (plugin.MotionPluginSettings.CurrentDevice.IsBusy)
                    {
                        return JsonNetResult("ko");
                    }

                    plugin.MotionPluginSettings.CurrentDevice.IsSuspended = false;
                    return JsonNetResult("ok");
                }
            );
        }



        [HttpGet]
        [HttpPost]
        [Route("/api/Motion/EnableMotion")]
        public ActionResult EnableMotion()
        {
            return WithMotion(plugin =>
                {
                    // The busy check is the only guard before queuing. An already-enabled device
                    // is still queued for Enable.
                    if (plugin.MotionPluginSettings.CurrentDevice.IsBusy)
                    {
                        return JsonNetResult("ko");
                    }

                    // Enable is queued on the WPF application dispatcher and not awaited. The "ok"
                    // below therefore only means the request was queued, and an error raised by
                    // Enable does not reach this HTTP response.
                    Application.Current.Dispatcher.InvokeAsync(async () =>
                    {
                        await plugin.MotionPluginSettings.CurrentDevice.Enable();
                    });

                    return JsonNetResult("ok");
                }
            );
        }


        [HttpGet]
        [HttpPost]
        [Route("/api/Motion/CalibrateSensor")]
        public ActionResult CalibrateSensor()
        {
            return WithMotion(plugin =>
                {
                    // No busy check here. The result comes straight from TriggerCalibrateSensor:
                    // true maps to "ok" and false to "ko".
                    return plugin.MotionPluginSettings.CurrentDevice.TriggerCalibrateSensor()
                        ? JsonNetResult("ok")
                        : JsonNetResult("ko");
                }
            );
        }

        [HttpGet]
        [HttpPost]
        [Route("/api/Motion/DisableMotion")]
        public ActionResult DisableMotion()
        {
            return WithMotion(plugin =>
                {
                    if (plugin.MotionPluginSettings.CurrentDevice.IsBusy)
                    {
                        return JsonNetResult("ko");
                    }

                    // Disable is queued on the WPF dispatcher the same way as in EnableMotion, so
                    // "ok" is returned before the device has actually been disabled.
                    Application.Current.Dispatcher.InvokeAsync(async () =>
                    {
                        await plugin.MotionPluginSettings.CurrentDevice.Disable();
                    });


                    return JsonNetResult("ok");

                }
            );
        }


        [HttpGet]
        [HttpPost]
        [Route("/api/Motion/EnableForceUnpark")]
        public ActionResult EnableForceUnpark()
        {
            return WithMotion(plugin =>
                {
                    // Force unpark is guarded by IsEnabled rather than IsBusy. A disabled device
                    // answers "ko" and its ForceOnline flag is left unchanged.
                    if (!plugin.MotionPluginSettings.CurrentDevice.IsEnabled)
                    {
                        return JsonNetResult("ko");
                    }

                    // ForceOnline is the device property that this endpoint pair toggles.
                    // DisableForceUnpark clears it under the same IsEnabled guard.
                    plugin.MotionPluginSettings.CurrentDevice.ForceOnline = true;

                    return JsonNetResult("ok");

                }
            );
        }

        [HttpGet]
        [HttpPost]
        [Route("/api/Motion/DisableForceUnpark")]
        public ActionResult DisableForceUnpark()
        {
            return WithMotion(plugin =>
                {
                    if (!plugin.MotionPluginSettings.CurrentDevice.IsEnabled)
                    {
                        return JsonNetResult("ko");
                    }

                    plugin.MotionPluginSettings.CurrentDevice.ForceOnline = false;

                    return JsonNetResult("ok");

                }
            );
        }


        [HttpGet]
        [HttpPost]
        [Route("/api/Motion/EnableHopIn")]
        public ActionResult EnableHopIn()
        {
            return WithMotion(plugin =>
                {

                    var device = plugin.MotionPluginSettings.CurrentDevice;

                    // While the device is busy, the request is refused even when hop-in is already
                    // active.
                    if (device.IsBusy)
                    {
                        return JsonNetResult("ko");
                    }



                    // When hop-in is already active, ActivateHopIn is not called again and the
                    // reply is "ok". This makes repeated calls harmless.
                    if (device.HopInActive == false)
                    {
                        if (!device.ActivateHopIn())
                        {
                            return JsonNetResult("ko");
                        }
                    }

                    return JsonNetResult("ok");

                }
            );
        }

        [HttpGet]
        [HttpPost]
        [Route("/api/Motion/DisableHopIn")]
        public ActionResult DisableHopIn()
        {
            return WithMotion(plugin =>
                {
                    // Deactivation has no busy or state check, and the reply is always "ok".
                    plugin.MotionPluginSettings.CurrentDevice.DeactivateHopIn();
                    return JsonNetResult("ok");
                }
            );
        }



        [HttpGet]
        [HttpPost]
        [Route("/api/Motion/ToggleHopIn")]
        public ActionResult ToggleHopIn()
        {
            return WithMotion(plugin =>
                {

                    var device = plugin.MotionPluginSettings.CurrentDevice;

                    if (device.IsBusy)
                    {
                        return JsonNetResult("ko");
                    }

                    // An active hop-in is deactivated unconditionally. Otherwise the reply
                    // reflects whether ActivateHopIn succeeded.
                    if (device.HopInActive)
                    {
                        device.DeactivateHopIn();
                        return JsonNetResult("ok");
                    }

                    return JsonNetResult(device.ActivateHopIn() ? "ok" : "ko");

                }
            );
        }


        [HttpGet]
        [HttpPost]
        [Route("/api/Motion/CurrentDeviceState")]
        public ActionResult CurrentDeviceState()
        {
            return WithMotion(plugin =>
                {
                    // The current device is wrapped in ApiDeviceState, and that projection alone
                    // determines the fields the client receives.
                    return JsonNetResult(new ApiDeviceState(plugin.MotionPluginSettings.CurrentDevice));
                }
            );
        }


        [HttpGet]
        [HttpPost]
        [Route("/api/Motion/GetLastPose")]
        public ActionResult GetLastPose(bool display = false)
        {
            return WithMotion(plugin =>
                {
                    var device = plugin.MotionPluginSettings.CurrentDevice;
                    // gr is the UI copy of the last geometry result and may be null. Every read
                    // below goes through ?. and ??, so a device that has produced no pose yet
                    // still serializes, with nulls and zeros.
                    var gr = device.LastGeometryResultUI;

                    // The default, compact reply carries only Axis and MotionState. Axis keys are
                    // turned into strings so the dictionary serializes as a JSON object keyed by
                    // axis name.
                    if (!display)
                    {
                        return JsonNetResult(new
                        {
                            Axis = gr?.Axis?.ToDictionary(i => i.Key.ToString(), i => i.Value),
                            MotionState = gr?.MotionState,
                        });
                    }

                    // The display variant also reads the composite result. Its primary and
                    // secondary results feed the belt percentages, the per-axis value lists and
                    // MotionState3, while most other fields still come from gr.
                    var compositeGeometryResult = device.LastCompositeGeometryResultUI;
                    var primaryResult = compositeGeometryResult?.PrimaryGeometryResult;
                    var secondaryResult = compositeGeometryResult?.SecondaryGeometryResult;

                    // With Showflight set, the image names gain a Flight prefix.
                    // VehicleView("Rear") then builds
                    // /SimHub.Plugins;component/Resources/CarViews/FlightRear.png, otherwise
                    // CarViews/Rear.png, and passes that path to GetPreviewIconUrl.
                    string vehicleImagePrefix = VehicleViewSettings.Instance.Showflight ? "Flight" : string.Empty;
                    string VehicleView(string view)
                        => SimpleIconEncryptor.GetPreviewIconUrl($"/SimHub.Plugins;component/Resources/CarViews/{vehicleImagePrefix}{view}.png");
                    // Axis accessors are read from gr.MotionState into a dictionary with string
                    // keys. The result stays null when there is no motion state, which also skips
                    // the extra entries below.
                    var axis = gr?.MotionState is null
                        ? null
                        : MotionAxisAccessors.GetAllAxisDelegate(gr.MotionState).ToDictionary(i => i.Key.ToString(), i => i.Value);

                    if (axis is not null)
                    {
                        // The extra surge entries sum the top and floor compensation values. For
                        // example, a top value of 3 and a floor value of -1 give ExtraSurgeMm = 2.
                        // The secondary pair is summed the same way.
                        axis["ExtraSurgeMm"] = gr.MotionCompensationTopSurgeAxis + gr.MotionCompensationFloorSurgeAxis;
                        axis["ExtraSurgeSecondaryMm"] = gr.MotionCompensationTopSurgeSecondaryAxis + gr.MotionCompensationFloorSurgeSecondaryAxis;
                        axis["ExtraTLDegrees"] = gr.MotionCompensationTLYaw;
                    }

                    // Numeric fields default to 0 and list fields to null when their source is
                    // missing. The available-axis lists are read from GeometryAggregator without a
                    // null guard, for the Primary and Secondary targets.
                    return JsonNetResult(new
                    {
                        Axis = gr?.Axis?.ToDictionary(i => i.Key.ToString(), i => i.Value),
                        MotionState = gr?.MotionState,
                        MotionState2 = axis,
                        MotionState3 = secondaryResult?.MotionState,
                        OverflowPercent = gr?.PrimaryOverflowPercent ?? 0d,
                        PitchOverflowPercent = gr?.PitchOverflowPercent ?? 0d,
                        RollOverflowPercent = gr?.RollOverflowPercent ?? 0d,
                        AngularSpikeDurationSeconds = gr?.AngularSpikeLimiterTime ?? 0d,
                        StrokeSpikeDurationSeconds = gr?.StrokeSpikeLimiterTime ?? 0d,
                        TurnLeftYawDegPerSec = gr?.MotionCompensationTLYaw ?? 0d,
                        TurnLeftSwayMMPerSec = gr?.MotionCompensationTLSway ?? 0d,
                        ExtraBeltLeftPercent = primaryResult?.MotionState?.ExtraBeltTensionerLeftPercent ?? 0d,
                        ExtraBeltRightPercent = primaryResult?.MotionState?.ExtraBeltTensionerRightPercent ?? 0d,
                        ExtraBeltCenterPercent = primaryResult?.MotionState?.ExtraBeltTensionerCenterPercent ?? 0d,
                        MotionAxisValue = primaryResult?.PrimaryAxisStates?.Select(i => new { DisplayName = i.DisplayName, Value = i.ValuePercent }).ToList(),
                        MotionAxisValue2 = secondaryResult?.PrimaryAxisStates?.Select(i => new { DisplayName = i.DisplayName, Value = i.ValuePercent }).ToList(),
                        BeltStates = gr?.BeltAxisStates?.Select(i => new { DisplayName = i.DisplayName, Value = i.ValuePercent }).ToList(),
                        PrimaryAvailableAxis = device.GeometryAggregator.GetInputMotionAxis(MotionTarget.Primary).Select(i => i.ToString()).ToList(),
                        SecondaryAvailableAxis = device.GeometryAggregator.GetInputMotionAxis(MotionTarget.Secondary).Select(i => i.ToString()).ToList(),
                        VehicleViewImage = new
                        {
                            Rear = VehicleView("Rear"),
                            Side = VehicleView("Side"),
                            Top = VehicleView("Top"),
                        }
                    });
                }
            );
        }

        [HttpGet]
        [HttpPost]
        [Route("/api/Motion/ResetPositionCounters")]
        public ActionResult ResetPositionCounters()
        {
            return WithMotion(plugin =>
                {
                    var device = plugin.MotionPluginSettings.CurrentDevice;
                    // Only the aggregator's overflow hit counters are reset. Pose, profile and
                    // device state are left untouched.
                    device.GeometryAggregator.ResetOverflowHitCounters();

                    return JsonNetResult("ok");
                }
            );
        }

        [HttpGet]
        [HttpPost]
        [Route("/api/Motion/ActivateProfile/{profileId}")]
        public ActionResult ActivateProfile(string profileId)
        {
            return WithMotion(plugin =>
                {
                    var device = plugin.MotionPluginSettings.CurrentDevice;

                    // Profiles are searched only on the current device, matching
                    // ProfileId.ToString() exactly against the route value. A profile belonging to
                    // another device returns 404.
                    var profile = plugin.MotionPluginSettings.CurrentDevice.AvailableProfiles.FirstOrDefault(i => i.ProfileId.ToString() == profileId);

                    if (profile is null)
                    {
                        return NotFound();
                    }

                    // Activation is a plain assignment of CurrentProfile on the current device,
                    // after which the reply is "ok".
                    plugin.MotionPluginSettings.CurrentDevice.CurrentProfile = profile;
                    return JsonNetResult("ok");
                }
            );
        }

        [HttpGet]
        [HttpPost]
        [Route("/api/Motion/ActivatePreset/{presetCode}")]
        public ActionResult ActivatePreset(string presetCode)
        {
            return WithMotion(plugin =>
            {
                var profile = plugin.MotionPluginSettings.CurrentDevice?.CurrentProfile;

                // A missing profile and a profile with no presets both yield 404, before the
                // preset code is even looked at.
                if (profile is null || !profile.ProfilePresets.Any())
                {
                    return NotFound();
                }

                // The code "default", compared case-insensitively, stands for the preset whose
                // Code is null. For example, "DEFAULT" searches for Code == null, while "Rain"
                // must match a Code exactly. ApiIndex emits "default" for null codes, so its links
                // round-trip through this mapping.
                var requestedCode = string.Equals(presetCode, "default", StringComparison.OrdinalIgnoreCase) ? null : presetCode;
                // Only VisiblePresets are searched, so a preset that exists in ProfilePresets but
                // is not visible answers 404.
                var preset = profile.VisiblePresets.FirstOrDefault(i => i.Code == requestedCode);

                if (preset is null)
                {
                    return NotFound();
                }

                profile.ActivePreset = preset;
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
                    // The profile is reached through null-conditional access. A missing current
                    // device or a device without an active profile both end in 404.
                    var profile = plugin.MotionPluginSettings?.CurrentDevice?.CurrentProfile;

                    if (profile is null)
                    {
                        return NotFound();
                    }

                    return JsonNetResult(new ApiMotionProfileDetails(profile));
                }
            );
        }

        [HttpGet]
        [HttpPost]
        [Route("/api/Motion/GetLicencesStatus")]
        public ActionResult GetLicencesStatus(string formula, Interpreter interpreter)
        {
            // This action does not use WithMotion, so it answers even when the motion plugin is
            // not loaded. The formula and interpreter parameters are not used in building the
            // reply.
            return new JsonNetResult(new
            {
                PlatformLicenceState = PluginManager.Instance.IsSimHubLicenceValid,
                MotionLicenceState = PluginManager.Instance.IsSimHubMotionLicenceInstalled,
                ForceFeedbackLicenceState = PluginManager.Instance.IsSimHubMotionLicenceValid
            }, null);
        }

        [HttpGet]
        [HttpPost]
        [Route("/api/Motion/SetCurrentProfileGain/{GainType}/{Value}")]
        public ActionResult SetGain(string gainType, double value)
        {
            return WithMotion(plugin =>
            {
                var profile = plugin.MotionPluginSettings.CurrentDevice?.CurrentProfile;

                if (profile is null)
                {
                    return NotFound();
                }

                // The value is clamped to the range 0 to 100 before the gain type is checked. For
                // example, 150 becomes 100 and -5 becomes 0.
                value = Math.Max(0, Math.Min(100, value));
                // The gain type is passed through TrimEnd with "Gain" (OrdinalIgnoreCase), and the
                // result is parsed case-insensitively as a MotionCategory. Index examples such as
                // MotionGlobal, Haptic and BeltTensioner are bare category names.
                string adjustedGainType = gainType.TrimEnd("Gain", StringComparison.OrdinalIgnoreCase);
                if (!Enum.TryParse<MotionCategory>(adjustedGainType, ignoreCase: true, out var effectCategory))
                {
                    // An unknown gain type is reported in a JSON message with a success status,
                    // not with 404 or 400. Callers have to inspect the body to detect the failure.
                    return JsonNetResult(new
                    {
                        message = $"Unknown gain type '{gainType}'",
                    });
                }

                // Only the Primary target's gain for the category is changed. It is stored rounded
                // with Math.Round's default midpoint rule, so 42.6 becomes 43 and 42.5 becomes 42.
                profile.ProfileSettings.GetGain(effectCategory, MotionTarget.Primary).Gain = Math.Round(value);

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

                if (profile is null)
                {
                    return NotFound();
                }

                // Global smoothing follows the same steps as the profile gain: clamp to the range
                // 0 to 100, then round.
                value = Math.Max(0, Math.Min(100, value));
                profile.ProfileSettings.GlobalSmoothing = Math.Round(value);

                return JsonNetResult("ok");
            });
        }

        /// <summary>
        /// Resolves an effect in the current profile by matching EffectInstanceId.ToString()
        /// against the route value. No profile gives 404, while an unknown effect gives a JSON
        /// message with a success status. Only a found effect reaches the delegate.
        /// </summary>
        private ActionResult WithEffect(string effectId, Func<IMotionEffect, ActionResult> action)
        {
            return WithMotion(plugin =>
            {
                var profile = plugin.MotionPluginSettings.CurrentDevice?.CurrentProfile;

                if (profile is null)
                {
                    return NotFound();
                }

                var effect = profile.Effects.FirstOrDefault(e => e.EffectInstanceId.ToString() == effectId);
                if (effect is null)
                {
                    return JsonNetResult(new
                    {
                        message = $"Effect '{effectId}' not found",
                    });
                }

                return action(effect);
            });
        }

        /// <summary>
        /// Works like WithEffect but searches GroupsCollectionsAll by CollectionId. The same
        /// responses apply: 404 when there is no profile, and a JSON message when no collection
        /// matches.
        /// </summary>
        private ActionResult WithCollection(string collectionId, Func<MotionEffectFilteredCollection, ActionResult> action)
        {
            return WithMotion(plugin =>
            {
                var profile = plugin.MotionPluginSettings.CurrentDevice?.CurrentProfile;

                if (profile is null)
                {
                    return NotFound();
                }

                var collection = profile.GroupsCollectionsAll.FirstOrDefault(e => e.CollectionId.ToString() == collectionId);
                if (collection is null)
                {
                    return JsonNetResult(new
                    {
                        message = $"Collection '{collectionId}' not found",
                    });
                }

                return action(collection);
            });
        }

        [HttpGet]
        [HttpPost]
        [Route("/api/Motion/SetEffectGain/{EffectId}/{Value}")]
        public ActionResult SetEffectGain(string effectId, double value)
        {
            // The effect gain is clamped before the lookup but, unlike the profile gain, it is not
            // rounded, so 37.5 is stored as 37.5.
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
                // Smoothing is written only when the effect's settings implement
                // ISmoothingEffectSettings. Other effects answer with a message and keep their
                // settings unchanged.
                if (effect.SettingsBase is ISmoothingEffectSettings smoothingSettings)
                {
                    smoothingSettings.Smoothing = value;
                    return JsonNetResult("ok");
                }

                return JsonNetResult(new
                {
                    message = $"Effect '{effectId}' does not support smoothing",
                });
            });
        }

        [HttpGet]
        [HttpPost]
        [Route("/api/Motion/SetEffectEnabled/{EffectId}/{IsEnabled}")]
        public ActionResult SetEffectEnabled(string effectId, bool isEnabled)
        {
            return WithEffect(effectId, effect =>
            {
                // isEnabled is bound from the route segment, so the URL carries true or false.
                effect.SettingsBase.IsEnabled = isEnabled;
                return JsonNetResult("ok");
            });
        }

        [HttpGet]
        [HttpPost]
        [Route("/api/Motion/SetEffectPresetOverride/{EffectId}/{Override}")]
        public ActionResult SetEffectPresetOverride(string effectId, bool @override)
        {
            return WithEffect(effectId, effect =>
            {
                // Effects that cannot override preset settings are refused with a message and left
                // unchanged, whatever value was requested.
                if (!effect.CanOverridePresetSettings)
                {
                    return JsonNetResult(new
                    {
                        message = $"Effect '{effectId}' cannot override settings for the active preset",
                    });
                }

                effect.OverridePresetSettings = @override;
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
                // Isolation is set per effect. DisableAllEffectIsolations clears it across the
                // profile through UnfocusAllEffects.
                effect.SettingsBase.IsIsolated = isIsolated;
                return JsonNetResult("ok");
            });
        }

        [HttpGet]
        [HttpPost]
        [Route("/api/Motion/DisableAllEffectIsolations")]
        public ActionResult DisableAllEffectIsolations()
        {
            return WithMotion(plugin =>
            {
                var profile = plugin.MotionPluginSettings.CurrentDevice?.CurrentProfile;

                if (profile is null)
                {
                    return NotFound();
                }

                profile.UnfocusAllEffects();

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
                // The collection gain is bounded to 0 to 100 through Clamp and is not rounded.
                collection.Gain.Gain = gain.Clamp(0, 100);

                return JsonNetResult("ok");
            });
        }

        [HttpGet]
        [Route("/api/Motion/ApiIndex")]
        public ActionResult ApiIndex()
        {
            // Builds an HTML page of this API with static links, then adds children generated from
            // live state. These are devices, the current device's profiles, the visible presets,
            // examples based on the first effect available on the current platform, the profile's
            // collections, and, when its plugin is loaded, the devices endpoints.
            return WithMotion(plugin =>
            {
                // The devices plugin is optional. When it is null, the Devices section is simply
                // omitted.
                var devicesPlugin = PluginManager.Instance.GetPlugin<SimHub.Plugins.Devices.DevicesPlugin>();

                var b = ApiIndexBuilder.Create("SimHub Motion API")

                    .Section("Static Endpoints")
                    .Link("Get all motion devices (info & profiles)", "/api/Motion/GetMotionDevices")
                    .Link("Get current motion device (info & profiles)", "/api/Motion/GetMotionDevice")
                    .Link("Get specific motion device (info & profiles)", "/api/Motion/GetMotionDevice/{motionDeviceId}");

                foreach (var motionDevice in plugin.MotionPluginSettings.Devices)
                {
                    // Each device gets a direct link built from its DeviceId, matching the string
                    // form that GetMotionDevice compares.
                    b.Child(motionDevice.Name, $"/api/Motion/GetMotionDevice/{motionDevice.DeviceId}", $"Device ID: {motionDevice.DeviceId}");
                }

                b.Link("Get current device state (state & active profile)", "/api/Motion/CurrentDeviceState")
                .Link("Get last pose", "/api/Motion/GetLastPose")
                .Link("Get last pose with display details", "/api/Motion/GetLastPose?display=true")
                .Link("Reset motion position counters", "/api/Motion/ResetPositionCounters")
                .Link("Get licences status", "/api/Motion/GetLicencesStatus")

                .Section("Motion Control")
                .Link("Enable motion", "/api/Motion/EnableMotion")
                .Link("Disable motion", "/api/Motion/DisableMotion")
                .Link("Toggle suspend motion", "/api/Motion/ToggleSuspendMotion")
                .Link("Enable suspend motion", "/api/Motion/EnableSuspendMotion")
                .Link("Disable suspend motion", "/api/Motion/DisableSuspendMotion")
                .Link("Enable force unpark", "/api/Motion/EnableForceUnpark")
                .Link("Disable force unpark", "/api/Motion/DisableForceUnpark")
                .Link("Enable Hop-in position", "/api/Motion/EnableHopIn")
                .Link("Disable Hop-in position", "/api/Motion/DisableHopIn")
                .Link("Toggle Hop-in position", "/api/Motion/ToggleHopIn")
                .Link("Calibrate physical MC sensor", "/api/Motion/CalibrateSensor")

                .Section("Motion profiles Control")
                .Link("Activate profile (Current device)", "/api/Motion/ActivateProfile/{profileId}");

                // Profile children come from the current device only, with the same ProfileId
                // string that ActivateProfile matches.
                foreach (var motionProfile in plugin.MotionPluginSettings.CurrentDevice.AvailableProfiles)
                {
                    b.Child(motionProfile.Name, $"/api/Motion/ActivateProfile/{motionProfile.ProfileId}");
                }

                b.Link("Profile details (Current device/active profile)", "/api/Motion/ProfileDetails");

                var profile = plugin.MotionPluginSettings?.CurrentDevice?.CurrentProfile;

                b.Link("Activate preset (Current profile)", "/api/Motion/ActivatePreset/{presetCode}");

                // Preset children are listed only when the profile has presets. A null Code is
                // written as "default" so that ActivatePreset maps it back to null.
                if (profile is not null && profile.ProfilePresets.Any())
                {
                    foreach (var preset in profile.VisiblePresets)
                    {
                        b.Child(preset.Name, $"/api/Motion/ActivatePreset/{preset.Code ?? "default"}");
                    }
                }

                b.Section("Profile tuning")
                .Link("Set current profile gain", "/api/Motion/SetCurrentProfileGain/{GainType}/{Value}");

                b.Child("Example: Set 50% MotionGlobal gain", "/api/Motion/SetCurrentProfileGain/MotionGlobal/50");
                b.Child("Example: Set 50% Haptic gain", "/api/Motion/SetCurrentProfileGain/Haptic/50");
                b.Child("Example: Set 50% BeltTensioner gain", "/api/Motion/SetCurrentProfileGain/BeltTensioner/50");
                b.Link("Set current profile global smoothing", "/api/Motion/SetCurrentProfileGlobalSmoothing/{Value}");
                b.Child("Example: Set 50% global smoothing", "/api/Motion/SetCurrentProfileGlobalSmoothing/50");
                if (profile is not null)
                {
                    // The whole effect section, including the collections that follow, is emitted
                    // only when at least one effect is available on the current platform.
                    if (profile.Effects.Any(i => i.IsAvailableOnCurrentPlatform))
                    {
                        // The examples use the first available effect. The preset-override example
                        // instead uses the first effect that can also override presets, which may
                        // be a different effect or none at all.
                        var effect = profile.Effects.FirstOrDefault(i => i.IsAvailableOnCurrentPlatform);
                        b.Section("Effect Control (Current profile)")
                            .Link("Set effect gain", "/api/Motion/SetEffectGain/{EffectInstanceId}/{Value}");
                        b.Child($"Example: Set 50% gain on {effect!.DisplayName}", $"/api/Motion/SetEffectGain/{effect.EffectInstanceId}/50");
                        b.Link("Set effect smoothing", "/api/Motion/SetEffectSmoothing/{EffectInstanceId}/{Value}");
                        b.Child($"Example: Set 50% smoothing on {effect!.DisplayName}", $"/api/Motion/SetEffectSmoothing/{effect.EffectInstanceId}/50");
                        b.Link("Enable/disable effect", "/api/Motion/SetEffectEnabled/{EffectInstanceId}/{IsEnabled}");
                        b.Child($"Example: Enable {effect!.DisplayName}", $"/api/Motion/SetEffectEnabled/{effect.EffectInstanceId}/true");
                        b.Link("Enable/disable effect preset override", "/api/Motion/SetEffectPresetOverride/{EffectInstanceId}/{Override}");

                        var presetEffect = profile.Effects.FirstOrDefault(i => i.IsAvailableOnCurrentPlatform && i.CanOverridePresetSettings);
                        if (presetEffect is not null)
                        {
                            b.Child($"Example: Override {presetEffect.DisplayName} for the active preset", $"/api/Motion/SetEffectPresetOverride/{presetEffect.EffectInstanceId}/true");
                        }

                        b.Link("Isolate/unisolate effect", "/api/Motion/SetEffectIsolated/{EffectInstanceId}/{IsIsolated}");
                        b.Child($"Example: Isolate {effect!.DisplayName}", $"/api/Motion/SetEffectIsolated/{effect.EffectInstanceId}/true");
                        b.Link("Disable all effect isolations", "/api/Motion/DisableAllEffectIsolations");

                        b.Section("Collections gain control (Current profile)");
                        b.Link("Set collection gain", "/api/Motion/SetCollectionGain/{CollectionId}/{Gain}");

                        // One example link per collection, each using the same CollectionId that
                        // WithCollection matches.
                        foreach (var group in profile.GroupsCollectionsAll)
                        {
                            b.Child($"Example: set {group.CollectionTitle} to 50%", $"/api/Motion/SetCollectionGain/{group.CollectionId}/50");
                        }
                    }

                }

                if (devicesPlugin is not null)
                {

                    b.Section("Devices");
                    b.Link("List devices", "/api/Devices/List").Link("Devices details", "/api/Devices/Details/{DeviceId}");

                    // The devices plugin's list is walked three times, so each device appears
                    // under details, enable and disable in that order.
                    foreach (var device in devicesPlugin.DevicesPluginSettings.Devices)
                    {
                        b.Child(device.MainDisplayName, $"/api/Devices/Details/{device.InstanceId}");
                    }

                    b.Link("Enable device", "/api/Devices/EnableDevice/{DeviceId}");

                    foreach (var device in devicesPlugin.DevicesPluginSettings.Devices)
                    {
                        b.Child($"Enable {device.MainDisplayName}", $"/api/Devices/EnableDevice/{device.InstanceId}");
                    }

                    b.Link("Disable device", "/api/Devices/DisableDevice/{DeviceId}");

                    foreach (var device in devicesPlugin.DevicesPluginSettings.Devices)
                    {
                        b.Child($"Disable {device.MainDisplayName}", $"/api/Devices/DisableDevice/{device.InstanceId}");
                    }
                }


                // The assembled index is returned as HTML rather than through JsonNetResult.
                return Content(b.Build(), "text/html");
            });
        }

        [HttpGet]
        [Route("/api/Motion/Icon")]
        public ActionResult Icon(string icon)
        {
            // An empty or missing icon parameter is rejected before any decryption is attempted.
            if (string.IsNullOrEmpty(icon))
            {
                return BadRequest();
            }

            // The icon value is decrypted with SimpleIconEncryptor and appended to the application
            // pack URI prefix, so the decrypted name must start with a slash, like the paths built
            // in GetLastPose. Any exception raised by decryption, URI construction or resource
            // lookup ends in 400.
            try
            {
                // Decrypt the icon name
                var iconName = SimpleIconEncryptor.Decrypt(icon);

                // Get the resource stream from the WPF project
                var resourceStream = Application.GetResourceStream(new Uri("pack://application:,,," + iconName, UriKind.Absolute));
                // A resource lookup that returns null gives 404.
                if (resourceStream is null)
                {
                    return NotFound();
                }

                // Copy to memory stream
                using (var stream = resourceStream.Stream)
                using (var memory = new MemoryStream())
                {
                    // The resource stream is copied into memory and returned as a byte array. Both
                    // streams are disposed when the using blocks exit.
                    stream.CopyTo(memory);
                    // The content type is always image/png, whatever resource the name resolves
                    // to.
                    return File(memory.ToArray(), "image/png");
                }
            }
            catch
            {
                return BadRequest();
            }
        }
    }
}
