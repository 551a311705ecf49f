/*
 * Discovers LAN-controlled lights over UDP, keeps their state current and sends them power,
 * brightness and colour commands. A single shared GoveeDriver is handed out through
 * reference-counted GoveeDriverInstance handles. Its background scan thread broadcasts a scan
 * request about once a second, or at once when asked, registers replying devices as GoveeDevice
 * objects and polls the status of each. Command methods send JSON to port 4003 on the device.
 * Where confirmation matters, they wait on the scan thread through a pair of AutoResetEvents until
 * a poll shows the wanted state. Disposing the driver restores the devices it changed and stops
 * the thread.
 */
using Govee.Descriptions;
using Govee.Models;
using Newtonsoft.Json;
using SimHub;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Runtime.InteropServices.ComTypes;
using System.Text;
using System.Threading;

namespace Govee
{
    public class GoveeDriver: IDisposable
    {
        /// <summary>
        /// The single live driver. It is null before the first GetInstance call and again after the
        /// last handle is released.
        /// </summary>
        internal static GoveeDriver Instance { get; set; }

        /// <summary>
        /// Locks on the same type object as GoveeDriverInstance.Release, so creating, counting and
        /// disposing the shared driver cannot interleave. Each call adds one to UsageCount, so the
        /// driver is disposed only after one Release for every call made.
        /// </summary>
        public static GoveeDriverInstance GetInstance()
        {
            lock (typeof(GoveeDriverInstance))
            {
                if (Instance == null)
                {
                    Instance = new GoveeDriver();
                    Instance.Start();
                }
                UsageCount++;
                return new GoveeDriverInstance(Instance);
            }
        }

        Thread ScanThread;
        /// <summary>
        /// SKUs listed here get 0 as the first byte of the colour payload built in SetColors. Every
        /// other SKU gets 1.
        /// </summary>
        private readonly List<string> _gradientOffSkus = new List<string>
        {
            "H610A",
            "H6056",
            "H6047",
            "H610B",
            "H6046",
            "H6608",
            "H6609",
            "H606A",
            "H6065",
            "H6066",
            "H6067",
            "H6061",
            "H6043",
            "H6042",
            "H70BC",
            "H6063"
        };

        /// <summary>
        /// Number of handles handed out and not yet released. It is changed only under the lock on
        /// typeof(GoveeDriverInstance).
        /// </summary>
        internal static int UsageCount;

        private void SendCommand(UdpClient client, IPEndPoint endpoint, Object command)
        {
            var json = JsonConvert.SerializeObject(command);
            // Encoding.Default must match the decoding in GoveeMessage.Deserialize. The JSON goes
            // out as one datagram, with no extra framing.
            var data = System.Text.Encoding.Default.GetBytes(json);
            client.Send(data, data.Length, endpoint);
        }
        /// <summary>
        /// Multicast group joined on each interface during a scan, so that the scan request can be
        /// sent to it.
        /// </summary>
        readonly IPAddress multiCastGroup = IPAddress.Parse("239.255.255.250");
        readonly GoveeMessage<TopicRequest> scanRequest = GoveeMessage.Create("scan",
                 new TopicRequest() { account_topic = "GA/123456789" });
        readonly GoveeMessage<EmptyRequest> statusRequest = GoveeMessage.Create("status",
                 new EmptyRequest() );

        readonly UdpClient senderClient = new UdpClient();

        /// <summary>
        /// Set by the scan thread after each full pass, meaning discovery plus status polls.
        /// WaitForScan waits on it.
        /// </summary>
        private readonly AutoResetEvent ScanEvent = new AutoResetEvent(false);
        /// <summary>
        /// Set by WaitForScan to cut short the scan thread's one-second pause and start the next
        /// pass at once.
        /// </summary>
        private readonly AutoResetEvent StartScanEvent = new AutoResetEvent(false);
        /// <summary>
        /// Devices seen so far, matched to scan replies by IP address. The scan thread adds and
        /// removes entries under its lock. Outside readers go through GetDeviceById or the copying
        /// GetKnownDevices.
        /// </summary>
        private readonly List<GoveeDevice> KnownDevices = new List<GoveeDevice>();

