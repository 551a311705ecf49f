/*
 * Bridges one WebSocket connection to the motion plugin: it pushes model change events to the
 * client as they happen and answers the client's requests. HandleAsync subscribes to settings,
 * device, profile and effect events, then loops receiving requests until the socket closes or the
 * API is turned off, and finally removes its subscriptions. Each request goes first to
 * HandleDirect, which answers the manual-position actions itself. Anything else goes to
 * InvokeControllerAction, which resolves a MotionController method by route and calls it by
 * reflection. Event pushes and responses can run concurrently, so both write paths share one send
 * lock.
 */
using System;
using System.Net.WebSockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Simhub.Plugins.Motion.Settings;
using SimHub.Plugins.Motion;
using SimHub.Plugins.Motion.Contracts;
using SimHub.Plugins.Motion.Models;
using Microsoft.Extensions.DependencyInjection;

namespace SimHub.Plugins.Web.Controllers
{
    // Simple protocol:
    // Request: { id, action, params }
    // Response: { id, data }
    public class WebSocketHandler
    {
        private readonly MotionWebSocketRouteRegistry _routes;
        private readonly IServiceProvider _services;
        /// <summary>
        /// Identifies this connection to the device's remote motion aggregator; ownership checks
        /// compare the aggregator's RemoteId against it.
        /// </summary>
        private string connId = Guid.NewGuid().ToString();
        /// <summary>
        /// Serializes every write to the socket, because event handlers and the request loop can
        /// send at the same time and a WebSocket accepts only one outstanding send.
        /// </summary>
        private readonly SemaphoreSlim _sendLock = new SemaphoreSlim(1, 1);
        public WebSocketHandler(IServiceProvider services)
        {
            _services = services;
            // route table over the MotionController type
            _routes = new MotionWebSocketRouteRegistry(typeof(MotionController).Assembly);
        }

        /// <summary>
        /// Assigned at the start of HandleAsync; HandleDirect reads it, so it can only run after
        /// HandleAsync has started.
        /// </summary>
        MotionPlugin plugin;

        private async Task SendJson(WebSocket socket, object payload)
        {
            var json = JsonConvert.SerializeObject(payload);
            var bytes = Encoding.UTF8.GetBytes(json);
            await _sendLock.WaitAsync();
            try
            {
                await socket.SendAsync(new ArraySegment<byte>(bytes), WebSocketMessageType.Text, true, CancellationToken.None);
            }
            finally
            {
                _sendLock.Release();
            }
        }

