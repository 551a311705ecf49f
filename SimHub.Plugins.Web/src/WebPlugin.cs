/*
 * Serves web dashboards and live game data over the local web server. On the first Init it deletes
 * discarded truck-map archives and old thumbnails, starts Kestrel, logs local IPv4 addresses and
 * builds font faces; each Init also rewires dash command and plugin message events and publishes a
 * ServerBaseUrl property. On each DataUpdate it starts at most one background refresh per
 * RemoteDash connection, which sends only what changed; then it pushes the map layout (on change
 * only) and the serialized GameData to every registered game-data WebSocket. Dash template JSON is
 * cached in the temp folder under a hash of the file's write time and path.
 */
using GameReaderCommon;
using Markdig;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.WebSockets;
using Microsoft.Extensions.Configuration;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using SimHub.Plugins.OutputPlugins.GraphicalDash;
using SimHub.Plugins.OutputPlugins.GraphicalDash.Models;
using SimHub.Plugins.Web;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Dynamic;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Threading.Tasks;
using System.Web;
using System.Windows.Media;
using TaltaZa;
using TaltaZa.Extensions;
using static SimHub.Plugins.OutputPlugins.GraphicalDash.GraphicalDashPlugin;

namespace SimHub.Plugins.Web
{
    [CertifiedPlugin(CertificationLogo = CertifiedPluginAttribute.Logos.SimHub, EnableOtherAssemblies = true, AssemblyIsSimHub = true)]
    [PluginDependsOn(typeof(GraphicalDashPlugin))]
    public class WebPlugin : IOutputPlugin, IPlugin, IReusable, ICorePlugin
    {
        /// <summary>
        /// Set to the current object in Init; null until Init has run.
        /// </summary>
        public static WebPlugin Instance = null;

        /// <summary>
        /// GraphicalDashPlugin whose CommandReceived and SpecificCommandReceived events are
        /// currently subscribed; Init compares it with GraphicalDashPlugin.Instance so handlers
        /// move to a new instance instead of being added twice.
        /// </summary>
        private GraphicalDashPlugin lastInstance;
        /// <summary>
        /// Id and message of the last map layout broadcast; written only when
        /// GetActiveMapLayoutMessage runs with onlyIfChanged true, and read or written only under
        /// gameDataWebSocketMapLayoutLock.
        /// </summary>
        private Guid? lastGameDataWebSocketMapLayoutId;
        private string lastGameDataWebSocketMapLayoutMessage;

        /// <summary>
        /// True only until the end of the first Init, so the one-time startup work (deleting files,
        /// starting Kestrel, building fonts) runs once even if Init is called again.
        /// </summary>
        private bool allowDelete = true;
        /// <summary>
        /// Built on the first ToHtml call rather than at type load.
        /// </summary>
        public static Lazy<Markdown.MarkdownParserMarkdig> MarkdownParser = new Lazy<Markdown.MarkdownParserMarkdig>(() => new Markdown.MarkdownParserMarkdig(false));

        public static string ToHtml(string markdown)
        {
            return MarkdownParser.Value.Parse(markdown);
        }

        /// <summary>
        /// Deletes every tsmap*.zip in TruckMaps only when the discardmaps.txt marker exists, then
        /// deletes the marker so the purge happens once per marker. Any exception is logged and
        /// swallowed so Init carries on; if a delete fails, the marker is left and the purge is
        /// tried again at the next startup.
        /// </summary>
        public void DiscardMaps()
        {
            try
            {
                // CreateDirectory does nothing when the folder exists, and ensures GetFiles below
                // does not throw on a missing folder.
                Directory.CreateDirectory("TruckMaps");
                if (File.Exists(@"TruckMaps\discardmaps.txt"))
                {
                    var files = Directory.GetFiles(@"TruckMaps", "tsmap*.zip");

                    foreach (var item in files)
                    {
                        File.Delete(item);
                    }

                    File.Delete(@"TruckMaps\discardmaps.txt");
                }

            }
            catch (Exception e)
            {

                Logging.Current.Error(e.ToString());
            }
        }