        private GoveeDriver()
        {
            Logging.Current.Debug("Govee driver created");
        }
        /// <summary>
        /// Creates and starts the scan thread only on the first call; GetInstance calls it right
        /// after construction.
        /// </summary>
        public void Start()
        {
            if (ScanThread == null)
            {
                ScanThread = new Thread(DoScan);
                ScanThread.Start();
            }
        }

        /// <summary>
        /// Opens its own socket on local port 4002 for a single poll and closes it afterwards.
        /// Binding fails if that port is already bound by another socket.
        /// </summary>
        public void GetStatus(GoveeDevice desc)
        {
            using (UdpClient uniUdpClient = new UdpClient(4002))
            {
                UpdateStatus(uniUdpClient, desc);
            }
        }

        /// <summary>
        /// Raised on the scan thread for every known device after each status poll, whether or not
        /// that poll succeeded.
        /// </summary>
        public event EventHandler<GoveeDevice> DeviceUpdated;
        /// <summary>
        /// Raised on the scan thread for each reply received in the pass in which a device is first
        /// registered.
        /// </summary>
        public event EventHandler<GoveeDevice> DeviceDiscovered;
        /// <summary>
        /// Raised after a device is dropped for failing more than 15 polls with no scan reply in
        /// between. Its LastColors is cleared before the event fires.
        /// </summary>
        public event EventHandler<GoveeDevice> DeviceLost;

        /// <summary>
        /// Resends the command up to 5 times, forcing a scan between attempts, until a status poll
        /// shows the light in the requested power state.
        /// </summary>
        public void SetPowerStatus(GoveeDevice desc, bool status)
        {
            WaitForScan(() => desc.IsOn == status,
                () => SendCommand(desc, GoveeMessage.Create("turn",
                new IntRequest() { value = status ? 1 : 0 }), true));
        }

        /// <summary>
        /// Sends a single turn command with no confirmation. ReleaseDevice repeats it in a quick
        /// burst.
        /// </summary>
        public void SetPowerStatusForced(GoveeDevice desc, bool status)
        {
            SendCommand(desc, GoveeMessage.Create("turn",
                 new IntRequest() { value = status ? 1 : 0 }),true);
        }

        /// <summary>
        /// Brightness is stored locally at once, without confirmation. The next status poll
        /// replaces it with the value the device reports.
        /// </summary>
        public void SetBrightness(GoveeDevice desc, int brightness)
        {
            SendCommand(desc, GoveeMessage.Create("brightness",
                 new IntRequest() { value = brightness }),true);
            desc.Brightness = brightness;
        }

        /// <summary>
        /// Sends the 0xb1 command with a 1 or 0 payload. With waitforscan it is retried until a
        /// poll reports IsRazering equal to the requested status.
        /// </summary>
        public void SetRazerMode(GoveeDevice desc, bool status, bool waitforscan = true)
        {
            // SetPt(0xb1, 1) builds the bytes BB 00 01 B1 01 followed by the XOR checksum 0A, six
            // bytes in all, before Base64 encoding.
            var req = new PtRequest();
            req.SetPt( 0xb1, (byte)(status ? 1:0));

            if (waitforscan)
            {
                WaitForScan(() => desc.IsRazering == status, () => SendCommand(desc, GoveeMessage.Create("razer",
                                            req), true));
            }
            else
            {
                SendCommand(desc, GoveeMessage.Create("razer",
                                            req), true);
            }
        }

        /// <summary>
        /// Runs the action up to five times. After each send it checks the condition. If the
        /// condition is unmet, it wakes the scan thread and waits up to 800 ms for a pass to
        /// finish, because the condition reads device fields that only a status poll refreshes. The
        /// worst case is five sends over about four seconds, and it returns silently whether or not
        /// the state was reached.
        /// </summary>
        private void WaitForScan(Func<bool> completed, Action a)
        {
            int i = 0;
            while (i++ < 5)
            {
                a();
                if (completed())
                {
                    break;
                }
                else
                {
                    StartScanEvent.Set();
                    ScanEvent.WaitOne(800);
                }
                if (completed())
                {
                    break;
                }
            }
        }

