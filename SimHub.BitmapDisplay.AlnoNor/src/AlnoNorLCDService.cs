/*
 * Runs a bitmap display service for the AlnoNor USB screen on top of AlnoNorInterface.
 * ConnectToScreen enumerates devices matching a vendor and product id and guards each USB port
 * with a named mutex. It probes every device it can open and keeps the first one that matches the
 * requested screen id, storing its handle in OpenedDisplay and its reported info in
 * CurrentInstanceInfos. Draw, ClearScreen and SetBrightness read that state, so they need a
 * successful connect first. CloseDisplay releases the mutex and the USB handle and clears the
 * state.
 */
using SimHub.BitmapDisplay.Core;
using SimHub.LibUsbNative.Interop;
using SimHub.LibUsbNative.Interop.Windows;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Threading;

namespace SimHub.BitmapDisplay.AlnoNor
{
    public static class DictionnaryExtensions
    {
        /// <summary>
        /// Returns defaultVal when the key is absent, so a missing "pid" or "vid" falls back to the
        /// built-in id.
        /// </summary>
        public static V GetValueOrDefault<K, V>(this IDictionary<K, V> dic, K key, V defaultVal = default(V))
        {
            if (dic.TryGetValue(key, out V value))
            {
                return value;
            }

            return defaultVal;
        }
    }
    
    public class AlnoNorLCDService : BitmapDisplayServiceBase, IBitmapDisplayService
    {
        /// <summary>
        /// Default ids used when the connect request gives none; the "pid" and "vid" extra
        /// parameters override them.
        /// </summary>
        public const int AlnoNorProductId = 0x1005;
        public const int AlnoNorVendorId = 0xC873;

        LibUsbWindows LibUsbWindows = new LibUsbWindows();

        MMFHelper MMFHelper = new MMFHelper();

        AlnoNorInterface AlnoNorInterface = new AlnoNorInterface();


        public AlnoNorInstanceInfo CurrentInstanceInfos { get; private set; }
        /// <summary>
        /// -1 means nothing has been sent yet, so the first SetBrightness call reaches the device
        /// unless it asks for -1.
        /// </summary>
        int oldbrightness = -1;
        public bool NoPicture()
        {
            return true;           
        }

        /// <summary>
        /// IntPtr.Zero means no screen is connected; IsOpen and ConnectToScreen test for it.
        /// </summary>
        IntPtr OpenedDisplay { get; set; } = IntPtr.Zero;

        /// <summary>
        /// Applies the same negative-code rule as AlnoNorInterface.CheckResult; Draw uses it.
        /// </summary>
        private void CheckResult(Result result)
        {
            if (result < 0)
            {
                throw new Exception("AlnoNor LCD USB connection lost : Check USB cable, EMI, USB HUBs, make sure to use an USB2.0 port. Communication error code :" + result.ToString());
            }
        }

        public bool ClearScreen()
        {
            // Takes the frame size from CurrentInstanceInfos.Model, so it requires a prior
            // successful ConnectToScreen.
            AlnoNorInterface.ClearScreen(OpenedDisplay, CurrentInstanceInfos.Model);
            return true;
        }

        public bool IsOpen()
        {
            return OpenedDisplay != IntPtr.Zero;
        }

        bool isClosing;

        Thread touchThread;

        /// <summary>
        /// Tears down in order: wait for touchThread if one exists, release the port mutex, then
        /// release interface 0 before closing the handle. Errors are logged rather than thrown, and
        /// the finally block clears OpenedDisplay either way, so IsOpen reports false and a new
        /// connect can proceed even after a failed close.
        /// </summary>
        public bool CloseDisplay()
        {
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
                OpenedDisplay = IntPtr.Zero;
                isClosing = false;
            }
            return true;
        }