        /// <summary>
        /// Merges parking icons closer than 40 units into one icon at their average position and
        /// writes the result to Overlays.Simplified.json. Each icon yields a candidate group of
        /// itself plus all its near neighbours; larger groups are tried first, and a group is
        /// merged only while all its members are still unmerged, so no icon lands in two merged
        /// points. Example: icons at (0,0), (10,0) and (100,0) give two size-2 groups; the first
        /// becomes (5,0), the second is skipped, and (100,0) stays as is.
        /// </summary>
        public void processMaps()
        {
            var overlays = JsonExtensions.FromJsonFile<List<OverlayInfo>>(@"web\maps\tsmap-ets2\Overlays.json");

            var parkings = overlays.Where(i => i.Name == "parking_ico").ToList();
            var notParkings = overlays.Where(i => i.Name != "parking_ico").ToList();
            var merge = new List<List<OverlayInfo>>();
            foreach (var sl in parkings)
            {
                var list =
                    parkings
                    .Where(i => i != sl)
                    .Where(i => Distance(sl, i) < 40)
                    .ToList();
                if (list.Count > 0)
                {
                    list.Insert(0, sl);
                    merge.Add(list);
                }
            }
            var newPark = new List<OverlayInfo>();
            // Descending size makes the biggest clusters claim their icons before smaller
            // overlapping groups.
            var sets = merge.OrderByDescending(i => i.Count);

            foreach (var set in sets)
            {
                if (set.All(i => parkings.Contains(i)))
                {
                    foreach (var item in set)
                    {
                        parkings.Remove(item);
                    }
                    // The first icon of the group is reused as the merged icon: its X and Y become
                    // the group sum, then the average. It has already been removed from parkings,
                    // so it is not written twice.
                    var newP = set.First();
                    foreach (var item in set.Skip(1))
                    {
                        newP.X += item.X;
                        newP.Y += item.Y;
                    }
                    newP.X = newP.X / set.Count;
                    newP.Y = newP.Y / set.Count;
                    newPark.Add(newP);
                }
            }
            // Output order: non-parking overlays, parking icons that were never merged, then
            // merged icons.
            var res = new List<OverlayInfo>();
            res.AddRange(notParkings);
            res.AddRange(parkings);
            res.AddRange(newPark);
            JsonExtensions.ToJsonFile(res, @"web\maps\tsmap-ets2\Overlays.Simplified.json");
        }

        /// <summary>
        /// Euclidean distance; e.g. (0,0) to (30,40) is 50, which is not under the merge threshold
        /// of 40.
        /// </summary>
        private double Distance(OverlayInfo ol, OverlayInfo i)
        {
            return Math.Sqrt((ol.X - i.X) * (ol.X - i.X) + (ol.Y - i.Y) * (ol.Y - i.Y));
        }

        /// <summary>
        /// Lookup only: returns the cached JSON for dash file p2 when its temp file exists,
        /// otherwise null, and never builds it. The key mixes the file's last-write ticks, the path
        /// and a "|v3" suffix, so editing the dash yields a new key and the old cache file is
        /// simply no longer read. Locking the interned path and then the interned key serializes
        /// this with GetTemplateJson for the same dash.
        /// </summary>
        public static string GetCachedTemplateJson(string p2)
        {
            lock (string.Intern(p2))
            {
                var key = (File.GetLastWriteTime(p2).Ticks.ToString() + "|" + p2 + "|v3").GetMd5Hash();

                lock (string.Intern(key))
                {
                    // For a missing p2, File.GetLastWriteTime still returns a value, but this
                    // File.Exists check makes the method return null.
                    if (File.Exists(p2) && File.Exists("temp\\" + key))
                    {
                        return File.ReadAllText("temp\\" + key);
                    }

                }

            }
            return null;
        }

