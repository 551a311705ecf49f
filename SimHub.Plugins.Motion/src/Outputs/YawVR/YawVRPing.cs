/*
 * Discovers Yaw devices over UDP by sending "YAW_CALLING" to port 50010, either to one known
 * address or as a broadcast from each active IPv4 adapter. ScanIP stops at the first valid reply
 * after up to 10 sends, while Scan sends once per adapter and reads up to 5 replies, keeping one
 * entry per device address. ProcessMessage turns each reply into a YawDevice, and every device
 * found raises DeviceFound. ReceiveWithTimeout races a receive against a delay and parks an
 * unfinished receive in PendingReceives so the next wait on that client picks it up. Network
 * exceptions are swallowed, so failures show up as an empty or partial list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using TaltaZa.Extensions;
using SimHub.Plugins;

namespace SimHub.Plugins.Motion.Outputs.YawVR
{
    internal class YawVRPing : IDisposable
    {
        /// <summary>
        /// Raised for each parsed reply; ScanIP always reports the device as new, while Scan
        /// reports false when the address was already in its results.
        /// </summary>
        public event EventHandler<YawVRPingResult> DeviceFound;

        // A receive that outlived its wait is kept per client and reused by the next wait.
        private static readonly ConditionalWeakTable<UdpClient, Task<UdpReceiveResult>> PendingReceives =
            new ConditionalWeakTable<UdpClient, Task<UdpReceiveResult>>();

        public YawVRPing()
        {
        }

        /// <summary>
        /// Pings a known or potential IP address to check if a Yaw device is active.
        /// </summary>
        public async Task<List<YawDevice>> ScanIP(IPAddress knownTarget)
        {
            // Local port 0 lets the system choose a free port for sending and for receiving the
            // reply.
            using (var udpclient = new UdpClient(0))
            {
                try
                {
                    // Socket.ReceiveTimeout affects synchronous receives only; the async receives
                    // below are bounded by ReceiveWithTimeout instead.
                    udpclient.Client.ReceiveTimeout = 500;

                    int limit = 10; // Tries roughly 5 seconds if failing to receive

                    while (limit > 0)
                    {
                        limit--;
                        // The probe is resent on every attempt, so a lost datagram in either
                        // direction is retried; 10 attempts of 500 each add up to about 5 seconds.
                        udpclient.SendString("YAW_CALLING", knownTarget.ToString(), 50010);

                        var response = await ReceiveWithTimeout(udpclient, 500);

                        if (response.HasValue)
                        {
                            // A null result (for example an echoed "YAW_CALLING") leaves the loop
                            // running for another send.
                            var yawDevice = ProcessMessage(response.Value);

                            if (yawDevice != null)
                            {
                                DeviceFound?.Invoke(this, new YawVRPingResult(yawDevice, isNewDevice: true));
                                return new List<YawDevice> { yawDevice };
                            }
                        }
                    }
                }
                catch (Exception)
                {
                    // Suppressed exceptions due to network connection errors in case it times out
                }
            }

            // Reached after every attempt timed out or after an exception, so the caller gets an
            // empty list.
            return new List<YawDevice>();
        }

        /// <summary>
        /// Scans through all interfaces looking for multiple YawVR devices using broadcast.
        /// </summary>
        public async Task<List<YawDevice>> Scan()
        {
            // Shared by all adapters, so the same device answering on two adapters appears once.
            var foundDevices = new List<YawDevice>();

            // ForAllInterfaces awaits each adapter's action in turn, so adapters are scanned one
            // after another and foundDevices is never touched concurrently.
            await ForAllInterfaces(async interfaceIp =>
            {
                // Binding to the adapter's own address sends the broadcast out through that
                // adapter; EnableBroadcast is needed before sending to 255.255.255.255.
                using (var udpclient = new UdpClient(new IPEndPoint(interfaceIp, 0))
                {
                    Ttl = 255,
                    EnableBroadcast = true
                })
                {
                    try
                    {
                        udpclient.Client.ReceiveTimeout = 500;
                        udpclient.SendString("YAW_CALLING", "255.255.255.255", 50010);

                        int limit = 5;

                        while (limit > 0)
                        {
                            limit--;

                            var response = await ReceiveWithTimeout(udpclient, 500);

                            // The first 500 of silence ends the scan of this adapter, so up to 5
                            // replies are read only while they keep coming.
                            if (!response.HasValue)
                                break;

                            var device = ProcessMessage(response.Value);

                            if (device != null)
                            {
                                // Devices are matched by address alone; a repeat replaces the
                                // stored entry with the latest name, type and in-game state, and
                                // the event reports it as not new.
                                var existingDevice = Enumerable.FirstOrDefault(foundDevices, existing => Equals(existing.IPAddress, device.IPAddress));
                                var isNewDevice = existingDevice == null;
                                if (isNewDevice)
                                {
                                    foundDevices.Add(device);
                                }
                                else
                                {
                                    TaltaZa.Extensions.CollectionExtensions.Replace(foundDevices, existingDevice, device);
                                }

                                DeviceFound?.Invoke(this, new YawVRPingResult(device, isNewDevice));
                            }
                        }
                    }
                    catch (Exception)
                    {
                        // Timeouts are expected if there are no other devices left on the network
                    }
                }
            });

            return foundDevices;
        }

        /// <summary>
        /// Processes the incoming UDP broadcast datagram and constructs the YawDevice.
        /// </summary>
        private static YawDevice ProcessMessage(UdpReceiveResult res)
        {
            var bytes = res.Buffer;
            var ipEndpoint = res.RemoteEndPoint;
            YawDevice device = null;
            // The reply is decoded as ASCII text with semicolon-separated fields.
            var resString = System.Text.Encoding.ASCII.GetString(bytes);

            // The client can receive its own "YAW_CALLING" probe, and such an echo yields null
            // instead of a device.
            if (!resString.Contains("YAW_CALLING"))
            {
                var parts = resString.Split(new[] { ';' });

                // Field 2 holds the name and field 4 is compared with "RESERVED"; a reply with
                // fewer than five fields throws here, and the caller's catch then ends that scan.
                string name = parts[2];
                bool inGame = parts[4] == "RESERVED";

                var deviceType = DeviceType.YAW1;
                // Field 0 picks the type: "YAWDEVICE2" and "YAWDEVICE3" map to YAW2 and YAW3, and
                // any other value stays YAW1.
                switch (parts[0])
                {
                    case "YAWDEVICE2": deviceType = DeviceType.YAW2; break;
                    case "YAWDEVICE3": deviceType = DeviceType.YAW3; break;
                    // Default defaults to YAW1
                }

                device = new YawDevice
                {
                    DeviceType = deviceType,
                    Name = name,
                    IPAddress = ipEndpoint.Address,
                    InGame = inGame
                };
            }

            return device;
        }

        public void Dispose()
        {
        }

        /// <summary>
        /// Runs the action for each IPv4 address of every active, non-loopback network adapter.
        /// </summary>
        private static async Task ForAllInterfaces(Func<IPAddress, Task> action)
        {
            var networkInterfaces = NetworkInterface.GetAllNetworkInterfaces();

            foreach (var ni in networkInterfaces)
            {
                // Only adapters that are up, multicast-capable and not loopback are used.
                if (ni.SupportsMulticast &&
                    ni.OperationalStatus == OperationalStatus.Up &&
                    ni.NetworkInterfaceType != NetworkInterfaceType.Loopback &&
                    ni.OperationalStatus == OperationalStatus.Up)
                {
                    foreach (var ipInfo in ni.GetIPProperties().UnicastAddresses)
                    {
                        var ipAddr = ipInfo.Address;
                        // Only IPv4 addresses are used, because the broadcast address is IPv4.
                        if (ipAddr.AddressFamily == AddressFamily.InterNetwork)
                        {
                            // A failure on one address, such as a bind error, is swallowed so the
                            // remaining addresses are still scanned.
                            try
                            {
                                await action(ipAddr);
                            }
                            catch (Exception)
                            {
                                // Suppress subnet binding failures
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Asynchronously catches results from the socket, but forcibly aborts the await step if the time limit is surpassed.
        /// </summary>
        private static async Task<UdpReceiveResult?> ReceiveWithTimeout(UdpClient client, int timeoutMs)
        {
            // Reuses a receive left running by an earlier timeout on this client, or starts and
            // stores a new one; this way no second receive is issued and a datagram the old
            // receive picks up is not lost.
            var receiveTask = PendingReceives.GetValue(client, c => c.ReceiveAsync());
            var delayTask = Task.Delay(timeoutMs);

            // ConfigureAwait(false) lets the continuation run on any thread rather than the
            // caller's context.
            var completedTask = await Task.WhenAny(receiveTask, delayTask).ConfigureAwait(false);
            if (completedTask == receiveTask)
            {
                // The entry is removed once the receive completes, so the next call starts a fresh
                // receive.
                PendingReceives.Remove(client);
                // The task has completed, so Result does not block; a faulted receive throws here
                // and is caught by the scan's catch.
                return receiveTask.Result;
            }

            // On timeout the receive stays in PendingReceives, and null tells the caller that
            // nothing arrived.
            return null;
        }
    }
}
