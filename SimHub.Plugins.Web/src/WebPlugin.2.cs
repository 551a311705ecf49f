/*
 * Serves dashboards to web browsers and keeps each connected web dash updated with live game data.
 * Init runs one-time startup work (map and thumbnail cleanup, starting the Kestrel server on the
 * dash plugin's ports, logging local IPs, building font faces), subscribes to dash command events
 * and plugin messages, and publishes the server URL as a property. On each DataUpdate, a snapshot
 * of RemoteDash.Connections is taken, and a background task is started for every dash that has
 * none running. That task applies frame skipping and acknowledgement-based throttling, feeds game
 * data to the dash editor, drains the pending component changes into one short-keyed payload and
 * sends it. Dash templates are turned into JSON and cached under temp, keyed by an MD5 of the
 * file's write time and path.
 */
using GameReaderCommon;
using log4net;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SimHub.Plugins.OutputPlugins.GraphicalDash;
using SimHub.Plugins.OutputPlugins.GraphicalDash.Models;
using SimHub.Plugins.Web.Markdown;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net.NetworkInformation;
using System.Web;
using System.Windows.Media;
using System.Windows.Threading;
using TaltaZa;

namespace SimHub.Plugins.Web
{
    [PluginDependsOn(typeof(SimHub.Plugins.OutputPlugins.GraphicalDash.GraphicalDashPlugin))]
    [CertifiedPlugin]
    public class WebPlugin : IOutputPlugin, ICorePlugin
    {
        /// <summary>
        /// Starts true and is cleared at the end of Init, so cleanup, server start, IP logging and
        /// font building happen on the first Init only; later calls only rewire events.
        /// </summary>
        private bool allowDelete = true;
        /// <summary>
        /// Built on the first ToHtml call and shared by all callers afterwards.
        /// </summary>
        public static Lazy<MarkdownParserMarkdig> MarkdownParser = new Lazy<MarkdownParserMarkdig>(() => new MarkdownParserMarkdig(false));
        public static WebPlugin Instance;
        /// <summary>
        /// The GraphicalDashPlugin whose command events are currently subscribed, kept so Init can
        /// unsubscribe from it if the instance changes.
        /// </summary>
        private SimHub.Plugins.OutputPlugins.GraphicalDash.GraphicalDashPlugin lastInstance;

        public static string ToHtml(string markdown)
        {
            return MarkdownParser.Value.Parse(markdown);
        }

        /// <summary>
        /// A marker file named discardmaps.txt in TruckMaps triggers deletion of every tsmap*.zip
        /// in that folder. The marker is then removed, so the purge happens once per marker. Any IO
        /// error is logged and swallowed.
        /// </summary>
        public void DiscardMaps()
        {
            try
            {
                Directory.CreateDirectory("TruckMaps");
                if (File.Exists(@"TruckMaps\discardmaps.txt"))
                {
                    foreach (var file in Directory.GetFiles("TruckMaps", "tsmap*.zip"))
                    {
                        File.Delete(file);
                    }
                    File.Delete(@"TruckMaps\discardmaps.txt");
                }
            }
            catch (Exception ex)
            {
                SimHub.Logging.Current.Error(ex.ToString());
            }
        }