        /// <summary>
        /// Same lookup as GetCachedTemplateJson, but on a miss it loads the dash, rewrites each
        /// image's WebPath to a /dashressource URL, serializes the editor to JSON and stores it
        /// under temp with the same key before returning it. Holding both locks over the build
        /// means concurrent requests for one dash build it once and the rest read the file.
        /// </summary>
        public static string GetTemplateJson(string p2)
        {
            lock (string.Intern(p2))
            {
                var key = (File.GetLastWriteTime(p2).Ticks.ToString() + "|" + p2 + "|v3").GetMd5Hash();
                lock (string.Intern(key))
                {
                    if (File.Exists(p2) && File.Exists("temp\\" + key))
                    {
                        return File.ReadAllText("temp\\" + key);
                    }
                    string result = null;

                    var editor = EditorModel.LoadFromFile(p2, false);
                    // When any image carries internal data, the dash is saved and loaded again
                    // before the web paths are set.
                    if (editor.Dashboard.Images.Any(i => i.HasInternalData()))
                    {
                        editor.Save(true);
                        editor = EditorModel.LoadFromFile(p2, false);
                    }
                    editor.SaveBindings = false;
                    editor.IsWebLoading = true;
                    editor.Commands.ClearSelection();
                    foreach (var item in editor.Dashboard.Images)
                    {
                        // ParseQueryString on an empty string gives a collection whose ToString
                        // URL-encodes values, so the '+', '/' and '=' of the base64 names survive
                        // in the query string.
                        var parameters = System.Web.HttpUtility.ParseQueryString(string.Empty);
                        parameters.Add("SourceDash", editor.FileName.ToBase64String());
                        parameters.Add("RessourceName", (item.Name + item.Extension).ToBase64String());
                        // A null image MD5 is sent as the literal "MD5" so the parameter is always
                        // present.
                        parameters.Add("MD5", (item.MD5 ?? "MD5"));
                        item.WebPath = "/dashressource?" + parameters.ToString();
                    }
                    result = editor.GetJson(false);
                    File.WriteAllText("temp\\" + key, result);
                    return result;
                }
            }

        }



        public void FinalizePlugin()
        {


        }

        public PluginManager PluginManager { get; set; }


        public int Priority
        {
            get
            {
                return 3;
            }

        }

        /// <summary>
        /// Order per frame: refresh tasks for the dashes are started (they run in the background),
        /// then the map layout is queued before the game data, so a layout change goes out ahead of
        /// the frame of the same update.
        /// </summary>
        public void DataUpdate(PluginManager pluginManager, ref GameData data)
        {
            UpdateComponents(ref data);
            BroadcastActiveMapLayout();
            BroadcastGameData(data);
        }

        /// <summary>
        /// Keyed by ConnectionId, so registering an id again replaces the earlier wrapper.
        /// </summary>
        internal void RegisterGameDataWebSocket(GameDataWebSocketListenerWrap socket)
        {
            gameDataWebSockets[socket.ConnectionId] = socket;
        }

        /// <summary>
        /// TryRemove makes this a no-op when the broadcast loops have already dropped the socket.
        /// </summary>
        internal void UnregisterGameDataWebSocket(GameDataWebSocketListenerWrap socket)
        {
            gameDataWebSockets.TryRemove(socket.ConnectionId, out _);
        }

        /// <summary>
        /// Sends the current layout to one socket, typically right after it connects; onlyIfChanged
        /// is false, so it gets the cached or freshly built message without changing the broadcast
        /// cache. Nothing is sent when the layout has no bytes or serialization fails.
        /// </summary>
        internal async Task SendCurrentMapLayout(GameDataWebSocketListenerWrap socket)
        {
            var message = GetActiveMapLayoutMessage(false);
            if (message == null)
            {
                return;
            }

            await socket.SendSerializedGameData(message);
        }

        private void BroadcastActiveMapLayout()
        {
            // With no listeners the layout cache is not advanced; a later client gets the current
            // layout through SendCurrentMapLayout.
            if (gameDataWebSockets.Count == 0)
            {
                return;
            }

            var message = GetActiveMapLayoutMessage(true);
            if (message == null)
            {
                return;
            }

            // ToArray takes a snapshot so sockets can be removed inside the loop. Sends are not
            // awaited; a disconnected socket is dropped here instead of being sent to.
            foreach (var socket in gameDataWebSockets.ToArray())
            {
                if (socket.Value.IsConnected)
                {
                    _ = socket.Value.SendSerializedGameData(message);
                }
                else
                {
                    gameDataWebSockets.TryRemove(socket.Key, out _);
                }
            }
        }

