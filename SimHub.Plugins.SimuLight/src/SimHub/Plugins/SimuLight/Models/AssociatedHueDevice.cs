/*
 * Streams colors to the lights of a Hue entertainment group through a bridge streaming connection.
 * `SetColors` runs at most one send task at a time. That task connects lazily through
 * `ConnectHue`, no more than once every five seconds; `ConnectHue` resolves credentials and the
 * bridge address by `BridgeID` and picks the group by `GroupID`. The task then writes each light's
 * color into the entertainment layer and pushes the stream, and `SegmentsCount` is made to follow
 * the group's light count. `Dispose` and `Stop` end in `Close`, which sends `ExitColor` twice,
 * turns streaming off and clears all connection state.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Threading.Tasks;
using Q42.HueApi.ColorConverters;
using Q42.HueApi.Streaming.Models;
using Q42.HueApi.Interfaces;
using Newtonsoft.Json;
using SimHub.Plugins.SimuLight.HUE;
using Q42.HueApi.Models.Groups;

namespace SimHub.Plugins.SimuLight.Models
{
    public class AssociatedHueDevice : MultipleAreaDevice, IExitColor
    {
        public Color ExitColor { get => exitColor; set { if (exitColor == value) return; exitColor = value; OnPropertyChanged(); } }
        private Color exitColor = Color.Black;

        public AssociatedHueDevice() : base()
        {
            SupportsWhite = false;

            ColorCorrectionSettings.Gamma = 1.0;
        }

        public AssociatedHueDevice(int segmentsCount) : base(segmentsCount)
        {
            SupportsWhite = false;
            ColorCorrectionSettings.Gamma = 1.0;
        }

        /// <summary>
        /// When another Hue device on the same bridge becomes enabled, this device disables itself.
        /// </summary>
        public override void DeviceEnabledChanged(ILightDevice device)
        {
            if (device.IsEnabled)
            {
                if (device is AssociatedHueDevice assocH)
                {
                    if (assocH.BridgeID == this.BridgeID)
                    {
                        IsEnabled = false;
                    }
                }
            }
        }

        public string BridgeID { get => bridgeID; set { if (string.Equals(bridgeID, value, StringComparison.Ordinal)) return; bridgeID = value; OnPropertyChanged(); } }
        private string bridgeID;
        public string BridgeIP { get => bridgeIP; set { if (string.Equals(bridgeIP, value, StringComparison.Ordinal)) return; bridgeIP = value; OnPropertyChanged(); } }
        private string bridgeIP;

        /// <summary>
        /// `[JsonIgnore]` keeps this value out of saved settings, unlike `BridgeID`, `BridgeIP` and
        /// `GroupID`.
        /// </summary>
        [JsonIgnore]
        public string CurrentBridgeIP { get => currentBridgeIP; set { if (string.Equals(currentBridgeIP, value, StringComparison.Ordinal)) return; currentBridgeIP = value; OnPropertyChanged(); } }
        private string currentBridgeIP;
        public string GroupID { get => groupID; set { if (string.Equals(groupID, value, StringComparison.Ordinal)) return; groupID = value; OnPropertyChanged(); } }
        private string groupID;

        public override void Dispose()
        {
            // Gives a send in progress up to 5000 ms to finish; `Close` proceeds either way.
            SendTask?.Wait(5000);

            Close();
        }

        private void Close()
        {
            try
            {
                if (Client != null)
                {
                    // `SetColors` starts work only when no send is running, so each short wait
                    // lets the previous send finish and the next one be accepted. 100 copies of
                    // the exit color cover layers of up to 100 lights.
                    SendTask?.Wait(100);
                    SetColors(Enumerable.Repeat(new ColorResult(null, ExitColor), 100).ToList());
                    SendTask?.Wait(50);
                    SetColors(Enumerable.Repeat(new ColorResult(null, ExitColor), 100).ToList());
                    SendTask?.Wait(50);
                }

                // Streaming is switched off on the bridge before the client closes. Any failure
                // here is swallowed, so the fields below are always reset.
                Client?.LocalHueClient?.SetStreamingAsync(Group.Id, false).Wait();
                Client?.Close();
            }
            catch
            {

            }

            // With `Client` null, the next `SetColors` attempts a reconnect once the five-second
            // gap has passed.
            Client = null;
            Stream = null;
            entLayer = null;
            Group = null;
            IsConnected = false;
        }

        private StreamingHueClientEx Client { get => client; set { if (object.Equals(client, value)) return; client = value; OnPropertyChanged(); } }
        private StreamingHueClientEx client;
        private StreamingGroup Stream { get => stream; set { if (object.Equals(stream, value)) return; stream = value; OnPropertyChanged(); } }
        private StreamingGroup stream;
        private EntertainmentLayer entLayer { get => entlLayer; set { if (object.Equals(entlLayer, value)) return; entlLayer = value; OnPropertyChanged(); } }
        private EntertainmentLayer entlLayer;
        private Group Group { get => group; set { if (object.Equals(group, value)) return; group = value; OnPropertyChanged(); } }
        private Group group;
        /// <summary>
        /// Starts at `DateTime.MinValue`, so the first send connects immediately.
        /// </summary>
        private DateTime lastConnect { get => lastconnect; set { if (DateTime.Equals(lastconnect, value)) return; lastconnect = value; OnPropertyChanged(); } }
        private DateTime lastconnect;

        /// <summary>
        /// `Client`, `Stream` and `entLayer` are published only when credentials, the bridge
        /// location and the configured group are all found and `Connect` succeeds. Otherwise the
        /// local client is disposed.
        /// </summary>
        private async Task ConnectHue()
        {
            StreamingHueClientEx client = null;
            try
            {
                var creds = await HueBridgeCredentialsStore.GetCredential(null, BridgeID, null, false);

                if (creds != null)
                {
                    var loc = await CachedBridgeLocator.Instance.GetBridge(BridgeID);
                    if (loc != null)
                    {
                        client = new StreamingHueClientEx(loc.IpAddress, creds.Username, creds.StreamingClientKey);
                        var groups = await client.LocalHueClient.GetEntertainmentGroups();
                        Group = groups.FirstOrDefault(i => i.Id == GroupID);
                        if (Group != null)
                        {
                            // Streaming is deactivated for the group before `Connect` opens the
                            // new session.
                            await client.LocalHueClient.SetStreamingAsync(Group.Id, false);
                        }
                        if (Group != null)
                        {
                            await client.Connect(Group.Id, false);

                            Client = client;
                            // The streaming group is built from the group's light locations,
                            // giving one layer entry per light. The layer's `Count` later drives
                            // `SegmentsCount`.
                            Stream = new StreamingGroup(Group.Locations);
                            Stream.BrightnessFilter = 0;
                            entLayer = Stream.GetNewLayer(true);
                        }
                        else
                        {
                            client.Dispose();
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Logging.Current.Error(e.ToString());
                // `Client` is assigned only after a successful connect, so a client that failed
                // earlier is disposed here. A client already published as `Client` is left alone.
                if (client != null && !object.Equals(client, Client))
                {
                    client.Dispose();
                }
            }
        }

        public override void SetColors(IList<ColorResult> colors)
        {
            if (SendTask == null || SendTask.IsCompleted || SendTask.IsFaulted || SendTask.IsCanceled)
            {
                SendTask = Task.Run(async () =>
                {
                    // `lastConnect` spaces reconnect attempts at least five seconds apart. It is
                    // stamped before awaiting, so the gap counts from the start of each attempt.
                    // Example: an attempt at t=0 fails; a call at t=3 s skips connecting, and one
                    // at t=6 s tries again.
                    if (Client == null && ((DateTime.UtcNow - lastConnect).TotalSeconds > 5) && Client == null)
                    {
                        lastConnect = DateTime.UtcNow;
                        await ConnectHue();
                    }

                    if (Client != null && Group != null && Stream != null && entLayer != null)
                    {
                        // Example: the group has 6 lights while `SegmentsCount` is 10, so it
                        // becomes 6 and the capture areas are rebuilt to match.
                        if (SegmentsCount != entLayer.Count)
                        {
                            SegmentsCount = entLayer.Count;
                            UpdateCaptureAreas();
                        }

                        var colorList = colors.ToList();
                        for (int i = 0; i < entLayer.Count; i++)
                        {
                            // Lights past the end of the list get black. Example: 4 colors for 6
                            // lights leaves lights 4 and 5 black.
                            var color = colorList.ElementAtOrDefault(i)?.Color ?? Color.Black;
                            var segment = entLayer[i];
                            // Brightness is held at 1, so only the RGB value varies. Any change
                            // stamps `lastUpdate`.
                            if (segment.State.Brightness != 1)
                            {
                                segment.State.SetBrightness(1);
                                lastUpdate = DateTime.UtcNow;
                            }
                            var newColor = new RGBColor(color.R, color.G, color.B);
                            // Only lights whose color actually differs are written, and each write
                            // stamps `lastUpdate`.
                            if (segment.State.RGBColor != newColor)
                            {
                                segment.State.SetRGBColor(newColor);
                                lastUpdate = DateTime.UtcNow;

                            }
                        }


                        try
                        {
                            // After more than 1000 ms without any change, the update passes
                            // `false` instead of `true` and restamps `lastUpdate`. With Q42's
                            // `onlySendDirtyStates` meaning, this resends every light about once a
                            // second while colors stay static.
                            var timeDiff = (DateTime.UtcNow - lastUpdate);
                            if (timeDiff.TotalMilliseconds > 1000)
                            {
                                Client?.ManualUpdate(Stream, false);
                                lastUpdate = DateTime.UtcNow;
                            }
                            else
                            {
                                Client?.ManualUpdate(Stream, true);
                            }
                        }
                        catch
                        {
                            // A failed send tears down the connection, so a later call can
                            // reconnect.
                            Close();
                        }

                        IsConnected = true;
                    }
                    else
                    {
                        IsConnected = false;
                    }
                });
            }
        }

        /// <summary>
        /// The single send in flight. It is shared by `SetColors` for throttling and by `Dispose`
        /// and `Close` for waiting.
        /// </summary>
        private Task SendTask;
        /// <summary>
        /// Time of the last light change or full resend, used to decide when a full resend is due.
        /// </summary>
        private DateTime lastUpdate;

        public override void Stop()
        {
            Dispose();
        }
    }
}