        /// <summary>
        /// Merges parking icons that lie close together into one icon at their average position and
        /// writes the result next to the source file, which is left untouched. Example: icons at
        /// (0,0) and (30,0) are 30 apart, under 40, so they merge into one icon at (15,0).
        /// </summary>
        public void processMaps()
        {
            var overlays = @"web\maps\tsmap-ets2\Overlays.json".FromJsonFile<List<OverlayInfo>>();
            var parkings = overlays.Where(i => i.Name == "parking_ico").ToList();
            var overlaysref = overlays.Where(i => i.Name != "parking_ico").ToList();

            var lists = new List<List<OverlayInfo>>();

            foreach (var overlay in parkings)
            {
                // Each icon collects its own neighbours (found by reference inequality, not by
                // equal coordinates), so overlapping groups are normal. A group is stored only
                // when it has at least one neighbour, with the centre icon first.
                var others = parkings.Where(i => i != overlay && Distance(overlay, i) < 40).ToList();
                if (others.Count > 0)
                {
                    others.Insert(0, overlay);
                    lists.Add(others);
                }
            }

            var addlist = new List<OverlayInfo>();

            // Largest groups go first, so the densest clusters claim their icons before smaller
            // overlapping groups can.
            foreach (var l in lists.OrderByDescending(i => i.Count))
            {
                // A group is merged only if none of its icons was already used by an earlier
                // merge, so each icon ends up in at most one merged result.
                if (l.All(i => parkings.Contains(i)))
                {
                    foreach (var item in l)
                    {
                        parkings.Remove(item);
                    }

                    // The first member object is reused and mutated to hold the summed, then
                    // averaged, coordinates.
                    var newitem = l.First();

                    foreach (var li in l.Skip(1))
                    {
                        newitem.X += li.X;
                        newitem.Y += li.Y;
                    }

                    newitem.X /= l.Count();
                    newitem.Y /= l.Count();

                    addlist.Add(newitem);
                }
            }

            // Output order: non-parking overlays, then parkings that were never merged, then the
            // merged icons.
            var concat = new List<OverlayInfo>();
            concat.AddRange(overlaysref);
            concat.AddRange(parkings);
            concat.AddRange(addlist);

            concat.ToJsonFile(@"web\maps\tsmap-ets2\Overlays.Simplified.json");
        }

        private double Distance(OverlayInfo ol, OverlayInfo i)
        {
            return Math.Sqrt((ol.X - i.X) * (ol.X - i.X) + (ol.Y - i.Y) * (ol.Y - i.Y));
        }