        /// <summary>
        /// Builds the mapLayout JSON message. With no active layout: when broadcasting, a
        /// null-layout message is returned once after a real layout was sent (the cache is cleared)
        /// and null after that; for a direct send, the null-layout message is always returned. With
        /// a layout whose InstanceId matches the cache, broadcast gets null and a direct send gets
        /// the cached text. Empty bytes return null without updating the cache, so the next frame
        /// tries again. Exceptions are logged at debug level and give null.
        /// </summary>
        private string GetActiveMapLayoutMessage(bool onlyIfChanged)
        {
            lock (gameDataWebSocketMapLayoutLock)
            {
                try
                {
                    var mapLayout = PluginManager?.GetSimHubActiveMapLayoutRecord();
                    if (mapLayout == null)
                    {
                        if (onlyIfChanged && !lastGameDataWebSocketMapLayoutId.HasValue)
                        {
                            return null;
                        }

                        if (onlyIfChanged)
                        {
                            lastGameDataWebSocketMapLayoutId = null;
                            lastGameDataWebSocketMapLayoutMessage = null;
                        }
                        return JsonConvert.SerializeObject(new
                        {
                            type = "mapLayout",
                            mapLayoutId = (string)null,
                            data = (string)null
                        });
                    }

                    var instanceId = mapLayout.InstanceId;
                    if (lastGameDataWebSocketMapLayoutId.HasValue && instanceId == lastGameDataWebSocketMapLayoutId.Value)
                    {
                        return onlyIfChanged ? null : lastGameDataWebSocketMapLayoutMessage;
                    }

                    var bytes = PluginManager.GetBytesFromMapLayout(mapLayout);
                    if (bytes == null || bytes.Length == 0)
                    {
                        return null;
                    }

                    var message = JsonConvert.SerializeObject(new
                    {
                        type = "mapLayout",
                        mapLayoutId = instanceId,
                        data = Convert.ToBase64String(bytes)
                    });
                    if (onlyIfChanged)
                    {
                        lastGameDataWebSocketMapLayoutId = instanceId;
                        lastGameDataWebSocketMapLayoutMessage = message;
                    }
                    return message;
                }
                catch (Exception ex)
                {
                    Logging.Current.Debug("Game data websocket map layout serialization failed : " + ex.Message);
                    return null;
                }
            }
        }

        /// <summary>
        /// GameData is serialized once per frame and the same string goes to every socket; if
        /// serialization fails the frame is skipped for all of them.
        /// </summary>
        private void BroadcastGameData(GameData data)
        {
            if (gameDataWebSockets.Count == 0)
            {
                return;
            }

            string serialized;
            try
            {
                serialized = JsonConvert.SerializeObject(data);
            }
            catch (Exception ex)
            {
                Logging.Current.Debug("Game data websocket serialization failed : " + ex.Message);
                return;
            }

            foreach (var socket in gameDataWebSockets.ToArray())
            {
                if (socket.Value.IsConnected)
                {
                    _ = socket.Value.SendSerializedGameData(serialized);
                }
                else
                {
                    gameDataWebSockets.TryRemove(socket.Key, out _);
                }
            }
        }

        /// <summary>
        /// Per-dash frame skipper: RenderIncrement counts skipped updates and the method returns
        /// true and resets it once the count reaches the refresh setting (the HTML renderer setting
        /// for embedded dashes). Example with delay 2: counts 0 and 1 give false, 2 gives true, so
        /// one send per three updates; delay 0 sends every update. When the game manager's
        /// UpdateInterval is above 16 every update sends.
        /// </summary>
        private bool Delay(PluginManager pluginManager, RemoteDash remoteDash)
        {
            int delay = GraphicalDashPlugin.GetSettings().RefreshSpeed_Web;
            if (remoteDash.IsEmbedded)
            {
                delay = GraphicalDashPlugin.GetSettings().GlobalDashWindowSettings.RefreshSpeed_HTMLRenderer;
            }
            if (remoteDash.RenderIncrement >= delay || pluginManager.GameManager.UpdateInterval > 16)
            {
                remoteDash.RenderIncrement = 0;
                return true;
            }
            remoteDash.RenderIncrement++;
            return false;
        }