        /// <summary>
        /// Polls one device for power, brightness and mode. Replies from other addresses are
        /// discarded and the request is resent; after six resends a TimeoutException is thrown. Any
        /// exception, including a receive timeout or a malformed reply, only increments LostCount,
        /// which the scan loop uses to drop devices.
        /// </summary>
        private void UpdateStatus(UdpClient uniUdpClient, GoveeDevice desc)
        {
            uniUdpClient.Client.ReceiveTimeout = 500;
            try
            {
                // Devices without an IP or device id are skipped and keep their previous state and
                // LostCount.
                if (!string.IsNullOrEmpty(desc.DeviceSignature.ip) &&
                    !string.IsNullOrEmpty(desc.DeviceSignature.device))
                {
                    SendCommand( desc, statusRequest,false);
                    GoveeMessage<DeviceStatus> response = GoveeMessage.Receive<DeviceStatus>(uniUdpClient);
                    int escape = 0;
                    // Checks the reply's source address, because the socket accepts datagrams from
                    // any sender.
                    while (response.SourceEndpoint.Address.ToString() != desc.DeviceSignature.ip)
                    {
                        escape++;
                        SendCommand(desc, statusRequest, false);
                        response = GoveeMessage.Receive<DeviceStatus>(uniUdpClient);
                        if (escape > 5)
                        {
                            throw new TimeoutException();
                        }
                    }
                    desc.IsOn = response.msg.data.onOff == 1;
                    desc.Brightness = response.msg.data.brightness;
                    // The ?? operator keeps the power and brightness from the first successful
                    // poll. ReleaseDevice later restores brightness to that value.
                    desc.DiscoveryIsOn = desc.DiscoveryIsOn ?? desc.IsOn;
                    desc.DiscoveryBrightness = desc.DiscoveryBrightness ?? desc.Brightness;

                    if (desc.DeviceDescription.supportRazer)
                    {
                        if (!string.IsNullOrEmpty(response.msg.data.pt))
                        {
                            byte[] pt = Convert.FromBase64String(response.msg.data.pt);
                            if (pt.Length >= 6)
                            {
                                // Byte 3 of the decoded pt must format as b2 in hex. Byte 4 is
                                // formatted as hex text and parsed as decimal, so 0x01 gives 1 and
                                // 0x02 gives 2. State 1 sets IsRazering, state 2 sets
                                // IsGroupControling, and any other value clears both.
                                var mode = pt[3].ToString("x");
                                if (mode == "b2")
                                {
                                    var state = Convert.ToInt16(pt[4].ToString("x"));

                                    desc.IsGroupControling = state == 2;
                                    desc.IsRazering = state == 1;
                                }
                            }
                        }

                    }
                }
            }
            catch (Exception)
            {
                desc.LostCount++;
            }
        }

        /// <summary>
        /// Affected is sticky: one command sent with affectsDevice true makes ReleaseDevice restore
        /// the device later, while status polls pass false. IPAddress.Parse throws if the stored ip
        /// is not a valid address.
        /// </summary>
        private void SendCommand(GoveeDevice desc, GoveeMessage message, bool affectsDevice)
        {
            desc.Affected |= affectsDevice;
            SendCommand(senderClient, new IPEndPoint(IPAddress.Parse(desc.DeviceSignature.ip), 4003), message);
        }