        /// <summary>
        /// Scans every device with the configured ids and reports each screen id it could read in
        /// DiscoveredIds, even when it connects to one. A null request.screenId connects to the
        /// first readable screen. Failures outside the per-device handler are logged and rethrown.
        /// </summary>
        public ConnectionResult ConnectToScreen(ConnectRequest request)
        {
            Log("Trying to connect to dalratra "+request.screenId);
            var result = new ConnectionResult();
            try
            {
                // Convert.ToUInt16 throws OverflowException for values above 65535, which lands in
                // the outer catch.
                var productId = Convert.ToUInt16(request.ExtraParamameters.GetValueOrDefault("pid", AlnoNorProductId));
                var vendorId = Convert.ToUInt16(request.ExtraParamameters.GetValueOrDefault("vid", AlnoNorVendorId));

                var scannedDevices = 0;
                // The callback runs once per matching device; returning from it only ends that
                // device's handling, and the scan goes on.
                LibUsbWindows.libusb_get_device_list(ContextFactory.DefaultContext, vendorId, productId, deviceHandle =>
                {
                    // Counts every callback, including those with a zero handle, so "No AlnoNor
                    // LCD found" is logged only when the enumeration yields nothing.
                    ++scannedDevices;                    
                    var connection = IntPtr.Zero;

                    if (deviceHandle != IntPtr.Zero)
                    {
                        try
                        {
                            var portSignature = LibUsbWindows.GetPortSignature(deviceHandle);
                            Log("Scanning port " + portSignature);
                            // The mutex name combines product id, vendor id and port signature, so
                            // each physical port gets its own lock; WaitForMutex gives up after
                            // 500 ms and the port is logged as busy.
                            MutexHelper.ForceCreateSharableMutex("AlnoNorSimhub" + productId + "," + vendorId + "," + portSignature);
                            if (MutexHelper.WaitForMutex(500))
                            {
                                try {
                                    LibUsbWindows.libusb_open(deviceHandle, out connection);

                                    if (connection != IntPtr.Zero)
                                    {
                                        // Interface 0 with alternate setting 0 must be claimed
                                        // before the control transfers in GetInstanceInfos; a
                                        // failure throws into the per-device catch, which closes
                                        // the handle and moves on.
                                        AlnoNorInterface.CheckResult(LibUsbWindows.libusb_claim_interface(connection, 0));
                                        AlnoNorInterface.CheckResult(LibUsbWindows.libusb_set_interface_alt_setting(connection, 0, 0));


                                        var instanceInfos = AlnoNorInterface.GetInstanceInfos(connection);
                                        var screenId = AlnoNorInterface.GetScreenId(connection);
                                        Log("Found screen " + screenId);
                                        result.DiscoveredIds.Add(screenId);

                                        // Once a screen is held, later devices are still queried
                                        // for their ids, then released and closed.
                                        if (OpenedDisplay == IntPtr.Zero)
                                        {
                                            if (request.screenId == null || screenId == request.screenId)
                                            {
                                                Log("Connecting to screen " + screenId);
                                                Logging.Current.Debug("Connecting to AlnoNor LCD #" + screenId);

                                                // This branch keeps the connection and its mutex:
                                                // OpenedDisplay and CurrentInstanceInfos take over
                                                // the handle, and result.Connected stops the finally
                                                // block from releasing the mutex.
                                                AlnoNorInterface.ResetDefaults(connection);

                                                result.DisplayWidth = instanceInfos.Model.Width;
                                                result.DisplayHeight = instanceInfos.Model.Height;
                                                result.DisplayId = screenId;
                                                result.ExtraInfos = Newtonsoft.Json.JsonConvert.SerializeObject(instanceInfos.Model);

                                                CurrentInstanceInfos = instanceInfos;
                                                OpenedDisplay = connection;

                                                result.DisplayId = screenId;
                                                // Example: "5inch, 800x480x16, DLC0500ACP12RF-2
                                                // (Screen 0x01, Firmware Ver. 1.2)".
                                                result.ModelName = instanceInfos.Model.ModelName + " (Screen 0x" + instanceInfos.Screen + ", Firmware Ver. " + instanceInfos.FirmwareVersion + ")";

                                                result.Connected = true;

                                                return;
                                            }
                                        }


                                        // Devices that are not selected are released in reverse
                                        // order of setup.
                                        LibUsbWindows.libusb_release_interface(connection, 0);
                                        LibUsbWindows.libusb_close(connection);

                                        MutexHelper.ReleaseMutex();
                                    }
                                    else
                                    {
                                        Log("Could not open port " + portSignature);
                                    }
                                }
                                finally
                                {
                                    // While no screen has been connected, the port lock is
                                    // released here on every path, including the open-failure
                                    // branch.
                                    if(!result.Connected)
                                        MutexHelper.ReleaseMutex();
                                }
                            }
                            else
                            {
                                Log("Port was busy " + portSignature);
                                MutexHelper.ReleaseMutex();
                            }
                        }
                        catch {
                            // An error on one device is swallowed after its lock and handle are
                            // freed, so one faulty device does not stop the scan.
                            MutexHelper.ReleaseMutex();
                            if (connection != IntPtr.Zero)
                            {
                                LibUsbWindows.libusb_close(connection);
                            }
                        }
                        
                    }
                });

                if (scannedDevices == 0)
                {
                    Log("No AlnoNor LCD found");
                }
            }
            catch (Exception e)
            {
                Logging.Current.Error(e.ToString());
                throw;
            }
            return result;
        }

        /// <summary>
        /// Streams one frame: raises the calling thread to Highest priority, sends the 6-byte
        /// length header, then bulk-transfers Width*Height*2 bytes straight from the pointer
        /// MMFHelper returns for drawRequest.MMFName, e.g. 768000 bytes at 800x480. The header and
        /// the bulk length come from the same model, so they agree.
        /// </summary>
        public unsafe bool Draw(DrawRequest drawRequest)
        {
            try
            {
                var priority = Thread.CurrentThread.Priority;
                Thread.CurrentThread.Priority = ThreadPriority.Highest;
                var ptr = MMFHelper.GetPointer(drawRequest.MMFName);
                try
                {
                    var header = AlnoNorInterface.GetBitmapStreamCommandHeader(CurrentInstanceInfos.Model);
                    CheckResult(LibUsbWindows.libusb_control_transfer(OpenedDisplay, 0x40, 0xB0, 0x0000, 0x0000, header, 6, 2000));
                    int transferred;
                    CheckResult(LibUsbWindows.libusb_bulk_transfer(OpenedDisplay, 0x02, (IntPtr)ptr, CurrentInstanceInfos.Model.Width * CurrentInstanceInfos.Model.Height * 2, out transferred, 5000));
                }
                finally
                {
                    // Restored even when a transfer throws, so the thread does not stay at
                    // Highest.
                    Thread.CurrentThread.Priority = priority;
                }
                
                return true;
            }
            catch
            {
                // On any failure the port mutex is released before rethrowing, so the failed
                // session does not keep the port locked.
                MutexHelper.ReleaseMutex();
                throw;
            }
        }

        public bool PollTouch()
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Skips the USB call when the level equals the last one sent: calls with 50, 50, 60 send
        /// two commands. The cache is updated only after SetBacklight returns.
        /// </summary>
        public bool SetBrightness(int brightness)
        {
            if (oldbrightness != brightness)
            {
                AlnoNorInterface.SetBacklight(OpenedDisplay, brightness);
                oldbrightness = brightness;
            }
            return true;
        }

        public bool SendLeds(Color[] colors)
        {
            throw new NotImplementedException();
        }
    }
}