        /// <summary>
        /// Concurrent so sockets can be added and removed without a lock while the broadcasts
        /// iterate snapshots.
        /// </summary>
        private readonly ConcurrentDictionary<Guid, GameDataWebSocketListenerWrap> gameDataWebSockets = new ConcurrentDictionary<Guid, GameDataWebSocketListenerWrap>();
        private readonly object gameDataWebSocketMapLayoutLock = new object();

        /// <summary>
        /// Connections is copied under its lock so the loop does not hold it. A dash gets a new
        /// task only when its RefreshTask is null, and the task clears it in finally, so a slow
        /// dash skips frames instead of queuing them.
        /// </summary>
        private void UpdateComponents(ref GameData data)
        {
            List<KeyValuePair<string, RemoteDash>> connections;
            lock (RemoteDash.Connections)
            {
                connections = RemoteDash.Connections.ToList();
            }
            var list = connections.Select(i => i.Value);
            foreach (var remoteDash in list)
            {
                // A ref parameter cannot be captured by a lambda, so the frame is copied to a
                // local for the task.
                GameData refData = data;
                var localRemoteDash = remoteDash;
                if (localRemoteDash.RefreshTask == null)
                {
                    localRemoteDash.RefreshTask = new Task(() =>
                       {
                           try
                           {
                               UpdateRemoteDash(localRemoteDash, ref refData);
                           }
                           catch (Exception e)
                           {
                               Logging.Current.Error("Error during update of " + remoteDash.MainDash + e.ToString());
                           }
                           finally
                           {
                               localRemoteDash.RefreshTask = null;
                           }

                       });
                    localRemoteDash.RefreshTask.Start();
                }
            }
        }