        public void SetColors(GoveeDevice desc, IEnumerable<Color> colors)
        {
            // Locked on the driver, so this setup cannot overlap another SetColors or a
            // ReleaseDevice for any device. Each setup call can block for about four seconds
            // inside WaitForScan.
            lock (this)
            {
                if (!desc.IsOn)
                {
                    SetPowerStatus(desc, true);
                }

                if (!desc.IsRazering)
                {
                    SetRazerMode(desc, true);
                }
            }

            // Sends when the colours have changed or the last send is over 100 ms old, but not
            // within 10 ms of the previous send. A change arriving inside that 10 ms is dropped
            // rather than queued. It is sent only if a later call still differs or the 100 ms
            // keep-alive fires.
            if (!colors.SequenceEqual(desc.LastColors) || ((DateTime.UtcNow - desc.LastColorsChanged).TotalMilliseconds > 100 /*keep alive*/))
            {
                if ((DateTime.UtcNow - desc.LastColorsChanged).TotalMilliseconds > 10)
                {
                    // The payload is a flag byte, the segment count, then R, G and B for each
                    // segment. With 3 segments it holds 11 bytes, and SetPt frames it as BB 00 0B
                    // B0, those 11 bytes and one XOR byte, 16 bytes in all. Missing colours fall
                    // back to default(Color) and are sent as 0, 0, 0.
                    List<byte> rgbData = new List<byte> { (byte)(_gradientOffSkus.Contains(desc.DeviceDescription.sku??"") ? 0 : 1), (byte)(desc.SegmentsCount) };
                    for (int i = 0; i < desc.SegmentsCount; i++)
                    {
                        var segment = colors.ElementAtOrDefault(i);
                        rgbData.Add(segment.R);
                        rgbData.Add(segment.G);
                        rgbData.Add(segment.B);
                    }
                    var req = new PtRequest();
                    req.SetPt(rgbData, 0xb0);

                    SendCommand(desc, GoveeMessage.Create("razer",
                                                req),true);

                    // ToList takes a snapshot, so later changes to the caller's collection do not
                    // affect the next comparison.
                    desc.LastColors = colors.ToList();
                    desc.LastColorsChanged = DateTime.UtcNow;
                }
            }
            if (desc.Brightness != 100) // brightness should be be changed after setting colors to avoid color flicker
            {
                SetBrightness(desc, 100);
            }
        }