        public async Task HandleAsync(WebSocket socket)
        {
            plugin = PluginManager.Instance.GetPlugin<MotionPlugin>();
            // These two locals are captured by the local functions below and move as the device
            // and profile change, so each handler reports on whatever is attached at the time it
            // fires.
            var currentDevice = plugin.MotionPluginSettings.CurrentDevice;
            var currentProfile = plugin.MotionPluginSettings.CurrentDevice?.CurrentProfile;
            // Cancelled when the API is disabled; the token is passed to ReceiveAsync, so the
            // pending receive is aborted and control reaches the cleanup in finally.
            var cts = new CancellationTokenSource();
            var token = cts.Token;

            // Watches only these device properties, and any change to one of them pushes a status
            // event; AttachCurrentDevice moves this watcher from device to device.
            var devicePropertyWatcher = new PropertyWatcher<MotionDevice>(new[] { nameof(MotionDevice.IsEnabled), nameof(MotionDevice.IsSuspended), nameof(MotionDevice.IsSafetyStopped), nameof(MotionDevice.CurrentStateDisplay), nameof(MotionDevice.IsBusy) });
            var settingsPropertyWatcher = new PropertyWatcher<MotionPluginSettings>(new[] { nameof(MotionPluginSettings.ApiEnabled) });
            settingsPropertyWatcher.Attach(plugin.MotionPluginSettings);

            // Disabling the API closes every open connection through its own token.
            settingsPropertyWatcher.WatchedPropertyChanged += (s, e) =>
            {
                if (this.plugin.MotionPluginSettings.ApiEnabled == false)
                {
                    cts.Cancel();
                }
            };
            devicePropertyWatcher.WatchedPropertyChanged += (s, e) =>
            {
                MotionPluginSettings_StatusUpdated(s, e);
            };

            // A weak subscription, so the settings object does not keep this connection alive; it
            // is removed again in finally.
            System.Windows.WeakEventManager<MotionPluginSettings, EventArgs>.AddHandler(plugin.MotionPluginSettings, nameof(MotionPluginSettings.CurrentDeviceChanged), MotionPluginSettings_CurrentDeviceChanged);
            // Runs once before the loop so the initial device and profile are subscribed.
            AttachCurrentDevice();

            // Pushed events use the shape { type, data }, unlike responses, which carry the
            // request id. Send errors from a socket that closed after the state check are
            // swallowed, so they do not escape the async void handlers below.
            async Task SendEvent(string eventType, object payload = null)
            {
                if (socket.State != WebSocketState.Open) return;
                var msg = new { type = eventType, data = payload };
                try
                {
                    await SendJson(socket, msg);
                }
                catch (Exception ex) when (ex is WebSocketException || ex is ObjectDisposedException)
                {
                }
            }

            async void MotionPluginSettings_StatusUpdated(object s, EventArgs e)
            {
                // Built from the captured currentDevice, so it describes the device most recently
                // attached.
                await SendEvent("status-changed", new ApiDeviceState(currentDevice));
            }

            async void Device_AvailableProfilesChanged(object s, EventArgs e)
            {
                await SendEvent("profiles-list-changed", new ApiMotionProfileList(currentDevice));
            }

            async void CurrentProfile_OnGainValuesUpdated(object s, EventArgs e)
            {
                await SendEvent("active-profile-levels-changed", new ApiMotionProfileLevelDetails(currentDevice.CurrentProfile));
            }

            // On a device switch, subscriptions move to the new device first; then the status and
            // the profile list are both pushed, since both depend on the device.
            void MotionPluginSettings_CurrentDeviceChanged(object s, EventArgs e)
            {
                AttachCurrentDevice();
                MotionPluginSettings_StatusUpdated(s, e);
                Device_AvailableProfilesChanged(s, e);
            }

            // Moves the device subscriptions from the old device to the new one. currentDevice is
            // replaced only when newDevice is non-null.
            void AttachCurrentDevice()
            {
                var newDevice = this.plugin.MotionPluginSettings.CurrentDevice;
                if (currentDevice != null)
                {
                    System.Windows.WeakEventManager<MotionDevice, EventArgs>.RemoveHandler(currentDevice, nameof(MotionDevice.AvailableProfilesChanged), Device_AvailableProfilesChanged);
                    System.Windows.WeakEventManager<MotionDevice, EventArgs>.RemoveHandler(currentDevice, nameof(MotionDevice.CurrentProfileChanged), MotionPluginSettings_CurrentProfileChanged);
                    devicePropertyWatcher.Detach(currentDevice);
                }
                if (newDevice != null)
                {
                    System.Windows.WeakEventManager<MotionDevice, EventArgs>.AddHandler(newDevice, nameof(MotionDevice.AvailableProfilesChanged), Device_AvailableProfilesChanged);
                    System.Windows.WeakEventManager<MotionDevice, EventArgs>.AddHandler(newDevice, nameof(MotionDevice.CurrentProfileChanged), MotionPluginSettings_CurrentProfileChanged);
                    devicePropertyWatcher.Attach(newDevice);
                    currentDevice = newDevice;
                }

                // Profiles belong to the device, so the profile subscriptions are rebuilt on every
                // device change.
                AttachCurrentProfileHandlers();
            }

            // Subscribes to level updates on the current profile and to the settings events of
            // each of its effects, after unsubscribing from the previous profile.
            void AttachCurrentProfileHandlers()
            {
                // Detach previous
                if (currentProfile != null)
                {
                    System.Windows.WeakEventManager<ProfileSettings, EventArgs>.RemoveHandler(currentProfile.ProfileSettings, nameof(ProfileSettings.OnLevelsValuesUpdated), CurrentProfile_OnGainValuesUpdated);
                    foreach (var effect in currentProfile.Effects)
                    {
                        System.Windows.WeakEventManager<IMotionEffect, EventArgs>.RemoveHandler(effect, nameof(IMotionEffect.SettingsChanged), Effect_SettingsChanged);
                    }
                }

                // Read fresh from the settings rather than from currentDevice, to pick up the
                // profile the device holds at this moment.
                currentProfile = plugin.MotionPluginSettings.CurrentDevice?.CurrentProfile;

                if (currentProfile != null)
                {
                    System.Windows.WeakEventManager<ProfileSettings, EventArgs>.AddHandler(currentProfile.ProfileSettings, nameof(ProfileSettings.OnLevelsValuesUpdated), CurrentProfile_OnGainValuesUpdated);
                    foreach (var effect in currentProfile.Effects)
                    {
                        System.Windows.WeakEventManager<IMotionEffect, EventArgs>.AddHandler(effect, nameof(IMotionEffect.SettingsChanged), Effect_SettingsChanged);
                    }
                }
            }

            // A profile change rewires the level and effect handlers and pushes a status update;
            // the profile list is not resent.
            void MotionPluginSettings_CurrentProfileChanged(object s, EventArgs e)
            {
                AttachCurrentProfileHandlers();
                MotionPluginSettings_StatusUpdated(s, e);
            }

            async void Effect_SettingsChanged(object s, EventArgs e)
            {
                // The sender is the effect that changed, and it is sent back as the payload.
                await SendEvent("motion-effect-changed", new ApiProfileEffect(s as IMotionEffect));
            }

            // Listen for incoming requests and invoke the MotionController
            var buffer = new byte[4096];
            try
            {
                while (socket.State == WebSocketState.Open && !token.IsCancellationRequested)
                {
                    // Receives at most one 4096-byte buffer per call; the token lets an API
                    // disable interrupt a receive that is waiting.
                    var result = await socket.ReceiveAsync(new ArraySegment<byte>(buffer), token);
                    if (result.MessageType == WebSocketMessageType.Text)
                    {
                        // Decodes only the bytes actually received, not the whole buffer.
                        var text = Encoding.UTF8.GetString(buffer, 0, result.Count);
                        var request = JsonConvert.DeserializeObject<WsRequest>(text);

                        // HandleDirect returns true when it has consumed the request; only when it
                        // returns false is the request routed to a controller and its result sent
                        // back.
                        if (await HandleDirect(socket, request) == false)
                        {
                            var resultObj = await InvokeControllerAction(request);

                            // Send response

                            await Send(socket, request.Id, request.Action, resultObj);
                        }
                    }
                    else if (result.MessageType == WebSocketMessageType.Close)
                    {
                        // A close frame ends the loop; the socket is then closed in finally.
                        break;
                    }
                }
            }
            finally
            {
                // Detach current profile handlers
                if (currentProfile != null)
                {
                    // Removes the profile, device and settings subscriptions made above before
                    // closing, so model events stop reaching this connection.
                    System.Windows.WeakEventManager<ProfileSettings, EventArgs>.RemoveHandler(currentProfile.ProfileSettings, nameof(ProfileSettings.OnLevelsValuesUpdated), CurrentProfile_OnGainValuesUpdated);
                }
                if (currentDevice != null)
                {
                    System.Windows.WeakEventManager<MotionDevice, EventArgs>.RemoveHandler(currentDevice, nameof(MotionDevice.AvailableProfilesChanged), Device_AvailableProfilesChanged);
                    System.Windows.WeakEventManager<MotionDevice, EventArgs>.RemoveHandler(currentDevice, nameof(MotionDevice.CurrentProfileChanged), MotionPluginSettings_CurrentProfileChanged);
                }
                System.Windows.WeakEventManager<MotionPluginSettings, EventArgs>.RemoveHandler(plugin.MotionPluginSettings, nameof(MotionPluginSettings.CurrentDeviceChanged), MotionPluginSettings_CurrentDeviceChanged);
                settingsPropertyWatcher.Detach(plugin.MotionPluginSettings);
                // Closes with a normal closure status, whether the loop ended by a close frame, by
                // the socket state or by cancellation.
                await socket.CloseAsync(WebSocketCloseStatus.NormalClosure, "Closed", CancellationToken.None);
            }
        }