        /// <summary>
        /// Sends one update frame to a web dash. The Delay counter advances before any other check,
        /// so skipping happens even for a disconnected dash. The editor is then run on the frame,
        /// IWeb values are collected through GetWebData, and a dictionary with short keys is filled
        /// only with what changed since the last send.
        /// </summary>
        private void UpdateRemoteDash(RemoteDash remoteDash, ref GameData data)
        {
            bool sendData = Delay(PluginManager.Instance, remoteDash);
            if (!sendData)
            {
                return;
            }
            var components = remoteDash.RegisteredComponents;
            if (components == null)
            {
                return;
            }
            if (!remoteDash.Socket.IsConnected)
            {
                return;
            }
            if (CheckThrottling(remoteDash))
            {
                return;
            }
            var customdataresult = new Dictionary<string, object>();
            components.MainEditor.UpdateOptions(components.MainEditor.Dashboard);
            components.MainEditor.UpdateVariables(components.MainEditor.Dashboard, null, null, true);
            components.MainEditor.CheckGameModeScreen(data);
            components.MainEditor.UpdateDataInternal(data, (i) => GetWebData(customdataresult, i));
            components.MainEditor.CommitLeds();


            bool flashOnRedLine = GraphicalDashPlugin.GetSettings().RedlineDashFlash && !remoteDash.RegisteredComponents.MainEditor.Dashboard.Metadata.IsOverlay && remoteDash.DashParameters.AllowDashRedlineFlash;
            var flashColor = GetRedlineFlashColor();

            var result = new Dictionary<string, object>();
            // 1 only when redline flashing is on in the settings, the dash is not an overlay, its
            // parameters allow it and the game reports the redline reached; a null NewData gives
            // 0. Sent only when the value changes.
            var redline = flashOnRedLine && data.NewData?.CarSettings_RPMRedLineReached > 0 ? 1 : 0;
            if (remoteDash.RedLine != redline)
            {
                remoteDash.RedLine = redline;
                result.Add("RL", redline);
            }
            AddCollection(result, "C", components.FrameResult);
            AddCollection(result, "S", components.ToShow);
            AddCollection(result, "H", components.ToHide);
            AddCollection(result, "T", components.SetText);
            AddCollection(result, "BC", components.SetBackgroundColor);
            AddCollection(result, "TC", components.SetTextColor);
            AddCollection(result, "REP", components.SetRepetitions);
            AddCollection(result, "WIDGETCHANGE", components.SetWidget);

            // The count check outside the lock skips the lock when nothing changed. Distinct keeps
            // Dictionary.Add from throwing when one dash id was queued several times. Ids with no
            // editor or screens are dropped, yet the list is still cleared.
            if (components.ChangedVisibleOverlays.Count > 0)
            {
                lock (components.ChangedVisibleOverlays)
                {
                    var activeOverlays = new Dictionary<string, object>();
                    foreach (var item in components.ChangedVisibleOverlays.Distinct())
                    {
                        var editor = components.Editors.GetValueOrDefault(item);
                        var newList = editor?.Dashboard?.Screens?.Where(j => j.OverlayVisible)?.Select(i => i.ScreenWebId)?.ToList();
                        if (newList != null)
                        {
                            activeOverlays.Add(item, newList);
                        }
                    }
                    if (activeOverlays.Any())
                    {
                        result.Add("ActiveOverlays", activeOverlays);
                    }
                    components.ChangedVisibleOverlays.Clear();
                }
            }
            // Same pattern as the overlays: one entry per changed dash with its selected screen
            // and its foreground and background layer ids; the queue is emptied after reading.
            if (components.ChangedScreens.Count > 0)
            {
                lock (components.ChangedScreens)
                {
                    var newScreens = new Dictionary<string, object>();
                    foreach (var item in components.ChangedScreens.Distinct())
                    {
                        var editor = components.Editors.GetValueOrDefault(item);
                        var selectedScreen = editor?.Dashboard?.SelectedScreen;
                        if (selectedScreen != null)
                        {
                            newScreens.Add(item, new ActiveScreenNotification()
                            {
                                ScreenId = selectedScreen.ScreenWebId,
                                ForegroundLayerId = selectedScreen.ForegroundLayer?.ScreenWebId,
                                BackgroundLayerId = selectedScreen.BackgroundLayer?.ScreenWebId,
                            });
                        }
                    }
                    if (newScreens.Any())
                    {
                        result.Add("ActiveScreens", newScreens);
                    }
                    components.ChangedScreens.Clear();
                }
            }
            if (customdataresult.Count > 0)
            {
                result.Add("D", customdataresult);
            }
            // Resent only when the colour or opacity settings change, compared with the value last
            // stored on the dash.
            if (remoteDash.FlashColor != flashColor)
            {
                remoteDash.FlashColor = flashColor;
                result.Add("FC", flashColor);
            }
            // An empty result is still sent when the debouncer reports true or the dash has
            // pending messages; every send resets the debouncer.
            if (result.Count > 0 || remoteDash.DataFrameDebouncer.Debounce() || remoteDash.HasMessages())
            {
                remoteDash.DataFrameDebouncer.Reset();
                remoteDash.componentsUpdated(result);
            }
        }

        /// <summary>
        /// Sends a copy of the list and empties the source under the same lock, so each queued
        /// change is sent once; the count check outside the lock avoids locking empty lists.
        /// </summary>
        private static void AddCollection<T>(Dictionary<string, object> result, string name, List<T> col)
        {
            if (col.Count> 0)
            {
                lock (col)
                {
                    result.Add(name, col.ToList());
                    col.Clear();
                }
            }
        }

        /// <summary>
        /// Dictionary version: a key written several times between frames is sent once with its
        /// last value.
        /// </summary>
        private static void AddCollection<T>(Dictionary<string, object> result, string name, Dictionary<string, T> col)
        {
            if (col.Count > 0)
            {
                lock (col)
                {
                    result.Add(name, col.ToDictionary(i => i.Key, i => i.Value));
                    col.Clear();
                }
            }
        }

        /// <summary>
        /// Callback for each bindable during UpdateDataInternal: only IWeb items contribute, null
        /// values are left out, and an exception is logged so one failing component does not stop
        /// the rest.
        /// </summary>
        private static void GetWebData(Dictionary<string, object> customdataresult, IBindable item)
        {
            if (item is IWeb web)
            {

                try
                {
                    var value = web.GetWebData(null, true);
                    if (value != null)
                    {
                        customdataresult.Add(web.FinalWebID, value);
                    }
                }
                catch (Exception e)
                {
                    Logging.Current.Error(e.ToString());
                }
            }
        }