        /// <summary>
        /// The interface list is shared by all drivers. It is re-read at most every 10 seconds, or
        /// on the next call after an action throws.
        /// </summary>
        static NetworkInterface[] interfaces;
        static DateTime lastInterfacesPoll;
        public static void ForAllInterfaces(Action<IPAddress> action)
        {
            if ( interfaces == null  || (DateTime.UtcNow - lastInterfacesPoll).TotalSeconds > 10  ) { 
                interfaces = NetworkInterface.GetAllNetworkInterfaces();
                lastInterfacesPoll = DateTime.UtcNow;
            }
            foreach (NetworkInterface ni in interfaces)
            {
                // Only IPv4 addresses of up, multicast-capable, non-loopback interfaces are passed
                // to the action.
                if (ni.SupportsMulticast && ni.OperationalStatus == OperationalStatus.Up && ni.NetworkInterfaceType != NetworkInterfaceType.Loopback && ni.OperationalStatus == OperationalStatus.Up)
                {
                    foreach (UnicastIPAddressInformation ip4 in ni.GetIPProperties().UnicastAddresses)
                    {
                        IPAddress addr = ip4.Address;
                        if (addr.AddressFamily == AddressFamily.InterNetwork)
                        {
                            try
                            {
                                action(addr);
                            }
                            catch (Exception)
                            {
                                lastInterfacesPoll = DateTime.MinValue;
                                //we continue to other NIC in case of an error from one.
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Body of the scan thread. Each pass sends the scan request from every usable interface by
        /// multicast and broadcast to port 4001. It collects replies on port 4002 until a receive
        /// times out, registers new devices, then polls every known device. Exceptions other than
        /// ThreadAbortException end the pass quietly. The loop then signals ScanEvent and pauses up
        /// to one second unless StartScanEvent wakes it.
        /// </summary>
        private void DoScan()
        {
            try
            {
                while (true)
                {
                    try
                    {
                        var supportedSkus = DescriptionProvider.GetSupportedSkus();

                        // Stays bound to port 4002 for the whole pass, so both scan replies and
                        // the status replies read in UpdateStatus arrive on this socket.
                        using (UdpClient uniUdpClient = new UdpClient(4002))
                        {
                            ForAllInterfaces((addr) =>
                            {
                                try { 
                                    // Binding a fresh client to each interface address makes the
                                    // request leave through that interface. Port 0 lets the system
                                    // choose the local port.
                                    using (var sendingClient = new UdpClient(new IPEndPoint(addr, 0) ))
                                    {
                                            sendingClient.Ttl = 255;
                                            sendingClient.EnableBroadcast = true;
                                            sendingClient.JoinMulticastGroup(multiCastGroup, addr);
                                            IPEndPoint MultiCastEndPoint = new IPEndPoint(IPAddress.Parse("239.255.255.250"),
                                                4001);
                                            SendCommand(sendingClient, MultiCastEndPoint, scanRequest);

                                            IPEndPoint broadCastEndPoint = new IPEndPoint(IPAddress.Parse("255.255.255.255"),
                                                4001);
                                            SendCommand(sendingClient, broadCastEndPoint, scanRequest);

                                            sendingClient.DropMulticastGroup(multiCastGroup);
                                        }
                                }
                                catch (Exception )
                                {
                                }
                            });

                            List<GoveeDevice> allDevices = new List<GoveeDevice>();
                            List<GoveeDevice> newDevices = new List<GoveeDevice>();

                            // Reads replies until GoveeMessage.Receive reaches its one-second
                            // timeout, which ends the collection phase.
                            while (true)
                            {
                                try
                                {
                                    var response = GoveeMessage.Receive<DeviceSignature>(uniUdpClient);
                                    if (response?.SourceEndpoint?.Address != null)
                                    {
                                        if (response?.msg?.data?.device != null)
                                        {

                                            // Matches the reply's SKU against the catalogue,
                                            // ignoring case. The result is null when the SKU is
                                            // not listed.
                                            var sku = supportedSkus.FirstOrDefault(i => i.sku.Equals(response.msg.data.sku, StringComparison.OrdinalIgnoreCase));

                                            // Devices are recognised by IP address. A device that
                                            // changes IP is registered as a new one, and the old
                                            // entry is dropped once its LostCount exceeds 15.
                                            var device = KnownDevices.FirstOrDefault(i => i.DeviceSignature.ip == response.SourceEndpoint.Address.ToString());

                                            if (device == null)
                                            {
                                                if (sku != null)
                                                {
                                                    // A listed SKU is registered only when the catalogue
                                                    // marks it supportRazer with at least one segment.
                                                    // Other listed SKUs are skipped and checked again on
                                                    // every pass.
                                                    if (sku.supportRazer && sku.segmentNums > 0)
                                                    {
                                                        Logging.Current.Info($"GOVEE light discovered {response?.SourceEndpoint?.Address} : {JsonConvert.SerializeObject(response?.msg)}");
                                                        device = new GoveeDevice(this)
                                                        {
                                                            DeviceSignature = response.msg.data,
                                                            DeviceDescription = sku,
                                                            UnkownSupport = sku == null,
                                                            OfficialListingSupport = sku != null && sku.supportRazer && sku.segmentNums > 0
                                                        };
                                                    }
                                                }
                                                else
                                                {
                                                    Logging.Current.Info($"GOVEE light discovered {response?.SourceEndpoint?.Address} : {JsonConvert.SerializeObject(response?.msg)}");
                                                    // Unlisted SKUs are registered with a placeholder
                                                    // description of 10 segments and supportRazer true,
                                                    // and are flagged UnkownSupport.
                                                    device = new GoveeDevice(this)
                                                    {
                                                        DeviceSignature = response.msg.data,
                                                        DeviceDescription = new SupportedSku()
                                                        {
                                                            name = response.msg.data.sku,
                                                            supportRazer = true,
                                                            segmentNums = 10
                                                        },
                                                        UnkownSupport = true,
                                                        OfficialListingSupport = false
                                                    };
                                                }
                                                if (device != null) { 
                                                    lock (KnownDevices)
                                                    {
                                                        KnownDevices.Add(device);
                                                    }
                                                }
                                                newDevices.Add(device);
                                            }
                                            if (device != null) { 
                                                // Any scan reply clears the failure count. A device
                                                // is therefore dropped only when it both fails its
                                                // polls and stops answering scans.
                                                device.LostCount = 0;
                                                allDevices.Add(device);
                                            }

                                            if (device != null &&  newDevices.Contains(device))
                                            {
                                                DeviceDiscovered?.Invoke(this, device);
                                            }
                                        }
                                    }
                                }
                                catch (SocketException)
                                {
                                    break;
                                }
                                catch (TimeoutException)
                                {
                                    break;
                                }
                            }
                            // Iterates over a copy, because lost devices are removed from
                            // KnownDevices inside the loop.
                            foreach (var d in KnownDevices.ToList())
                            {
                                UpdateStatus(uniUdpClient, d);
                                DeviceUpdated?.Invoke(this, d);
                                // Removal happens on the sixteenth consecutive failed poll with no
                                // scan reply in between.
                                if (d.LostCount > 15)
                                {
                                    lock (KnownDevices)
                                    {
                                        KnownDevices.Remove(d);
                                    }
                                    Logging.Current.Info($"GOVEE light lost {d.DeviceSignature.ip} {d.DeviceSignature.sku}");
                                    d.LastColors = new List<Color>();
                                    DeviceLost?.Invoke(this, d);
                                }
                            }
                        }
                    }
                    catch (ThreadAbortException)
                    {
                        return;
                    }
                    catch { }
                    // Tells any waiting WaitForScan caller that fresh status is available, then
                    // pauses up to one second unless woken early.
                    ScanEvent.Set();
                    StartScanEvent.WaitOne(1000);
                }
            }
            catch (ThreadAbortException)
            {

            }
        }

        /// <summary>
        /// Restores each known device through ReleaseDevice, then aborts the scan thread.
        /// </summary>
        public void Dispose()
        {
            lock( KnownDevices )
            {
                foreach (var device in KnownDevices)
                {
                    ReleaseDevice(device);
                }
                ScanThread.Abort();
            }
            Logging.Current.Debug("Govee driver disposed");
        }

        ~GoveeDriver() {
            Logging.Current.Debug("Govee driver Destructed");
        }

        /// <summary>
        /// Acts only on devices marked Affected. It clears LastColors, restores the brightness seen
        /// at discovery, switches the IsRazering mode off, and powers the light off when
        /// PowerOffAtExit is set. Exceptions are swallowed, so the loop in Dispose goes on to the
        /// remaining devices.
        /// </summary>
        public void ReleaseDevice(GoveeDevice d)
        {
            lock (this)
            {
                try
                {
                    if (d.Affected)
                    {
                        d.LastColors = new List<Color>();
                        if (d.DiscoveryBrightness != d.Brightness)
                        {
                            SetBrightness(d, d.DiscoveryBrightness.Value);
                        }
                        if (d.IsRazering)
                        {
                            SetRazerMode(d, false, true);
                        }
                        if (d.PowerOffAtExit)
                        {
                            //could still get out of order ? sending power off/on really fast can make some device come back to life ?
                            for (int i=0; i< 5; i++ ) { 
                                SetPowerStatusForced(d, false);
                                Thread.Sleep(2);
                            }
                            if (d.IsOn )
                            {
                                SetPowerStatus(d, false);
                            }
                        }
                    }
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Matches on the device id from the scan reply, not the IP. Returns null when the id is
        /// unknown.
        /// </summary>
        public GoveeDevice GetDeviceById(string deviceId)
        {
            lock( KnownDevices)
            {
                return KnownDevices.FirstOrDefault(i => i?.DeviceSignature?.device == deviceId);
            }
        }

        internal IEnumerable<GoveeDevice> GetKnownDevices()
        {
            lock (KnownDevices)
            {
                // Returns a copy, so callers can enumerate it while the scan thread changes the
                // list.
                return KnownDevices.ToList();
            }
        }
    }

    /// <summary>
    /// Handle returned by GetInstance. Each Release drops one usage, and the call that brings the
    /// count to zero disposes the shared driver.
    /// </summary>
    public class GoveeDriverInstance
    {
        public GoveeDriverInstance(GoveeDriver goveeDriver) 
        { 
            GoveeDriver = goveeDriver;  
        }

        public GoveeDriver GoveeDriver { get; }

        public void Release()
        {
            lock (typeof(GoveeDriverInstance))
            {
                GoveeDriver.UsageCount--;
                // At zero the driver is disposed and Instance is cleared, so the next GetInstance
                // builds a new driver and scan thread. The count is also clamped back to zero.
                if (GoveeDriver.UsageCount <= 0)
                {
                    GoveeDriver.Dispose();
                    GoveeDriver.Instance = null;
                    GoveeDriver.UsageCount = 0;
                }
            }
        }
    }
}
