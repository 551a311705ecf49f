/*
 * Drives one Simagic LCD dash that is reached through a WinUSB AirLink receiver, on behalf of the
 * bitmap display host. ConnectToScreen scans the matching USB devices and leases a pooled
 * connection for each one. It reads the dashes each receiver reports and claims the first one (or
 * the requested one) whose named mutex, keyed on its serial number, it can take. The lease, the
 * dash info and the mutex stay held until CloseDisplay, and Draw, ClearScreen and SendLeds forward
 * to the leased connection for that dash. Touch frames arrive on the connection's receive thread
 * and are stored under touchLock; PollTouch later raises them on the caller's thread.
 */
using SimHub.BitmapDisplay.Core;
using SimHub.BitmapDisplay.Altavia.AirLink;
using static SimHub.BitmapDisplay.Altavia.AirLink.SimSDK;
using System;
using System.Diagnostics;
using System.Drawing;
using TaltaZa.DeviceInformations;
using System.Linq;
using static Simagic.SimDeviceHelper;
using System.Runtime.Remoting.Messaging;
using Microsoft.Win32.SafeHandles;
using Logging = SimHub.Logging;
using System.Threading;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace SimHub.BitmapDisplay.Altavia.AirLink
{
    public class SimagicAirLinkLCDService : BitmapDisplayServiceBase, IBitmapDisplayService, IRemoteProcessService, IRemoteLoggingService
    {
        private enum VID
        {
            VID_ST = 0x483,
            VID_VJOY = 0x1234,
            VID_SIMAGIC = 0x3670,
            VID_SCREEN_4 = 0x2207,
        }

        private enum PID
        {
            PID_SCREEN_4 = 0xB04,
        }

        /// <summary>
        /// Holds the per-dash named mutex taken in ConnectToScreen. It is released on close, after
        /// a failed Draw, and for each dash that is scanned but not taken.
        /// </summary>
        protected MutexHelper2 MutexHelper = new MutexHelper2();
        private MMFHelper MMFHelper = new MMFHelper();

        /// <summary>
        /// Lease from SimagicConnectionPool. It is non-null only while connected, and the other
        /// members reach the connection through it.
        /// </summary>
        private IDisposableConnection<SimagicWinUsbConnection> _lease;
        /// <summary>
        /// The dash chosen in ConnectToScreen. Its master and slave addresses route drawing, LEDs
        /// and touch filtering to this one screen among those on the same AirLink.
        /// </summary>
        private DashInfo DashInfo = null;

        /// <summary>
        /// Shared between the receive thread (Connection_OnTouch) and PollTouch. touchChanged marks
        /// a change not yet reported, and a null lastTouch means no finger is down.
        /// </summary>
        private object touchLock = new();
        private Point? lastTouch = null;
        private bool touchChanged = false;

        public bool NoPicture() { return true; }

        /// <summary>
        /// Null whenever no lease is held, which IsOpen uses as the connected state.
        /// </summary>
        private SimagicWinUsbConnection Connection => _lease?.Connection;

        public bool ClearScreen()
        {
            return Connection.ClearScreen(DashInfo);
        }

        public bool IsOpen()
        {
            return Connection != null;
        }

        /// <summary>
        /// Unsubscribes from touch before disposing the lease, because the pooled connection may be
        /// shared and would otherwise keep calling this instance. Errors are only logged, the lease
        /// field is cleared in finally, and true is returned in every case.
        /// </summary>
        public bool CloseDisplay()
        {
            try
            {
                if (_lease?.Connection != null)
                    _lease.Connection.OnTouch -= Connection_OnTouch;

                _lease?.Dispose();

                MutexHelper.ReleaseMutex();

                DashInfo = null;
            }
            catch (Exception ex)
            {
                Logging.Current.Error(ex.ToString());
            }
            finally
            {
                _lease = null;
            }
            return true;
        }

        public ConnectionResult ConnectToScreen(ConnectRequest request)
        {
            Log("Trying to connect to Simagic screen " + request.screenId);

            var result = new ConnectionResult();

            try
            {
                // Only devices with the Simagic VID/PID that are served by the WINUSB driver are
                // considered.
                var devData = DeviceInformation.GetDeviceInformation(null);

                var myDeviceData = devData
                    .FindByVidPid((int)VID.VID_SIMAGIC, (int)PID.PID_SCREEN_4)
                    .Where(i => i.DeviceService == "WINUSB").ToList();

                int screensFound = 0;

                foreach (var d in myDeviceData)
                {
                    IDisposableConnection<SimagicWinUsbConnection> lease = null;
                    bool ownershipTransferred = false;
                    Log("Scanning airlink " + d.InstanceId);

                    string airlinkDevPath = d.InterfacePaths?.FirstOrDefault();
                    // Devices without an interface path are skipped.
                    if (string.IsNullOrWhiteSpace(airlinkDevPath))
                        continue;

                    // The path is upper-cased so that the pool key does not depend on the case the
                    // enumeration returns.
                    lease = SimagicConnectionPool.Instance.Acquire(airlinkDevPath.ToUpperInvariant());

                    // A connection that failed to open is returned to the pool at once, and the
                    // device is skipped.
                    if (!lease.Connection.Valid)
                    {
                        Log($"Could not open connection to " + d.InstanceId);
                        lease.Dispose();
                        lease = null;
                        continue;
                    }
                    
                    // Waits up to 5000 ms for the receiver's dash list. Every serial seen is added
                    // to DiscoveredIds, even when no dash ends up connected.
                    var screenList = lease.Connection.GetOnlineDashList(5000);
                    result.DiscoveredIds.AddRange(screenList.Select(s => s.SeriaNo.ToString()).ToList());

                    if (result.Connected)
                        continue;

                    try
                    {
                        foreach (var screen in screenList)
                        {
                            screensFound++;
                            bool ownershipTransferredPerScreen = false;
                            try
                            {
                                // One named mutex per serial number. If it cannot be taken within
                                // 500 ms, another holder owns that dash and it is skipped.
                                MutexHelper.ForceCreateSharableMutex("SimagicSimhubDASH4," + screen.SeriaNo.ToString());
                                if (MutexHelper.WaitForMutex(500))
                                {
                                    Log($"Found screen {screen.SeriaNo}");
                                    // A null screenId takes the first dash whose mutex was
                                    // acquired; otherwise only the dash whose serial matches is
                                    // taken.
                                    if (request.screenId == null || screen.SeriaNo.ToString() == request.screenId)
                                    {
                                        Log($"Connecting to screen {screen.SeriaNo}");

                                        Logging.Current.Debug($"Connecting to Simagic LCD #{screen.SeriaNo}");
                                        result.DisplayWidth = lease.Connection.ScreenModel.Height;
                                        result.DisplayHeight = lease.Connection.ScreenModel.Width;

                                        result.DisplayId = screen.SeriaNo.ToString();
                                        result.ExtraInfos = JsonConvert.SerializeObject(lease.Connection.ScreenModel);
                                        result.ModelName = $"Simagic LCD";
                                        result.Connected = true;
                                        result.AvailableLedCount = 21;

                                        // Ownership of the lease, the mutex and the touch
                                        // subscription passes to the fields here. The two flags
                                        // stop the finally blocks below from releasing them as the
                                        // return passes through those blocks.
                                        _lease = lease;
                                        lease.Connection.OnTouch += Connection_OnTouch;
                                        DashInfo = screen;
                                        ownershipTransferred = true;
                                        ownershipTransferredPerScreen = ownershipTransferredPerScreen = true;
                                        return result;
                                    }
                                }
                                else
                                    Log($"Could not open port {d.InstanceId} {screen.SeriaNo}");
                            }
                            finally
                            {
                                // Runs for each dash that is not taken, so its mutex is given back
                                // before the next dash is tried.
                                if (ownershipTransferredPerScreen == false)
                                    MutexHelper.ReleaseMutex();
                            }
                        }
                    }
                    finally
                    {
                        // The lease goes back to the pool unless it was kept in _lease.
                        if (ownershipTransferred == false)
                            lease.Dispose();
                    }
                }

                if (screensFound == 0)
                    Log($"No Simagic LCD found");
            }
            catch (Exception ex)
            {
                Logging.Current.Error(ex.ToString());
                // Errors are logged and rethrown. Otherwise an unconnected result is returned,
                // carrying whatever ids were discovered.
                throw;
            }

            return result;
        }

        /// <summary>
        /// Takes the latest touch state and clears the flag under the lock, then raises the event
        /// outside the lock. Several touch frames between polls collapse into one event with the
        /// last state, and nothing is raised when nothing changed.
        /// </summary>
        public bool PollTouch()
        {
            Point? touch;
            bool changed = false;

            lock (touchLock)
            {
                touch = lastTouch;
                changed = touchChanged;
                touchChanged = false;
            }

            if (changed)
                RaiseTouchChanged(touch);

            return true;
        }

        private void Connection_OnTouch(object sender, List<TouchPoint> objTouchPoints)
        {
            // The AirLink may serve several dashes, so only points addressed to this dash's master
            // and slave addresses are kept. If none match, the stored state is left unchanged.
            var touchEvents = objTouchPoints.Where(i => i.MasterAddr == DashInfo.MasterAddr && i.SlaveAddr == DashInfo.SlaveAddr);
            if (!(touchEvents?.Any() == true))
                return;

            bool isTouched = false;
            lock (touchLock)
            {
                foreach (var touchPoint in touchEvents)
                {
                    // Only contact ID 0, while pressed or moving, sets the position. A frame for
                    // this dash with no such point (for example a release) records null, so
                    // lifting the finger is also reported as a change.
                    if (touchPoint.ID == 0)
                    {
                        if (touchPoint.Type == SimTouchType.TOUCH_PRESSED || touchPoint.Type == SimTouchType.TOUCH_MOVED)
                        {
                            lastTouch = new Point(touchPoint.X, touchPoint.Y);
                            touchChanged = true;
                            isTouched = true;
                        }
                    }
                }

                if (!isTouched)
                {
                    lastTouch = null;
                    touchChanged = true;
                }
            }
        }

        /// <summary>
        /// Thread priority is raised only for the send and is restored in finally. The bitmap is
        /// read directly from the memory-mapped file named in the request. Any failure releases the
        /// screen mutex and rethrows.
        /// </summary>
        public unsafe bool Draw(DrawRequest drawRequest)
        {
            try
            {
                var prev_priority = Thread.CurrentThread.Priority;
                Thread.CurrentThread.Priority = ThreadPriority.Highest;
                byte* mmfData = MMFHelper.GetPointer(drawRequest.MMFName);

                try
                {
                    Connection.SendBitmap(DashInfo, (IntPtr)mmfData, drawRequest.FlipDisplay);
                }
                finally
                {
                    Thread.CurrentThread.Priority = prev_priority;
                }
                return true;
            }
            catch
            {
                MutexHelper.ReleaseMutex();
                throw;
            }
        }

        public bool SetBrightness(int brightness)
        {
            return true;
        }

        public bool SendLeds(Color[] colors)
        {
            // The connection pads the list with black up to the size of its LED index table.
            return Connection.SendLeds(DashInfo, colors.ToList());
        }
    }
}