        /// <summary>
        /// Alpha comes from the opacity setting and RGB from the colour setting, so changing either
        /// gives a new colour and triggers an FC send.
        /// </summary>
        private static Color GetRedlineFlashColor()
        {
            return Color.FromArgb(GetSettings().RedlineFlashOpacity, GetSettings().RedlineFlashColor.R, GetSettings().RedlineFlashColor.G, GetSettings().RedlineFlashColor.B);
        }

        /// <summary>
        /// Returns true to skip a frame. During the first 10 packets a frame is sent only once
        /// every earlier packet is acknowledged. After that, frames are skipped while 4 or more
        /// packets are unacknowledged; IsThrottling counts the skips, logged at debug on the first
        /// and at info on the 30th. Example: 50 sent and 47 acknowledged leaves 3 outstanding and
        /// sends; 46 acknowledged leaves 4 and skips.
        /// </summary>
        private static bool CheckThrottling(RemoteDash remoteDash)
        {
            int maxDelay = 4;
            int maxOldDelay = 30;
            bool skip = false;
            if (remoteDash.PacketsSent < 10 && remoteDash.PacketsAcknowledged < remoteDash.PacketsSent)
            {
                return true;
            }
            if (remoteDash.PacketsSent - remoteDash.PacketsAcknowledged >= maxDelay)
            {
                if (remoteDash.IsThrottling == 0)
                {
                    Logging.Current.Debug("Web dash throttling started on " + remoteDash.MainDash + " / " + remoteDash.RemoteIpAddress);
                }
                remoteDash.IsThrottling++;
                if (remoteDash.IsThrottling == maxOldDelay)
                {
                    Logging.Current.Info("Web dash throttling started on " + remoteDash.MainDash + " / " + remoteDash.RemoteIpAddress);
                }
                skip = true;
                return true;
            }
            else if (remoteDash.PacketsSent - remoteDash.PacketsAcknowledged < maxOldDelay)
            {
                if (remoteDash.IsThrottling > 20)
                {
                    Logging.Current.Info("End of web dash data throttling on " + remoteDash.MainDash + " / " + remoteDash.RemoteIpAddress + " (" + remoteDash.IsThrottling + " packets skipped)");
                }
                remoteDash.IsThrottling = 0;
            }
            return skip;
        }

        public void End(PluginManager pluginManager)
        {
        }

        /// <summary>
        /// Network interfaces are enumerated once and reused for logging and for the base URL.
        /// </summary>
        public void Init(PluginManager pluginManager)
        {
            Instance = this;
            var interfaces = NetworkInterface.GetAllNetworkInterfaces();
            if (allowDelete)
            {
                DiscardMaps();
                CleanThumbnails();
                KestrelStartup.Start(WebPort, HttpsWebPort);
                DumpIPs(interfaces);
                FontsHelper.BuildFontFaces();
            }

            if (GraphicalDashPlugin.Instance != lastInstance)
            {
                if (lastInstance != null)
                {
                    lastInstance.CommandReceived -= Instance_CommandReceived;
                    lastInstance.SpecificCommandReceived -= Instance_SpecificCommandReceived;
                }
                lastInstance = GraphicalDashPlugin.Instance;
                if (lastInstance != null)
                {
                    lastInstance.CommandReceived += Instance_CommandReceived;
                    lastInstance.SpecificCommandReceived += Instance_SpecificCommandReceived;
                }
            }

            if (pluginManager == null)
            {
                Logging.Current.Error("pluginManager instance missing");
            }
            // Removing before adding keeps exactly one subscription when Init runs more than once.
            pluginManager.MessageChanged -= PluginManager_MessageChanged;
            pluginManager.MessageChanged += PluginManager_MessageChanged;
            allowDelete = false;
            // The URL is computed once here on the suggested IPv4 address with http and WebPort;
            // the ServerBaseUrl property returns that fixed string.
            var baseAddress = string.Format("http://{0}:{1}/", GetLocalIPv4(interfaces), WebPort);
            pluginManager.AttachDelegate<string>("ServerBaseUrl", typeof(WebPlugin), () => baseAddress);
        }