        /// <summary>
        /// Handles the manual-position actions itself and returns true for them. Any other action,
        /// or an update missing either pose, returns false and goes to controller routing.
        /// </summary>
        async Task<bool> HandleDirect(WebSocket socket, WsRequest request)
        {
            if (request.Action == "stopmanualposition")
            {
                var aggregator = plugin.MotionPluginSettings.CurrentDevice.RemoteSimulatedMotionStateAggregator;
                // Only the connection that currently owns the aggregator can stop it and gets an
                // "ok". For any other connection the request is consumed and no reply is sent.
                if (aggregator.RemoteId == connId)
                {
                    aggregator.Disable();
                    await Send(socket, request.Id, request.Action, new JsonNetResult("ok"));
                }
                return true;
            }
            if (request.Action == "startmanualposition")
            {
                var aggregator = plugin.MotionPluginSettings.CurrentDevice.RemoteSimulatedMotionStateAggregator;
                // Disabling first lets this connection take over from any previous owner before
                // enabling under its own id.
                aggregator.Disable();
                aggregator.Enable(connId);

                await Send(socket, request.Id, request.Action, new JsonNetResult("ok"));
                return true;
            }
            // Both "pose" and "secondarypose" must be present; otherwise this branch is skipped
            // and the action falls through to the controller.
            if(request.Action == "updatemanualposition" && request.Params.TryGetValue("pose", out var pose) && request.Params.TryGetValue("secondarypose", out var secondaryPose))
            {
                var aggregator = plugin.MotionPluginSettings.CurrentDevice.RemoteSimulatedMotionStateAggregator;

                // Each pose is an object that maps an axis number to a value, e.g. {"0": 0.5, "2":
                // -1.0} becomes {0: 0.5, 2: -1.0}, and below, key 0 sets (MotionAxis)0 to 0.5.
                var parsedPose = ((JObject)pose).ToObject<System.Collections.Generic.Dictionary<int, double>>();
                var parsedSecondaryPose = ((JObject)secondaryPose).ToObject<System.Collections.Generic.Dictionary<int, double>>();

                // Called before the ownership check, on every update from any connection.
                aggregator.KeepAlive(connId);
                if (aggregator.RemoteId == connId) // Only if we set RemoteId as our ID
                {
                    foreach (var kv in parsedPose)
                        aggregator.PrimarySimulatedMotionState.SetAxis((MotionAxis)kv.Key, kv.Value);
                    foreach (var kv in parsedSecondaryPose)
                        aggregator.SecondarySimulatedMotionState.SetAxis((MotionAxis)kv.Key, kv.Value);
                }

                // Replies true only if the aggregator is enabled and this connection still owns
                // it, so the client can tell when it has lost control.
                await Send(socket, request.Id, request.Action, new JsonNetResult(aggregator.IsEnabled && aggregator.RemoteId == connId));
                return true;
            }
            return false;
        }

