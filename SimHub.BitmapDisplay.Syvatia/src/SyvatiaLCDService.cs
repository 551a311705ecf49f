/*
 * Drives a USB LCD found by its vendor and product IDs through libusb: it connects to one screen,
 * streams frames and LED colours over control and bulk transfers, and turns its touch reports into
 * touch events. ConnectToScreen picks a device, holds a per-port named mutex, claims interface 0
 * and stores the handle in OpenedDisplay, and every other call sends to that handle. When touch is
 * requested, a background thread polls the device while OpenedDisplay is set. CloseDisplay stops
 * that thread before it releases the mutex and the USB handle.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Linq;
using Newtonsoft.Json;
using SimHub.BitmapDisplay.Core;
using SimHub.LibUsbNative.Interop;
using SimHub.LibUsbNative.Interop.Windows;
using TaltaZa.Extensions;
using TaltaZa.DeviceInformations;
using static SimHub.Logging;
using System.Drawing;

namespace SimHub.BitmapDisplay.Syvatia
{
    public class SyvatiaLCDService : BitmapDisplayServiceBase, IBitmapDisplayService
    {
        /// <summary>
        /// How long, in milliseconds, a tracked finger keeps its last position after the device
        /// stops reporting it.
        /// </summary>
        private const long TouchReleaseGracePeriodMilliseconds = 50;

        LibUsbWindows LibUsbWindows = new LibUsbWindows();

        public bool NoPicture() { return true; }

        MMFHelper MMFHelper = new MMFHelper();

        SyvatiaInterface SyvatiaInterface = new SyvatiaInterface();

        public SyvatiaInstanceInfo CurrentInstanceInfos { get; private set; }

        /// <summary>
        /// IntPtr.Zero means no screen is connected. IsOpen and the touch loop both test this
        /// value.
        /// </summary>
        private IntPtr OpenedDisplay { get; set; } = IntPtr.Zero;

        private void CheckResult(Result result)
        {
            // libusb reports failures as negative codes, and zero or above counts as success.
            if ((int)result < 0) throw new Exception("Syvatia LCD USB connection lost : Check USB cable, EMI, USB HUBs, make sure to use an USB2.0 port. Communication error code :" + result.ToString());
        }

        public const Int32 VendorId = 0x3514;
        public const Int32 ProductId = 0x0012;

        public bool ClearScreen()
        {
            // Reads CurrentInstanceInfos.Model, so it needs a connected screen; after CloseDisplay
            // that property is null.
            SyvatiaInterface.ClearScreen(OpenedDisplay, CurrentInstanceInfos.Model);
            return true;
        }

        public bool IsOpen() => OpenedDisplay != IntPtr.Zero;

        private bool isClosing = false;

        public bool CloseDisplay()
        {
            // Setting this first makes the pollTouch loop exit, so the Join below returns before
            // the handle it polls is closed.
            isClosing = true;
            try
            {
                touchThread?.Join();
                MutexHelper.ReleaseMutex();
                if (OpenedDisplay != IntPtr.Zero)
                {
                    LibUsbWindows.libusb_release_interface(OpenedDisplay, 0);
                    LibUsbWindows.libusb_close(OpenedDisplay);
                }
                CurrentInstanceInfos = null;
            }
            catch (Exception e)
            {
                Logging.Current.Error(e.ToString());
            }
            finally
            {
                // Runs even if releasing the mutex or the USB interface throws, so IsOpen reports
                // false and a later connect can pick a device again.
                OpenedDisplay = IntPtr.Zero;
                isClosing = false;
            }
            return true;
        }

        private Thread touchThread;

        public ConnectionResult ConnectToScreen(ConnectRequest request)
        {
            int scannedDevices;

            Log("Trying to connect to syvatia screen " + request.screenId);

            ConnectionResult res = new ConnectionResult();
            try
            {

                var devicesInformations = DeviceInformation.GetDeviceInformation(null, true);
                var matchingDevices = devicesInformations.FindByVidPid(VendorId, ProductId);

                // Only WinUSB-bound entries with a parent are kept, because the serial number and
                // port signature are read from the parent.
                var usbConfig = matchingDevices.Where(i => i.DeviceService == "WINUSB" && i.Parent != null).ToList();

                res.DiscoveredIds.AddRange(usbConfig.Select(i => i.Parent.SerialNumber).ToList());

                // The LED count comes from the optional "LedsCount" extra parameter and defaults
                // to 0, which leaves SendLeds with no colour bytes to send.
                var ledcount = request.ExtraParamameters != null && request.ExtraParamameters.ContainsKey("LedsCount") ? Convert.ToInt32(request.ExtraParamameters["LedsCount"]) : 0;

                scannedDevices = 0;

                // The callback runs once per device with the given IDs; its `return` only ends
                // handling of that device, and the loop over the remaining devices goes on.
                LibUsbWindows.libusb_get_device_list(
                    ContextFactory.DefaultContext,
                    VendorId, ProductId,
                    ((IntPtr deviceHandle, DeviceDescriptor deviceDescriptor) =>
                         {
                             scannedDevices++;
                             IntPtr openDevice = IntPtr.Zero;
                             if (deviceHandle != IntPtr.Zero)
                             {
                                 try
                                 {
                                     var port = LibUsbWindows.GetPortSignature(deviceHandle);
                                     Log("Scanning port " + port);
                                     // One mutex per VID, PID and port lets processes coordinate
                                     // access to the same physical port. A port whose mutex is not
                                     // obtained within 500 ms is skipped as busy.
                                     MutexHelper.ForceCreateSharableMutex($"SyvatiaSimhub{VendorId},{ProductId}," + port);
                                     if (MutexHelper.WaitForMutex(500))
                                     {
                                         try
                                         {
                                             LibUsbWindows.libusb_open(deviceHandle, out openDevice);
                                             if (openDevice != IntPtr.Zero)
                                             {
                                                 SyvatiaInterface.CheckResult(LibUsbWindows.libusb_claim_interface(openDevice, 0));
                                                 SyvatiaInterface.CheckResult(LibUsbWindows.libusb_set_interface_alt_setting(openDevice, 0, 0));

                                                 var instanceInfos = SyvatiaInterface.GetInstanceInfos(openDevice);
                                                 string signature = LibUsbWindows.GetPortSignature(deviceHandle);
                                                 // The serial comes from matching this device's port
                                                 // signature against the WinUSB list above; if
                                                 // nothing matches it is null and only an unfiltered
                                                 // request can select it.
                                                 var serial = usbConfig.FirstOrDefault(i => i.Parent.PortSignature == signature)?.Parent?.SerialNumber;
                                                 Log("Found screen " + serial);

                                                 // Only the first device that matches is taken; later
                                                 // devices are opened, queried and closed again once
                                                 // OpenedDisplay is set.
                                                 if ((OpenedDisplay == IntPtr.Zero) && (request.screenId == null || serial == request.screenId))
                                                 {
                                                     Log("Connecting to screen " + serial);
                                                     Logging.Current.Debug("Connecting to syvatia LCD #" + serial);
                                                     // Width and height are swapped on purpose: the panel
                                                     // model is stored in its native orientation, and the
                                                     // host sees it rotated. TransformTouchPoint swaps
                                                     // touch axes the same way.
                                                     res.DisplayWidth = instanceInfos.Model.Height;
                                                     res.DisplayHeight = instanceInfos.Model.Width;
                                                     res.DisplayId = serial;
                                                     res.ExtraInfos = JsonConvert.SerializeObject(instanceInfos.Model);
                                                     CurrentInstanceInfos = instanceInfos;
                                                     OpenedDisplay = openDevice;
                                                     ledCount = ledcount;
                                                     res.DisplayId = serial;
                                                     res.ModelName = "Syvatia LCD";
                                                     res.AvailableLedCount = ledcount;

                                                     if (request.EnableTouch)
                                                     {
                                                         touchThread = new Thread(pollTouch) { Name = "SyvatiaTouchThread" };
                                                         touchThread.Start();
                                                     }

                                                     res.Connected = true;
                                                     return;
                                                 }
                                                 LibUsbWindows.libusb_release_interface(openDevice, 0);
                                                 LibUsbWindows.libusb_close(openDevice);
                                                 MutexHelper.ReleaseMutex();
                                             }
                                             else
                                             {
                                                 Log("Could not open port " + port);
                                             }
                                         }
                                         finally
                                         {
                                             // Once connected, the mutex stays held for the life
                                             // of the connection and is released in CloseDisplay
                                             // or after a failed Draw.
                                             if (!res.Connected)
                                             {
                                                 MutexHelper.ReleaseMutex();
                                             }
                                         }
                                     }
                                     else
                                     {
                                         Log("Port was busy " + port);
                                         MutexHelper.ReleaseMutex();
                                     }
                                 }
                                 catch
                                 {
                                     MutexHelper.ReleaseMutex();
                                     if (openDevice != IntPtr.Zero)
                                     {
                                         LibUsbWindows.libusb_close(openDevice);
                                     }
                                 }
                             }
                         }
                    ));
                if (scannedDevices == 0)
                {
                    Log("No syvatia LCD found");
                }
            }
            catch (Exception e)
            {
                Logging.Current.Error(e.ToString());
                throw;
            }
            return res;
        }

        private void pollTouch()
        {
            // Two slots, so at most two fingers are tracked. The slot index is the touch id
            // reported to listeners.
            var activeTouches = new Point?[2];
            var lastSeenTouchTimes = new long?[2];
            var stopwatch = Stopwatch.StartNew();

            while (OpenedDisplay != IntPtr.Zero && !isClosing)
            {
                try
                {
                    var touchData = SyvatiaInterface.GetTouchData(OpenedDisplay, CurrentInstanceInfos.Model);

                    if (touchData != null)
                    {
                        var touchStates = touchData.TouchStates ?? new TouchState[0];
                        // Touches are ignored during the first half second after the thread
                        // starts, and whenever the device reports no fingers.
                        var acceptTouches = touchData.FingerNum > 0 && stopwatch.Elapsed.TotalSeconds > 0.5;
                        var incomingPoints = Enumerable.Range(0, Math.Min(activeTouches.Length, touchStates.Length))
                            .Where(i => acceptTouches && (touchStates[i]?.State ?? 0) > 0)
                            .Select(i => TransformTouchPoint(touchStates[i]))
                            .ToArray();

                        // Incoming points are paired with existing slots by nearest distance, so a
                        // moving finger keeps its id from one poll to the next.
                        var matches = MatchTouchPoints(activeTouches, incomingPoints);
                        var now = stopwatch.ElapsedMilliseconds;
                        foreach (var match in matches)
                        {
                            lastSeenTouchTimes[match.Key] = now;
                        }

                        // An active slot that went unreported is kept at its last position if it
                        // was seen within the grace period. For example, a finger last seen at 980
                        // ms is still reported at 1020 ms (40 ≤ 50) but is dropped at 1040 ms.
                        for (var id = 0; id < activeTouches.Length; id++)
                        {
                            if (activeTouches[id].HasValue &&
                                !matches.Any(point => point.Key == id) &&
                                lastSeenTouchTimes[id].HasValue &&
                                now - lastSeenTouchTimes[id].Value <= TouchReleaseGracePeriodMilliseconds)
                            {
                                matches.Add(new KeyValuePair<int, Point>(id, activeTouches[id].Value));
                            }
                        }

                        // Every reported point is a finger still touching, so its state is Down,
                        // whether the id is new or was already active.
                        var points = matches.OrderBy(point => point.Key).Select(point => new BitmapTouchPoint(
                            point.Key,
                            point.Value,
                            BitmapTouchPointState.Down,
                            1)).ToArray();

                        // An empty array is still raised when something was active before, which
                        // tells listeners that every finger was lifted.
                        if (points.Length > 0 || activeTouches.Any(active => active.HasValue))
                        {
                            RaiseTouchPointsChanged(points);
                        }

                        for (var i = 0; i < activeTouches.Length; i++)
                        {
                            // Slots are rebuilt from this poll's matches, so any slot not matched
                            // and not kept by the grace period becomes empty.
                            activeTouches[i] = matches
                                .Where(point => point.Key == i)
                                .Select(point => (Point?)point.Value)
                                .FirstOrDefault();
                        }

                        for (var i = 0; i < activeTouches.Length; i++)
                        {
                            if (!activeTouches[i].HasValue)
                            {
                                // Clearing the timestamp stops a freed slot from being held by the
                                // grace check on a later poll.
                                lastSeenTouchTimes[i] = null;
                            }
                        }
                    }
                    else if (activeTouches.Any(active => active.HasValue))
                    {
                        // A null reading ends every tracked touch at once and raises a single
                        // empty update.
                        Array.Clear(activeTouches, 0, activeTouches.Length);
                        Array.Clear(lastSeenTouchTimes, 0, lastSeenTouchTimes.Length);
                        RaiseTouchPointsChanged(Array.Empty<BitmapTouchPoint>());
                    }
                }
                catch (Exception e)
                {
                    Logging.Current.Info("syvatia touch thread unexpectedly exited " + e.ToString());
                    // Any exception stops touch polling for the rest of the connection; only a
                    // reconnect starts a new thread.
                    break;
                }
            }
        }

        /// <summary>
        /// Returns slot-to-point pairs ordered by slot id. Existing slots get their nearest
        /// incoming points first, and leftover points take the lowest free slots.
        /// </summary>
        private static List<KeyValuePair<int, Point>> MatchTouchPoints(
            Point?[] activeTouches,
            Point[] incomingPoints)
        {
            var matches = new List<KeyValuePair<int, Point>>();
            var unmatchedIds = Enumerable.Range(0, activeTouches.Length)
                .Where(id => activeTouches[id].HasValue)
                .ToList();
            var availableIncomingPoints = incomingPoints.ToList();

            while (unmatchedIds.Count > 0 && availableIncomingPoints.Count > 0)
            {
                // Each round takes the closest remaining pair over all free slots and points. For
                // slot 0 at (0,0) and points (3,4) and (10,0), the distances are 25 and 100, so
                // slot 0 takes (3,4).
                var bestMatch = unmatchedIds
                    .SelectMany(id => availableIncomingPoints.Select((point, index) => new
                    {
                        Id = id,
                        Point = point,
                        IncomingIndex = index,
                        Distance = DistanceSquared(activeTouches[id].Value, point),
                    }))
                    .OrderBy(candidate => candidate.Distance)
                    .First();

                matches.Add(new KeyValuePair<int, Point>(bestMatch.Id, bestMatch.Point));
                unmatchedIds.Remove(bestMatch.Id);
                availableIncomingPoints.RemoveAt(bestMatch.IncomingIndex);
            }

            var unmatchedKeys = Enumerable.Range(0, activeTouches.Length)
                .Where(id => !matches.Any(match => match.Key == id))
                .ToList();

            // pollTouch passes at most one point per slot, so the free keys always outnumber the
            // leftover points. A larger input would run past the end of unmatchedKeys.
            foreach (var point in availableIncomingPoints)
            {
                var key = unmatchedKeys[0];
                unmatchedKeys.RemoveAt(0);
                matches.Add(new KeyValuePair<int, Point>(key, point));
            }

            return matches.OrderBy(match => match.Key).ToList();
        }

        private static long DistanceSquared(Point left, Point right)
        {
            // Casting to long before subtracting and squaring keeps large coordinate differences
            // from overflowing int.
            var x = (long)left.X - right.X;
            var y = (long)left.Y - right.Y;
            return (x * x) + (y * y);
        }

        private Point TransformTouchPoint(TouchState touchState)
        {
            var version = CurrentInstanceInfos.Model;
            // Coordinates are clamped into the panel, and X is mirrored. For a model Width of 480,
            // a raw X of 10 becomes 469, and a raw Y of 100 gives Point(100, 469), because the
            // axes are swapped to match the rotated size reported on connect.
            int y = Math.Max(0, Math.Min(version.Height - 1, touchState.Y));
            int x = Math.Max(0, Math.Min(version.Width - 1, version.Width - 1 - touchState.X));

            return new Point(y, x);
        }

        public unsafe bool Draw(DrawRequest drawRequest)
        {
            try
            {
                var priorityBefore = Thread.CurrentThread.Priority;
                // Priority is raised only for the two transfers and is restored in the inner
                // finally, even if a transfer fails.
                Thread.CurrentThread.Priority = ThreadPriority.Highest;
                // Frame size is fixed here and does not come from the model, so the shared-memory
                // frame must hold at least 480 × 854 × 2 bytes.
                int width = 480;
                int height = 854;
                // data_length must equal the bulk length below: 480 × 854 pixels × 2 bytes = 819,840
                // bytes.
                var header = Packer.PackPCtl(Encoding.ASCII.GetBytes("es_sc"), 1, new { offset = 0, data_length = width * height * 2 });
                var dataPtr = MMFHelper.GetPointer(drawRequest.MMFName);

                try
                {

                    // 0x40 is a vendor, host-to-device request. The header announces the transfer,
                    // and then the pixel data follows on bulk endpoint 1 with a longer timeout.
                    CheckResult(LibUsbWindows.libusb_control_transfer(OpenedDisplay, 0x40, 176, 0, 0, header, (ushort)header.Length, 2000));

                    CheckResult(LibUsbWindows.libusb_bulk_transfer(OpenedDisplay, 1, (IntPtr)dataPtr, width * height * 2, out _, 5000));
                }
                finally
                {
                    Thread.CurrentThread.Priority = priorityBefore;
                }
                return true;
            }
            catch
            {
                // Any failure releases the port mutex before rethrowing, so another process can
                // take the port.
                MutexHelper.ReleaseMutex();
                throw;
            }
        }

        /// <summary>
        /// -1 is never a cached value, so the first SetBrightness call always reaches the device.
        /// </summary>
        int oldbrightness = -1;
        public bool SetBrightness(int brightness)
        {
            // The backlight command is sent only when the value changes, so repeated calls with
            // the same level cause no USB traffic.
            if (oldbrightness != brightness)
            {
                SyvatiaInterface.SetBacklight(OpenedDisplay, brightness);
                oldbrightness = brightness;
            }
            return true;
        }

        public bool SendLeds(Color[] colors)
        {
            // The header carries the LED count and the byte length (three bytes per LED), which
            // must match the bulk buffer sent after it.
            var control = Packer.PackPCtl(Encoding.ASCII.GetBytes("es_sc"), 5, new { num = ledCount, length = ledCount * 3 });
            var buffer = new byte[ledCount * 3];

            // The loop follows the connected LED count, not colors.Length; indexes beyond the
            // array are filled by ItemAtIndexOrDefault.
            for (int i = 0; i < buffer.Length / 3; i++)
            {
                var c = colors.ItemAtIndexOrDefault(i);
                buffer[i * 3] = c.R;
                buffer[(i * 3) + 1] = c.G;
                buffer[(i * 3) + 2] = c.B;
            }
            CheckResult(LibUsbWindows.libusb_control_transfer(OpenedDisplay, 0x40, 176, 0, 0, control, (ushort)control.Length, 2000));
            CheckResult(LibUsbWindows.libusb_bulk_transfer(OpenedDisplay, 1, buffer, buffer.Length, out _, 5000));
            return true;
        }

        /// <summary>
        /// Set only in ConnectToScreen, from the "LedsCount" parameter.
        /// </summary>
        int ledCount = 0;

    }
}