        /// <summary>
        /// Deletes thumbnail PNGs last written more than two days ago; a file that cannot be
        /// deleted is skipped silently and tried again at the next startup.
        /// </summary>
        private void CleanThumbnails()
        {
            Directory.CreateDirectory("Thumbnails");
            var filesToDelete = Directory.GetFiles("Thumbnails", "*.png");
            foreach (var item in filesToDelete)
            {
                if (File.GetLastWriteTime(item) < DateTime.Now.AddDays(-2))
                {
                    try
                    {
                        File.Delete(item);
                    }
                    catch
                    {
                    }
                }
            }
        }

        /// <summary>
        /// The suggested address is always logged; the full list is logged only when its string
        /// differs from the suggested address. A null array is enumerated again.
        /// </summary>
        public void DumpIPs(NetworkInterface[] interfaces)
        {
            interfaces = interfaces ?? NetworkInterface.GetAllNetworkInterfaces();
            Logging.Current.Info("Web plugin suggested IP :" + GetLocalIPv4(interfaces));
            if (GetLocalIPv4(interfaces) != GetAvailableIPv4(interfaces))
            {
                Logging.Current.Info("Web plugin available IPs :" + GetAvailableIPv4(interfaces));
            }
        }

        /// <summary>
        /// Collects IPv4 unicast addresses of interfaces that are up and have at least one gateway,
        /// joined with commas (two addresses come out as "a,b"); the result is an empty string when
        /// none qualify.
        /// </summary>
        internal static string GetAvailableIPv4(NetworkInterface[] interfaces)
        {
            interfaces = interfaces ?? NetworkInterface.GetAllNetworkInterfaces();
            List<string> sb = new List<string>();
            foreach (var item in interfaces)
            {
                if (item.OperationalStatus == OperationalStatus.Up)
                {
                    var props = item.GetIPProperties();
                    if (props.GatewayAddresses.FirstOrDefault() != null)
                    {
                        foreach (var address in props.UnicastAddresses)
                        {
                            if (address.Address.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork)
                            {
                                sb.Add(address.Address.ToString());
                            }
                        }
                    }
                }
            }
            return string.Join(",", sb);
        }

        internal static string GetLocalIPv4(NetworkInterface[] interfaces = null)
        {
            return NetworkHelpers.GetLocalIPv4(interfaces);
        }

        /// <summary>
        /// Forwards a plugin message to every connected dash while GraphicalDashPlugin exists. For
        /// a non-null event, a dash's own ReceivePluginMessages wins when set, otherwise the global
        /// EnableOnDashMessaging decides; a null event goes to every dash. The Connections lock is
        /// held during each call.
        /// </summary>
        private void PluginManager_MessageChanged(object sender, PluginMessageEventArgs e)
        {
            if (GraphicalDashPlugin.Instance != null)
            {
                lock (RemoteDash.Connections)
                {
                    foreach (var item in RemoteDash.Connections)
                    {
                        if (e != null)
                        {
                            if (!(item.Value.ReceivePluginMessages ?? GetSettings().EnableOnDashMessaging))
                            {
                                continue;
                            }
                        }
                        item.Value.pluginMessage(e);
                    }
                }
            }
        }

        /// <summary>
        /// Forwards a dash command to every non-embedded dash as its numeric value and enum name.
        /// </summary>
        private void Instance_CommandReceived(DashActions actions)
        {
            lock (RemoteDash.Connections)
            {
                foreach (var item in RemoteDash.Connections)
                {
                    if (!item.Value.IsEmbedded)
                    {
                        item.Value.inputPressed(new { value = (int)actions, name = actions.ToString() });
                    }

                }
            }
        }

        /// <summary>
        /// Same as Instance_CommandReceived, with the target id passed along to each non-embedded
        /// dash.
        /// </summary>
        private void Instance_SpecificCommandReceived(DashActions actions, string id)
        {
            lock (RemoteDash.Connections)
            {
                foreach (var item in RemoteDash.Connections)
                {
                    if (!item.Value.IsEmbedded)
                    {
                        item.Value.SpecificInputPressed(new { value = (int)actions, name = actions.ToString() }, id);
                    }

                }
            }
        }
    }
}