        /// <summary>
        /// Looks up the action as a route path and merges the route and request parameters by
        /// case-insensitive name. It creates a fresh controller for each request with services from
        /// the container and binds its arguments by name. It then invokes the method and unwraps a
        /// returned Task. Unknown actions return an error object instead of throwing.
        /// </summary>
        async Task<JsonNetResult> InvokeControllerAction(WsRequest request)
        {
            var resolved = _routes.Resolve(request.Action);
            if (resolved == null)
            {
                return new JsonNetResult(new { error = "Unknown action " + request.Action });
            }

            var (controllerType, method, routeParams) = resolved.Value;

            var paramDict = new System.Collections.Generic.Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
            if (routeParams != null)
            {
                foreach (var kv in routeParams)
                    paramDict[kv.Key] = kv.Value;
            }

            if (request.Params != null)
            {
                // Request parameters are copied last, so they override route values of the same
                // name; e.g. route "x/{id}" with path "x/5" and params {"ID": 7} binds id = 7.
                foreach (var kv in request.Params)
                    paramDict[kv.Key] = kv.Value;
            }

            object instance = ActivatorUtilities.CreateInstance(_services, controllerType);

            object result;

            // Bind parameters by name if provided
            var methodParams = method.GetParameters();
            var callArgs = new object[methodParams.Length];
            // For each method parameter: a supplied value is converted to the parameter type; a
            // missing one uses the declared default or else null.
            for (int i = 0; i < methodParams.Length; i++)
            {
                var p = methodParams[i];
                if (paramDict.TryGetValue(p.Name, out var v))
                {
                    try
                    {
                        callArgs[i] = Convert.ChangeType(v, p.ParameterType);
                    }
                    catch (Exception convEx)
                    {
                        // A conversion failure is only logged, and the method is still called with
                        // null in that position.
                        Console.WriteLine($"[WS] Failed to convert param '{p.Name}' value '{v}' to type {p.ParameterType}: {convEx.Message}");
                        callArgs[i] = null;
                    }
                }
                else if (p.HasDefaultValue)
                {
                    callArgs[i] = p.DefaultValue;
                }
                else
                {
                    callArgs[i] = null;
                }
            }

            result = method.Invoke(instance, callArgs);

            // Support Task or Task<T>
            if (result is Task task)
            {
                // The task's T is not known statically, so Result is read by reflection after
                // awaiting.
                await task.ConfigureAwait(false);
                var resultProp = task.GetType().GetProperty("Result");
                result = resultProp != null ? resultProp.GetValue(task) : null;
            }

            // Controller results that are already JsonNetResult keep their serializer settings;
            // any other value is wrapped.
            return result as JsonNetResult ?? new JsonNetResult(result);
        }

        private async Task Send(WebSocket socket, string id, string actionName, JsonNetResult result)
        {
            // Responses echo the request id so the client can match them to requests.
            var respObj = new { id, data = result.Data };

            // Serialize response object with the controller's JsonNetResult.Settings if provided
            var settings = result.Settings ?? new JsonSerializerSettings();
            var serializer = JsonSerializer.Create(settings);
            var responseText = serializer.SerializeToString(respObj);
            var responseBytes = Encoding.UTF8.GetBytes(responseText);

            await _sendLock.WaitAsync();
            try
            {
                await socket.SendAsync(new ArraySegment<byte>(responseBytes), WebSocketMessageType.Text, true, CancellationToken.None);
            }
            finally
            {
                _sendLock.Release();
            }
        }
    }

    public static class JsonSerializerExtensions
    {
        public static string SerializeToString(this Newtonsoft.Json.JsonSerializer serializer, object value)
        {
            using (var sw = new System.IO.StringWriter())
            {
                serializer.Serialize(sw, value);
                return sw.ToString();
            }
        }
    }
}