        /// <summary>
        /// Looks up the cache only and never builds an entry. It returns null when the template
        /// file or its cache entry is missing.
        /// </summary>
        public static string GetCachedTemplateJson(string p2)
        {
            // Locking on the interned path makes equal path strings share one lock object, so
            // callers asking for the same file are serialized. The inner lock on the key does the
            // same per cache entry.
            lock (string.Intern(p2))
            {
                var key = (File.GetLastWriteTime(p2).Ticks.ToString() + "|" + p2).GetMd5Hash();
                lock (string.Intern(key))
                {
                    if (File.Exists(p2) && File.Exists(@"temp\" + key))
                    {
                        return File.ReadAllText(@"temp\" + key);
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Returns the template's JSON, building and caching it on a miss. Because the key includes
        /// the file's last-write ticks, editing the dash yields a new key and forces a rebuild; the
        /// old entry stays in temp. Writing the entry needs the temp folder to exist.
        /// </summary>
        public static string GetTemplateJson(string p2)
        {
            lock (string.Intern(p2))
            {
                var key = (File.GetLastWriteTime(p2).Ticks.ToString() + "|" + p2 + "|v3").GetMd5Hash();
                lock (string.Intern(key))
                {
                    if (File.Exists(p2) && File.Exists(@"temp\" + key))
                    {
                        return File.ReadAllText(@"temp\" + key);
                    }

                    string template = null;

                    var _mainEditor = SimHub.Plugins.OutputPlugins.GraphicalDash.EditorModel.LoadFromFile(p2);
                    // When any image carries internal data, the dash is saved and reloaded from
                    // disk before its image paths are rewritten.
                    if (_mainEditor.Dashboard.Images.Any(i => i.HasInternalData()))
                    {
                        _mainEditor.Save(true);
                        _mainEditor = SimHub.Plugins.OutputPlugins.GraphicalDash.EditorModel.LoadFromFile(p2);
                    }

                    _mainEditor.SaveBindings = false;
                    _mainEditor.IsWebLoading = true;
                    _mainEditor.Commands.ClearSelection();

                    // Each image gets a WebPath to /dashressource whose query holds the Base64
                    // dash filename, the Base64 resource name and the image MD5, or the literal
                    // text MD5 when none is set. ParseQueryString(string.Empty) is used for its
                    // URL-encoding ToString.
                    foreach (var item in _mainEditor.Dashboard.Images)
                    {
                        var uriBuilder = HttpUtility.ParseQueryString(string.Empty);
                        uriBuilder.Add("SourceDash", _mainEditor.FileName.ToBase64String());
                        uriBuilder.Add("RessourceName", (item.Name + item.Extension).ToBase64String());
                        
                        uriBuilder.Add("MD5", item.MD5 ?? "MD5");
                        item.WebPath = "/dashressource?" + uriBuilder.ToString();
                    }

                    template = _mainEditor.GetJson(false);

                    File.WriteAllText(@"temp\" + key, template);

                    return template;
                }
            }
        }

        public void FinalizePlugin()
        {
        }

        public PluginManager PluginManager
        {
            get;
            set;
        }

        public int Priority { get { return 3; } }

        public void DataUpdate(PluginManager pluginManager, ref GameData data)
        {
            UpdateComponents(ref data);
        }

        /// <summary>
        /// Skips frames with a counter. Example with delay 2: calls return false, false, then true
        /// and reset, so one call in three passes. Embedded dashes use the HTML renderer refresh
        /// setting instead. Frames are never skipped when the game update interval is above 16 ms.
        /// </summary>
        private bool Delay(PluginManager pluginManager, RemoteDash remoteDash)
        {
            var delay = GraphicalDashPlugin.GetSettings().RefreshSpeed_Web;

            if (remoteDash.IsEmbedded)
            {
                delay = GraphicalDashPlugin.GetSettings().GlobalDashWindowSettings.RefreshSpeed_HTMLRenderer;
            }

            if (remoteDash.RenderIncrement >= delay || pluginManager.GameManager.UpdateInterval > 16.0)
            {
                remoteDash.RenderIncrement = 0;
                return true;
            }

            remoteDash.RenderIncrement++;
            return false;
        }


        /// <summary>
        /// The connection list is copied under its lock so the loop runs without holding it.
        /// </summary>
        private void UpdateComponents(ref GameData data)
        {
            List<KeyValuePair<string, RemoteDash>> remotedashes;
            lock (RemoteDash.Connections)
            {
                remotedashes = RemoteDash.Connections.ToList();
            }

            foreach (var remoteDash in remotedashes.Select(i => i.Value))
            {
                // Ref parameters cannot be captured by a lambda, so the data is copied into a
                // local for each task.
                var data1 = data;
                var rd = remoteDash;

                // Each dash has at most one refresh task; while one is running, that dash gets no
                // new task for this frame. Clearing RefreshTask in finally lets the next frame
                // start a new task even after an exception.
                if (rd.RefreshTask == null)
                {
                    rd.RefreshTask = new Task(() =>
                    {
                        try
                        {
                            UpdateRemoteDash(rd, ref data1);
                        }
                        catch (Exception ex)
                        {
                            SimHub.Logging.Current.Error("Error during update of " + remoteDash.MainDash + ex.ToString());
                        }
                        finally
                        {
                            rd.RefreshTask = null;
                        }
                    });

                    rd.RefreshTask.Start();
                }
            }
        }

        /// <summary>
        /// Delay runs first, so the skip counter advances even when the dash has no components, is
        /// disconnected or is throttled. Only after those checks is the editor updated. The
        /// GetWebData callback collects custom component data into customdataresult during
        /// UpdateDataInternal.
        /// </summary>
        private void UpdateRemoteDash(RemoteDash remoteDash, ref GameData data)
        {
            if (!Delay(PluginManager.Instance, remoteDash))
                return;
            var components = remoteDash.RegisteredComponents;

            if (components == null)
                return;

            if (!remoteDash.Socket.IsConnected)
                return;

            if (CheckThrottling(remoteDash))
                return;
            
            var customdataresult = new Dictionary<string, object>();

            components.MainEditor.UpdateVariables(components.MainEditor.Dashboard, null, null, true);
            components.MainEditor.CheckGameModeScreen(data);
            components.MainEditor.UpdateDataInternal(data, (i => GetWebData(customdataresult, i)));

            // Flashing needs three things together: the global setting, a dash that is not an
            // overlay, and this connection's parameters allowing it.
            bool useRedlineFlashing = GraphicalDashPlugin.GetSettings().RedlineDashFlash && !remoteDash.RegisteredComponents.MainEditor.Dashboard.Metadata.IsOverlay && remoteDash.DashParameters.AllowDashRedlineFlash;
            var FlashColor = GetRedlineFlashColor();

            var result = new Dictionary<string, object>();

            // If NewData is null, the lifted comparison with 0 is false, so redline becomes 0. RL
            // is sent only when the value changes from what this dash last received.
            var redline = useRedlineFlashing && data.NewData?.CarSettings_RPMRedLineReached > 0 ? 1 : 0;
            if (remoteDash.RedLine != redline)
            {
                remoteDash.RedLine = redline;
                result.Add("RL", redline);
            }

            // Each pending collection is moved into the payload under a short key and emptied, so
            // every change is sent once. Empty collections add no key.
            AddCollection(result, "C", components.FrameResult);
            AddCollection(result, "S", components.ToShow);
            AddCollection(result, "H", components.ToHide);
            AddCollection(result, "T", components.SetText);
            AddCollection(result, "BC", components.SetBackgroundColor);
            AddCollection(result, "TC", components.SetTextColor);
            AddCollection(result, "REP", components.SetRepetitions);
            AddCollection(result, "WIDGETCHANGE", components.SetWidget);


            // The Count check outside the lock skips locking when nothing changed. Distinct sends
            // each dash once. For each one it sends the web ids of its visible overlay screens.
            // Dashes not found in Editors add no entry, but the list is still cleared.
            if (components.ChangedVisibleOverlays.Count > 0)
            {
                lock (components.ChangedVisibleOverlays)
                {
                    var overlayopenings = new Dictionary<string, object>();
                    foreach (var otosend in components.ChangedVisibleOverlays.Distinct())
                    {
                        var ov = components.Editors.GetValueOrDefault(otosend)?.Dashboard?.Screens?.Where(j => j.OverlayVisible)?.Select(i => i.ScreenWebId)?.ToList();
                        if (ov != null)
                            overlayopenings.Add(otosend, ov);
                    }

                    if (overlayopenings.Any())
                        result.Add("ActiveOverlays", overlayopenings);
                    components.ChangedVisibleOverlays.Clear();
                }
            }

            // For each changed dash, the selected screen id is sent along with its foreground and
            // background layer ids, which are null when a layer is absent.
            if (components.ChangedScreens.Count > 0)
            {
                lock (components.ChangedScreens)
                {
                    var screenopenings = new Dictionary<string, object>();

                    foreach (var otosend in components.ChangedScreens.Distinct())
                    {
                        var editor = components.Editors.GetValueOrDefault(otosend);

                        var screen = editor?.Dashboard?.SelectedScreen;
                        if (screen != null)
                            screenopenings.Add(otosend, new ActiveScreenNotification() { ScreenId = screen.ScreenWebId, ForegroundLayerId = screen.ForegroundLayer?.ScreenWebId, BackgroundLayerId = screen.BackgroundLayer?.ScreenWebId });
                    }

                    if (screenopenings.Any())
                        result.Add("ActiveScreens", screenopenings);
                    components.ChangedScreens.Clear();
                }
            }

            if (customdataresult.Count > 0)
            {
                result.Add("D", customdataresult);
            }

            if (remoteDash.FlashColor != FlashColor)
            {
                remoteDash.FlashColor = FlashColor;
                result.Add("FC", FlashColor);
            }

            // A frame is sent when anything changed, when the debouncer reports it is due, or when
            // messages are queued. The debouncer is reset on every send.
            if (result.Count > 0 || remoteDash.DataFrameDebouncer.Debounce() || remoteDash.HasMessages())
            {
                remoteDash.DataFrameDebouncer.Reset();
                remoteDash.componentsUpdated(result);
            }
        }

        /// <summary>
        /// The items are copied before clearing so the payload keeps them. The count is read
        /// without the lock as a cheap pre-check.
        /// </summary>
        private static void AddCollection<T>(Dictionary<string, object> result, string name, List<T> col)
        {
            if (col.Count > 0)
            {
                lock (col)
                {
                    result.Add(name, col.ToList());
                    col.Clear();
                }
            }
        }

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
        /// Only IWeb items contribute, keyed by FinalWebID. A duplicate FinalWebID makes
        /// Dictionary.Add throw; that is caught and logged, and the first value is kept.
        /// </summary>
        private static void GetWebData(Dictionary<string, object> customdataresult, IBindable item)
        {
            var id = item as IWeb;
            if (id != null)
            {
                try
                {
                    var dataexchange = id.GetWebData(null, true);

                    if (dataexchange != null)
                    {
                        customdataresult.Add(id.FinalWebID, dataexchange);

                    }
                }
                catch (Exception ex)
                {
                    SimHub.Logging.Current.Error(ex.ToString());
                }
            }
        }

        /// <summary>
        /// Alpha comes from the opacity setting and RGB from the configured flash color.
        /// </summary>
        private static Color GetRedlineFlashColor()
        {
            return Color.FromArgb(GraphicalDashPlugin.GetSettings().RedlineFlashOpacity, GraphicalDashPlugin.GetSettings().RedlineFlashColor.R, GraphicalDashPlugin.GetSettings().RedlineFlashColor.G, GraphicalDashPlugin.GetSettings().RedlineFlashColor.B);
        }

        /// <summary>
        /// Returns true to skip sending this frame. For the first 10 packets, any unacknowledged
        /// packet blocks. After that, sending pauses once 4 or more packets are outstanding.
        /// Example: 15 sent, 11 acknowledged gives 4 outstanding, so the frame is skipped; with 12
        /// acknowledged it proceeds.
        /// </summary>
        private static bool CheckThrottling(RemoteDash remoteDash)
        {
            var limit = 4;
            var limitwarning = 30;
            bool tosoonbytime = false;

            if (remoteDash.PacketsSent < 10)
            {
                if (remoteDash.PacketsAcknowledged < remoteDash.PacketsSent)
                    return true;
            }
            
            if (remoteDash.PacketsSent - remoteDash.PacketsAcknowledged >= limit)
            {
                if (remoteDash.IsThrottling == 0)
                    SimHub.Logging.Current.Debug("Web dash throttling started on " + remoteDash.MainDash + " / " + remoteDash.RemoteIpAddress);

                // IsThrottling counts consecutive skipped frames. The first skip is logged at
                // debug level and the 30th at info level.
                remoteDash.IsThrottling++;

                if (remoteDash.IsThrottling == limitwarning)
                    SimHub.Logging.Current.Info("Web dash throttling started on " + remoteDash.MainDash + " / " + remoteDash.RemoteIpAddress);
                tosoonbytime = true;

                return true;
            }

            // Reaching this point means fewer than 4 packets are outstanding, so the skip count is
            // reset here. The end is logged only after a run of more than 20 skips.
            if (remoteDash.PacketsSent - remoteDash.PacketsAcknowledged < limitwarning)
            {
                if (remoteDash.IsThrottling > 20)
                    SimHub.Logging.Current.Info("End of web dash data throttling on " + remoteDash.MainDash + " / " + remoteDash.RemoteIpAddress + " (" + remoteDash.IsThrottling + " packets skipped)");

                remoteDash.IsThrottling = 0;
            }
            return tosoonbytime;
        }

        public void End(PluginManager pluginManager)
        {
        }

        public void Init(PluginManager pluginManager)
        {

            Instance = this;
            // Network interfaces are read once here and reused for IP logging and the base URL.
            var interfaces = NetworkInterface.GetAllNetworkInterfaces();
            if (allowDelete)
            {
                DiscardMaps();
                CleanThumbnails();
                KestrelStartup.Start(GraphicalDashPlugin.WebPort, GraphicalDashPlugin.HttpsWebPort);
                DumpIPs(interfaces);
                FontsHelper.BuildFontFaces();
            }

            // If the dash plugin instance changed, handlers move from the old instance to the new
            // one, so commands are not delivered twice.
            if (SimHub.Plugins.OutputPlugins.GraphicalDash.GraphicalDashPlugin.Instance != lastInstance)
            {
                if (lastInstance != null)
                {
                    lastInstance.CommandReceived -= Instance_CommandReceived;
                    lastInstance.SpecificCommandReceived -= Instance_SpecificCommandReceived;
                }
                lastInstance = SimHub.Plugins.OutputPlugins.GraphicalDash.GraphicalDashPlugin.Instance;
                if (lastInstance != null)
                {
                    lastInstance.CommandReceived += Instance_CommandReceived;
                    lastInstance.SpecificCommandReceived += Instance_SpecificCommandReceived;
                }
            }

            if (pluginManager == null)
            {
                SimHub.Logging.Current.Error("pluginManager instance missing");
            }
            pluginManager.MessageChanged += PluginManager_MessageChanged;

            this.allowDelete = false;
            // The URL is computed once from the suggested IPv4, so ServerBaseUrl keeps the value
            // found at Init.
            var baseIP = GetLocalIPv4(interfaces);
            var baseAddress = String.Format("http://{0}:{1}/", baseIP, GraphicalDashPlugin.WebPort);
            pluginManager.AttachDelegate<string>("ServerBaseUrl", typeof(WebPlugin), () => baseAddress);

        }

        /// <summary>
        /// Deletes PNG thumbnails last written more than two days ago. A file that cannot be
        /// deleted is skipped silently.
        /// </summary>
        private void CleanThumbnails()
        {
            Directory.CreateDirectory(@"Thumbnails");

            foreach (var file in Directory.GetFiles(@"Thumbnails", "*.png"))
            {
                if (File.GetLastWriteTime(file) < DateTime.Now.AddDays(-2))
                {
                    try { 
                        File.Delete(file);
                    }
                    catch { 
                    }
                }
            }
        }      

        public void DumpIPs(NetworkInterface[] interfaces)
        {
            interfaces = interfaces ?? NetworkInterface.GetAllNetworkInterfaces();

            SimHub.Logging.Current.Info("Web plugin suggested IP :" + GetLocalIPv4(interfaces));

            // The full list is logged only when it differs from the suggested address, so a single
            // matching IP is not logged twice.
            if (GetLocalIPv4(interfaces) != GetAvailableIPv4(interfaces))
                SimHub.Logging.Current.Info("Web plugin available IPs :" + GetAvailableIPv4(interfaces));
        }

        /// <summary>
        /// Collects the IPv4 addresses of interfaces that are up and have at least one gateway,
        /// joined with commas. It returns an empty string when none match.
        /// </summary>
        internal static string GetAvailableIPv4(NetworkInterface[] interfaces)
        {
            var host = new List<String>();
            foreach (var item in interfaces ?? NetworkInterface.GetAllNetworkInterfaces())
            {
                if (item.OperationalStatus == OperationalStatus.Up)
                {
                    var ip = item.GetIPProperties();

                    //make sure this interface has a gateway address
                    if (ip.GatewayAddresses.FirstOrDefault() != null)
                    {

                        foreach (UnicastIPAddressInformation i1 in ip.UnicastAddresses)
                        {
                            if (i1.Address.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork)//IPv4 only
                            {
                                host.Add(i1.Address.ToString());
                            }
                        }
                    }
                }
            }
            return String.Join(",", host);
        }

        internal static string GetLocalIPv4(NetworkInterface[] interfaces = null)
        {
            return NetworkHelpers.GetLocalIPv4(interfaces);
        }

        /// <summary>
        /// Forwards plugin messages to web dashes while the dash plugin exists. A null event goes
        /// to every connection. Otherwise a dash receives the message if it opted in, or if it has
        /// no preference and on-dash messaging is enabled globally.
        /// </summary>
        private void PluginManager_MessageChanged(object sender, PluginMessageEventArgs e)
        {
            var dashplugin = SimHub.Plugins.OutputPlugins.GraphicalDash.GraphicalDashPlugin.Instance;

            if (dashplugin != null)
            {
                lock (RemoteDash.Connections)
                {
                    foreach (var item in RemoteDash.Connections)
                    {
                        if (e == null || item.Value.ReceivePluginMessages == true || (item.Value.ReceivePluginMessages == null && GraphicalDashPlugin.GetSettings().EnableOnDashMessaging))
                            item.Value.pluginMessage(e);
                    }
                }
            }
        }

        /// <summary>
        /// Broadcasts a dash action to non-embedded connections, passing both the numeric value and
        /// its name.
        /// </summary>
        private void Instance_CommandReceived(SimHub.Plugins.OutputPlugins.GraphicalDash.Models.DashActions actions)
        {
            lock (RemoteDash.Connections)
            {
                foreach (var item in RemoteDash.Connections)
                {
                    if (item.Value.IsEmbedded == false)
                        item.Value.inputPressed(new v<int, String>((int)actions, actions.ToString()));
                }
            }
        }

        /// <summary>
        /// Same broadcast as above, but also passes the target id so the client can route the
        /// action.
        /// </summary>
        private void Instance_SpecificCommandReceived(SimHub.Plugins.OutputPlugins.GraphicalDash.Models.DashActions actions, string id)
        {
            lock (RemoteDash.Connections)
            {
                foreach (var item in RemoteDash.Connections)
                {
                    if (item.Value.IsEmbedded == false)
                        item.Value.SpecificInputPressed(new v<int, String>((int)actions, actions.ToString()), id);
                }
            }
        }
    }
}
